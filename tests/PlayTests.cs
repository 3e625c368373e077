/*
 * Plays the board screen through a virtual pad: starting a new game, carrying suspect tokens
 * between rooms, stepping and replaying clue clips, pausing, and quitting through the Guide
 * message box. Each test builds its own Driver and goes to the menu; most then go on to the board
 * once clue 0 is over. Between frames the tests check the game's private fields, the clip player's
 * state and back-buffer pixels.
 */
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Murder_On_Snake_Road.Tests
{
    public class PlayTests
    {
        /// <summary>
        /// The player's State is read dynamically, so it is cast back to MediaState.
        /// </summary>
        static MediaState Clip(Driver game) => (MediaState)game.Player.State;

        [Fact]
        public void A_on_the_menu_starts_clue_0_with_the_tokens_on_the_back_porch()
        {
            using Driver game = new Driver();
            Pad pad = game.ToMenu();

            game.Tap(pad, Button.A);
            game.Settle(state.Play);
            game.Frame();
            Assert.Same(game.Clues[0], game.Clip);
            Assert.Equal(MediaState.Playing, Clip(game));
            string text = game.Get<string[]>("Clue_Text")[0];
            // The ticker speed is the clue text's width over 120, so a 600-pixel text gives 5;
            // Ticker_X then falls from frame to frame.
            Assert.Equal(game.Get<SpriteFont>("Font").MeasureString(text).X / 120f, game.Get<float>("Ticker_Speed"), 3);
            float ticker = game.Get<float>("Ticker_X");
            game.Frame();
            Assert.True(game.Get<float>("Ticker_X") < ticker);

            // Where the seven tokens start, one per suspect.
            Vector2[] grid = { new(586, 416), new(626, 416), new(586, 331), new(626, 331), new(586, 501), new(626, 501), new(606, 586) };
            for (int i = 0; i < 7; i++)
                Assert.Equal(grid[i], game.Suspect[i].Position);

            // Slow frames, so clue 0's clip ends while the start delay still runs.
            game.Until(() =>
            {
                // The clip is timed on the wall clock, so 30 ms sleeps end it in fewer frames.
                Thread.Sleep(30);
                return Clip(game) == MediaState.Stopped;
            });
            Assert.True(game.Get<int>("NewGame_Counter") > 0);
            // Neither Y nor X acts while the start delay runs: the clue stays 0 and its clip stays
            // stopped.
            game.Tap(pad, Button.Y);
            game.Tap(pad, Button.X);
            Assert.Equal(0, game.Clue);
            Assert.Equal(MediaState.Stopped, Clip(game));

            game.Until(() => game.Get<int>("NewGame_Counter") == 0);
            game.Tap(pad, Button.Y);
            Assert.Equal(1, game.Clue);
        }

        [Fact]
        public void Tokens_are_picked_up_carried_to_rooms_and_put_down()
        {
            using Driver game = new Driver();
            Pad pad = game.ToMenu();
            game.ToBoard(pad);

            // A over an empty part of the board picks nothing up.
            game.Tap(pad, Button.A);
            Assert.Equal(-1, game.Pointer.Man);
            Assert.False(game.Pointer.Is_Holding_Man);

            Color unlit = game.Pixel(960, 300);
            (int token, Vector2 room, int index)[] moves = { (0, new Vector2(1040, 347), 5), (1, new Vector2(1041, 576), 10) };
            foreach ((int token, Vector2 room, int index) in moves)
            {
                game.PointAt(pad, game.Suspect[token].Position);
                // Over a token the pointer names it and reports room 0.
                Assert.Equal(token, game.Pointer.Man);
                Assert.Equal(0, game.Pointer.Room);
                game.Tap(pad, Button.A);
                Assert.True(game.Pointer.Is_Holding_Man);

                game.PointAt(pad, room);
                Assert.Equal(index, game.Pointer.Room);
                Assert.Equal(token, game.Pointer.Man);
                game.Tap(pad, Button.A);
                Assert.False(game.Pointer.Is_Holding_Man);
                // A dropped token lands within 20 px of the room point the pointer was steered to.
                Assert.True(Vector2.Distance(room, game.Suspect[token].Position) < 20);
            }

            // The living room lights up under the pointer.
            game.PointAt(pad, new Vector2(1040, 347));
            Assert.NotEqual(unlit, game.Pixel(960, 300));
        }

        [Fact]
        public void Y_plays_the_next_clue_and_X_replays_only_once_a_clip_has_ended()
        {
            using Driver game = new Driver();
            Pad pad = game.ToMenu();
            game.ToBoard(pad);

            game.Tap(pad, Button.Y);
            Assert.Same(game.Clues[1], game.Clip);
            // Y and X pressed while clip 1 still plays are ignored.
            game.Tap(pad, Button.Y);
            game.Tap(pad, Button.X);
            Assert.Equal(1, game.Clue);
            Assert.Equal(MediaState.Playing, Clip(game));

            game.ClipOver();
            game.Tap(pad, Button.Y);
            Assert.Same(game.Clues[2], game.Clip);

            game.ClipOver();
            // Once a clip has stopped, X replays the same clue instead of advancing.
            game.Tap(pad, Button.X);
            Assert.Equal(2, game.Clue);
            Assert.Equal(MediaState.Playing, Clip(game));
        }

        [Fact]
        public void Start_pauses_clip_music_and_board_and_resumes_them()
        {
            using Driver game = new Driver();
            Pad pad = game.ToMenu();
            game.ToBoard(pad);
            game.Tap(pad, Button.Y);
            Cue music = game.Get<Cue>("Music");

            game.Tap(pad, Button.Start);
            Assert.True(game.Paused);
            Assert.Equal(MediaState.Paused, Clip(game));
            Assert.True(music.IsPaused);

            float ticker = game.Get<float>("Ticker_X");
            Vector2 pointer = game.Pointer.Position;
            // Ten frames of full right stick while paused move neither the ticker nor the pointer.
            game.Stick(pad, 1, 0, 10);
            Assert.Equal(ticker, game.Get<float>("Ticker_X"));
            Assert.Equal(pointer, game.Pointer.Position);

            game.Tap(pad, Button.Start);
            Assert.False(game.Paused);
            Assert.Equal(MediaState.Playing, Clip(game));
            Assert.True(music.IsPlaying);
        }

        [Fact]
        public void Back_asks_to_quit_keep_playing_stays_paused_and_return_goes_to_the_title()
        {
            using Driver game = new Driver();
            Pad pad = game.ToMenu();
            game.ToBoard(pad);
            game.Tap(pad, Button.Y);

            // Back opens the Guide message box, whose title the stub puts in the window title, and
            // pauses the game and its clip.
            game.Tap(pad, Button.Back);
            Assert.True(Guide.IsVisible);
            Assert.Contains("QUIT GAME?", game.Game.Window.Title);
            Assert.True(game.Paused);
            Assert.Equal(MediaState.Paused, Clip(game));

            // Focus starts on the first button, so A picks it; the stub overlay closes only once A
            // is released, which Tap's last frames cover.
            game.Tap(pad, Button.A);
            game.Frame();
            Assert.False(Guide.IsVisible);
            Assert.Equal(state.Play, game.State);
            Assert.True(game.Paused);

            game.Tap(pad, Button.Back);
            // Down moves the focus to the second button, which returns to the title, where music
            // plays and the intro clip runs.
            game.Tap(pad, Button.Down);
            game.Tap(pad, Button.A);
            game.Settle(state.Title);
            Assert.True(game.Get<Cue>("Music").IsPlaying);
            Assert.Same(game.Get<object>("intro"), game.Clip);
            Assert.Equal(MediaState.Playing, Clip(game));
        }
    }
}
