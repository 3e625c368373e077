using System;

namespace Murder_On_Snake_Road
{
    static class MyMath
    {
        static Random random = new Random();

        /// <summary>
        /// A whole number from min to max, both included.
        /// </summary>
        public static int GetRandomInteger(int min, int max)
        {
            return random.Next(min, max + 1);
        }
    }
}
