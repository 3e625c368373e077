/*
 * Public Position, Room, Man and holding-flag fields with no behavior.
 */
using Microsoft.Xna.Framework;

namespace Murder_On_Snake_Road
{
    class pointer
    {
        public bool Is_Holding_Man;

        public int Room;
        public int Man;

        public Vector2 Position;

    }
}
