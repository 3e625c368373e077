/*
 * Runs one game from its first frame through the load and splash states to the title. Along the
 * way it checks the 1280 by 720 back buffer, the music cue that plays during the splash, and the
 * intro clip that is playing once the title is reached.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Murder_On_Snake_Road.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_loads_then_splash_then_title_with_music_and_intro()
        {
            using Driver game = new Driver();

            game.Frame();
            Assert.Equal(state.Load, game.State);
            Assert.Equal(1280, game.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
            Assert.Equal(720, game.Game.GraphicsDevice.PresentationParameters.BackBufferHeight);

            game.Settle(state.Splash);
            Assert.True(game.Get<Cue>("Music").IsPlaying);
            Assert.Equal("track0", game.Get<Cue>("Music").Name);

            game.Until(() => game.State == state.Title);
            // The splash counter is expected to stand at exactly 120 when the title state is first
            // reached.
            Assert.Equal(120, game.Get<int>("Splash_Counter"));
            Assert.Equal(MediaState.Playing, (MediaState)game.Player.State);
            Assert.Same(game.Get<object>("intro"), game.Clip);
            Assert.True(game.Get<bool>("Press_Start"));
        }
    }
}
