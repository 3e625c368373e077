/*
 * Public field holder with no behavior; flags start false and counters zero, while Clue_Max,
 * Show_Delay_Max, Start_Delay_Max and Wrong_Max carry fixed defaults.
 */
using System.Collections.Generic;

namespace Murder_On_Snake_Road
{
    class minigame
    {
        public bool Active;
        public bool Init;
        public bool Brain_Turn;
        public bool Good;
        public bool Begin;
        public int Clue;
        public int Temp_Clue;
        public int Clue_Max = 5;
        public int Number_Rounds;
        public int Show_Delay;
        public int Show_Delay_Max = 60;
        /// <summary>
        /// Starts as null and must be assigned a list before use.
        /// </summary>
        public List<int> Buttons;

        public int Button;
        public int Start_Delay;
        public int Start_Delay_Max = 60;

        public float Wrong;
        public float Wrong_Max = 120f;
    }
}
