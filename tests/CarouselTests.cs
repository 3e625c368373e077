/*
 * Drives the cover carousel screen with a virtual pad. Each test opens it from the menu with Y,
 * slides covers with the stick or D-pad and waits for Move_Duration to fall to 0. It zooms a cover
 * with A and waits on Zoom_Timer, so each slide or zoom ends before the next input.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Murder_On_Snake_Road.Tests
{
    public class CarouselTests
    {
        static Driver OpenCarousel(out Pad pad)
        {
            Driver game = new Driver();
            pad = game.ToMenu();
            game.Tap(pad, Button.Y);
            game.Settle(state.MIROVIA);
            return game;
        }

        /// <summary>
        /// A nonzero value tilts the left stick for one frame; otherwise the given button is
        /// tapped. Either way it returns only once the slide has finished.
        /// </summary>
        static void Slide(Driver game, Pad pad, float stick, Button dpad = Button.A)
        {
            if (stick != 0)
                game.Stick(pad, stick, 0, 1);
            else
                game.Tap(pad, dpad);
            game.Until(() => game.Get<ControllerState>("CoverCarousel").Move_Duration == 0);
        }

        /// <summary>
        /// The cover's top-left texel, to compare with what a fully zoomed cover puts on screen.
        /// </summary>
        static Color CoverColour(Driver game, int cover)
        {
            Color[] colour = new Color[1];
            game.Get<Texture2D[]>("image_covers")[cover].GetData(0, new Rectangle(0, 0, 1, 1), colour, 0, 1);
            return colour[0];
        }

        static void ZoomAndClose(Driver game, Pad pad, Button close)
        {
            ControllerState carousel = game.Get<ControllerState>("CoverCarousel");
            game.Tap(pad, Button.A);
            game.Until(() => carousel.Zoom_Timer == carousel.Zoom_Timer_Max);
            // A fully zoomed cover covers pixel (20, 20) of the back buffer.
            Assert.Equal(CoverColour(game, carousel.Image), game.Pixel(20, 20));

            game.Tap(pad, close);
            game.Until(() => carousel.Zoom_Timer == 0);
            Assert.Equal(state.MIROVIA, game.State);
        }

        [Fact]
        public void Covers_slide_and_wrap_zoom_and_shrink_then_back_leaves()
        {
            using Driver game = OpenCarousel(out Pad pad);
            ControllerState carousel = game.Get<ControllerState>("CoverCarousel");
            Assert.Equal(12, carousel.Image);

            // Thirteen left slides from cover 12 pass 0 and wrap: 12 - 13 = -1, which becomes 23.
            for (int i = 0; i < 13; i++)
                Slide(game, pad, -1);
            Assert.Equal(23, carousel.Image);
            Slide(game, pad, 0, Button.Right);
            Assert.Equal(0, carousel.Image);
            Slide(game, pad, 0, Button.Left);
            Assert.Equal(23, carousel.Image);

            // A, B and Back each shrink a zoomed cover without leaving the screen; Back with no
            // cover zoomed goes to the title.
            ZoomAndClose(game, pad, Button.A);
            ZoomAndClose(game, pad, Button.B);
            ZoomAndClose(game, pad, Button.Back);

            game.Tap(pad, Button.Back);
            game.Settle(state.Title);
        }

        [Fact]
        public void No_slide_starts_while_a_cover_is_zoomed_or_shrinking()
        {
            using Driver game = OpenCarousel(out Pad pad);
            ControllerState carousel = game.Get<ControllerState>("CoverCarousel");

            // Right pressed while the zoom grows starts no slide, nor does the stick while the
            // cover shrinks, so the cover stays 12.
            game.Tap(pad, Button.A);
            game.Tap(pad, Button.Right);
            Assert.Equal(0, carousel.Move_Duration);

            game.Until(() => carousel.Zoom_Timer == carousel.Zoom_Timer_Max);
            game.Tap(pad, Button.B);
            game.Stick(pad, 1, 0, 1);
            Assert.Equal(0, carousel.Move_Duration);
            Assert.Equal(12, carousel.Image);
        }
    }
}
