/*
 * Exercises the title screen from press-start through the menu using simulated gamepads, guide
 * message boxes and a save container. Each test builds its own Driver and either settles on the
 * title or walks to the menu. It then taps buttons and checks the outcome by reading private
 * fields by name or by sampling screen pixels. The tests cover which pad becomes primary, the
 * trial menu layout, the exit and return paths, the help screen, the music toggle, the unlock flow
 * with and without a signed-in profile, and a save file that cannot be opened.
 */
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace Murder_On_Snake_Road.Tests
{
    public class TitleTests
    {
        [Fact]
        public void Start_on_the_second_pad_makes_it_primary_and_shows_the_trial_menu()
        {
            using Driver game = new Driver();
            Pad first = game.AttachPad();
            Pad second = game.AttachPad();
            game.Settle(state.Title);

            // Start from the second attached pad is expected to store 1 as Primary_Pad.
            game.Tap(second, Button.Start);
            Assert.False(game.Get<bool>("Press_Start"));
            Assert.Equal(1, game.Get<int>("Primary_Pad"));
            // The unlock row (B) takes the fourth slot in a trial, pushing music (LB) to the fifth.
            Assert.Equal(new Color(200, 50, 50), game.Pixel(610, 355));
            Assert.Equal(new Color(160, 160, 160), game.Pixel(610, 395));

            // A and then Back on the first pad, which is no longer primary, must neither start a
            // fade nor return to press start.
            game.Tap(first, Button.A);
            game.Tap(first, Button.Back);
            Assert.Equal(0, game.Get<int>("FadeTarget"));
            Assert.False(game.Get<bool>("Press_Start"));
        }

        [Fact]
        public void With_saving_on_a_save_file_that_cannot_be_opened_asks_for_its_removal()
        {
            using Driver game = new Driver();
            Pad pad = game.AttachPad();
            game.Settle(state.Title);
            // Uses_Data is private, so reflection turns it on to make Start go through the save
            // path.
            typeof(Game1).GetField("Uses_Data", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game.Game, true);
            Driver.SignInBuyer();
            string name = game.Get<string>("File_Name");
            // The save file lives in the container named by File_Name and carries that same name
            // with a .sav extension.
            string path = Path.Combine(new StorageDevice().OpenContainer(name).Path, name + ".sav");

            // Holding the file open with FileShare.None makes the game's own open fail, and the
            // game must report that as FILE CORRUPT. The file is deleted after the handle is
            // released so that later tests do not find it.
            using (File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
            {
                game.Tap(pad, Button.Start);
                Assert.Equal("FILE CORRUPT", game.Get<error>("Error").Title);
                Assert.True(Guide.IsVisible);
            }
            File.Delete(path);
        }

        [Fact]
        public void Back_at_press_start_exits()
        {
            using Driver game = new Driver();
            Pad pad = game.AttachPad();
            game.Settle(state.Title);

            // At press start, Back quits the game outright instead of stepping back.
            game.Tap(pad, Button.Back);
            Assert.True(game.Exited);
        }

        [Fact]
        public void LB_turns_the_music_category_off_and_on()
        {
            using Driver game = new Driver();
            Pad pad = game.ToMenu();

            // Each LB tap flips Music_Is_On and sets the music category volume to 0 or 1 to match.
            game.Tap(pad, Button.LB);
            Assert.Equal(0f, game.MusicVolume);
            Assert.False(game.Get<bool>("Music_Is_On"));

            game.Tap(pad, Button.LB);
            Assert.Equal(1f, game.MusicVolume);
            Assert.True(game.Get<bool>("Music_Is_On"));
        }

        [Fact]
        public void X_opens_the_help_screen_and_back_returns_to_the_menu()
        {
            using Driver game = new Driver();
            Pad pad = game.ToMenu();

            game.Tap(pad, Button.X);
            game.Settle(state.Help);
            // A single pixel is compared to check that the help screen is actually drawn, not only
            // entered.
            Assert.Equal(new Color(208, 208, 208), game.Pixel(640, 100));

            game.Tap(pad, Button.Back);
            game.Settle(state.Title);
            Assert.False(game.Get<bool>("Press_Start"));
        }

        [Fact]
        public void Back_on_the_menu_returns_to_press_start_without_exiting()
        {
            using Driver game = new Driver();
            Pad pad = game.ToMenu();

            // Back held over several updates on the menu only returns to press start, and the game
            // keeps running.
            game.Hold(pad, Button.Back, 10);
            Assert.True(game.Get<bool>("Press_Start"));
            Assert.False(game.Exited);
        }

        [Fact]
        public void B_with_nobody_signed_in_shows_the_unlock_message_until_answered()
        {
            using Driver game = new Driver();
            Pad pad = game.ToMenu();

            game.Tap(pad, Button.B);
            Assert.True(Guide.IsVisible);
            Assert.StartsWith("MESSAGE FOR PLAYER 1", game.Game.Window.Title);

            // The screens get no input while the box is up.
            game.Tap(pad, Button.X);
            // A FadeTarget still at 0 shows that the X tap was swallowed instead of starting a
            // fade.
            Assert.Equal(0, game.Get<int>("FadeTarget"));

            // A answers the box, and one more frame lets the guide close before the test checks
            // that no error was raised and the title is unchanged.
            game.Tap(pad, Button.A);
            game.Frame();
            Assert.False(Guide.IsVisible);
            Assert.False(game.Get<error>("Error").Show);
            Assert.Equal(0, game.Get<int>("FadeTarget"));
            Assert.Equal(state.Title, game.State);
        }

        [Fact]
        public void B_with_a_live_profile_opens_the_marketplace_and_the_copy_stays_a_trial()
        {
            using Driver game = new Driver();
            Pad pad = game.ToMenu();
            Driver.SignInBuyer();

            game.Tap(pad, Button.B);
            Assert.True(Guide.IsVisible);
            Assert.False(game.Get<error>("Error").Show);

            // B dismisses the marketplace without buying, so the copy is still a trial afterwards.
            game.Tap(pad, Button.B);
            Assert.False(Guide.IsVisible);
            Assert.True(Guide.IsTrialMode);
        }
    }
}
