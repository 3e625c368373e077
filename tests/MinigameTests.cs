/*
 * Plays the memory game that the fifth clue arms: the brain shows a growing sequence of A, B, X
 * and Y, and the test taps it back. The game's minigame fields are polled between frames to time
 * each step. ToMemoryGame brings a new game to where it waits for A, and each test then presses A
 * to begin.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Murder_On_Snake_Road.Tests
{
    public class MinigameTests
    {
        /// <summary>
        /// Indexed by a sequence value, which as a Button is A, B, X or Y in that order.
        /// </summary>
        static readonly string[] Big = { "image_big_a", "image_big_b", "image_big_x", "image_big_y" };

        /// <summary>
        /// A new game, four clues in, then the fifth Y: the help clip plays and the memory game
        /// waits for A.
        /// </summary>
        static Driver ToMemoryGame(out Pad pad)
        {
            Driver game = new Driver();
            pad = game.ToMenu();
            game.ToBoard(pad);
            for (int i = 1; i < 5; i++)
                game.NextClue(pad);

            game.ClipOver();
            game.Tap(pad, Button.Y);
            Assert.True(game.Minigame.Active);
            // The memory game keeps 5 as the clue to resume at, while Clue points at one of two
            // help clips.
            Assert.Equal(5, game.Minigame.Temp_Clue);
            Assert.Contains(game.Clue, new[] { 36, 37 });
            Assert.Same(game.Clues[game.Clue], game.Clip);

            game.ClipOver();
            game.Frame();
            Assert.True(game.Minigame.Begin);
            Assert.Equal(3, game.Minigame.Number_Rounds);
            return game;
        }

        [Fact]
        public void The_brain_shows_growing_sequences_and_three_rounds_won_resume_the_story_at_clue_5()
        {
            using Driver game = ToMemoryGame(out Pad pad);
            minigame memory = game.Minigame;

            game.Tap(pad, Button.A);
            for (int round = 1; round <= 3; round++)
            {
                game.Until(() => memory.Start_Delay == memory.Start_Delay_Max);
                for (int shown = 0; shown < round; shown++)
                {
                    // While button number shown is displayed, its big image fills the screen
                    // centre.
                    game.Until(() => memory.Button == shown && memory.Show_Delay == 1);
                    Color[] colour = new Color[1];
                    game.Get<Texture2D>(Big[memory.Buttons[shown]]).GetData(0, new Rectangle(0, 0, 1, 1), colour, 0, 1);
                    Assert.Equal(colour[0], game.Pixel(640, 360));
                }

                game.Until(() => !memory.Brain_Turn);
                // The sequence then holds one entry more than the player taps this round.
                Assert.Equal(round + 1, memory.Buttons.Count);
                for (int i = 0; i < round; i++)
                    game.Tap(pad, (Button)memory.Buttons[i]);
            }

            Assert.False(memory.Active);
            Assert.Equal(5, game.Clue);
            Assert.Same(game.Clues[5], game.Clip);
            Assert.Equal(MediaState.Playing, (MediaState)game.Player.State);
        }

        [Fact]
        public void A_wrong_button_shows_wrong_then_a_fresh_one_button_sequence()
        {
            using Driver game = ToMemoryGame(out Pad pad);
            minigame memory = game.Minigame;

            game.Tap(pad, Button.A);
            game.Until(() => !memory.Brain_Turn);
            // One past the right button, wrapping at 4, is always another of the four: Y (3)
            // becomes A (0).
            game.Tap(pad, (Button)((memory.Buttons[0] + 1) % 4));
            Assert.True(memory.Wrong > 0);

            // After the wrong display runs out, the game starts over with a single button and
            // three rounds to go.
            game.Until(() => memory.Wrong == 0);
            Assert.True(memory.Begin);
            Assert.Single(memory.Buttons);
            Assert.Equal(3, memory.Number_Rounds);
            Assert.True(memory.Active);
        }
    }
}
