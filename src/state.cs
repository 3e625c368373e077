namespace Murder_On_Snake_Road
{
    /// <summary>
    /// The screens Update and Draw switch on; FadeTo changes between them.
    /// </summary>
    enum state
    {
        Load,
        Splash,
        Title,
        MIROVIA,
        Help,
        Play
    }
}
