/*
 * Plays the story from the menu through the clue board with one gamepad, once as a trial and once
 * as a full copy. The trial run treats clue 13 as a ceiling: Y does not advance past it, and A
 * brings up message boxes whose answers leave the copy a trial. The full run reaches the killer
 * choice after 33 clues, where picking Suspect[2] plays clue 34 and Suspect[4] plays clue 35
 * before A goes back to the title.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Murder_On_Snake_Road.Tests
{
    public class StoryEndTests
    {
        [Fact]
        public void A_trial_copy_stops_at_clue_13_and_A_offers_the_unlock()
        {
            using Driver game = new Driver();
            Pad pad = game.ToMenu();
            game.ToBoard(pad);
            for (int i = 1; i <= 13; i++)
                game.NextClue(pad);
            Assert.Equal(13, game.Clue);

            // Y is tapped only after the clip has ended, so a clue still at 13 and a stopped
            // player show that the trial does not advance.
            game.ClipOver();
            game.Tap(pad, Button.Y);
            Assert.Equal(13, game.Clue);
            Assert.Equal(MediaState.Stopped, (MediaState)game.Player.State);

            game.Tap(pad, Button.A);
            Assert.True(Guide.IsVisible);
            Assert.StartsWith("MESSAGE FOR PLAYER 1", game.Game.Window.Title);
            game.Tap(pad, Button.A);
            game.Frame();
            Assert.False(Guide.IsVisible);

            // The box paused the game; Start resumes it.
            game.Tap(pad, Button.Start);
            // With a signed-in profile, A opens a box again without raising the error, and B
            // dismisses it.
            Driver.SignInBuyer();
            game.Tap(pad, Button.A);
            Assert.True(Guide.IsVisible);
            Assert.False(game.Get<error>("Error").Show);
            game.Tap(pad, Button.B);
            Assert.False(Guide.IsVisible);

            Assert.True(Guide.IsTrialMode);
            Assert.Equal(13, game.Clue);
        }

        [Fact]
        public void A_full_copy_ends_with_choosing_the_killer_wrong_then_Kelly()
        {
            using Driver game = new Driver();
            // Turning simulated trial mode off lets the clue loop run past 13 all the way to 33.
            Guide.SimulateTrialMode = false;
            Pad pad = game.ToMenu();
            game.ToBoard(pad);
            for (int i = 1; i <= 33; i++)
                game.NextClue(pad);
            Assert.Equal(8, game.Minigame.Number_Rounds);

            // A on the first suspect picks it up, and the held suspect is dropped once the clip
            // ends and the killer choice begins.
            game.PointAt(pad, game.Suspect[0].Position);
            game.Tap(pad, Button.A);
            Assert.True(game.Pointer.Is_Holding_Man);
            game.ClipOver();
            game.Frame();
            Assert.True(game.Get<bool>("Choose_Killer"));
            Assert.False(game.Pointer.Is_Holding_Man);

            game.PointAt(pad, game.Suspect[2].Position);
            game.Tap(pad, Button.A);
            Assert.Equal(34, game.Clue);
            Assert.Same(game.Clues[34], game.Clip);
            game.ClipOver();

            game.PointAt(pad, game.Suspect[4].Position);
            game.Tap(pad, Button.A);
            Assert.Equal(35, game.Clue);
            Assert.Same(game.Clues[35], game.Clip);
            game.ClipOver();

            game.Tap(pad, Button.A);
            game.Settle(state.Title);
        }
    }
}
