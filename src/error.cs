using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Murder_On_Snake_Road
{
    /// <summary>
    /// The message box queued by Error_Call. Show stays true until Error_Show has opened the box
    /// (clearing Requested) and ended it once Result is completed.
    /// </summary>
    class error
    {
        public bool Show;
        public bool Requested;

        public PlayerIndex Player;
        public string Title;
        public string Text;
        public List<string> Buttons;
        public MessageBoxIcon Alert;

        public IAsyncResult Result;
    }
}
