using Microsoft.Xna.Framework;

namespace Murder_On_Snake_Road
{
    /// <summary>
    /// One suspect's token on the board; Position is the token's centre.
    /// </summary>
    class man
    {
        public Vector2 Position;
    }
}
