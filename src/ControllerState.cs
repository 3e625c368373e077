/*
 * Public field holder with no methods for button flags, zoom state and movement values; fields
 * without initializers start at false or zero, and the rest carry fixed defaults.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Murder_On_Snake_Road
{
    class ControllerState
    {
        //Buttons//

        public bool A_Pressed;
        public bool B_Pressed;




        //Xbox Zoom In//

        public bool Is_Zoomed;

        public int Move_Speed;
        public int Image;
        public int Move_Duration;
        public int Move_Amount;
        public int Duration_Max = 50;
        /// <summary>
        /// Speed_Dpad defaults to half of Speed_LS, 5 against 10.
        /// </summary>
        public int Speed_Dpad = 5;
        public int Speed_LS = 10;

        public float Zoom_Timer;
        public float Zoom_Timer_Max = 20;
        public float Scale;
        public float Width;
    }
}
