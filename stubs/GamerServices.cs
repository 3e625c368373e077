// Stand-in for XNA's gamer services (sign-in, billing and the Guide overlay), which MonoGame does
// not have. Only the members the game calls are here. The copy is a trial and nobody is signed in,
// unless a test's own call changes that; the marketplace never unlocks the game. A message box is
// shown on the console and in the window title and answered on that player's pad: D-pad up/down
// moves the focus, A chooses, B cancels; it closes when the button is released.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get; set; }
    }

    public class Gamer
    {
        public string Gamertag { get; set; }

        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public class SignedInGamer : Gamer
    {
        public bool IsSignedInToLive { get; set; }
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    public class SignedInGamerCollection
    {
        readonly SignedInGamer[] gamers = new SignedInGamer[4];

        /// <summary>
        /// Null where nobody is signed in. Only a test signs a profile in.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers[(int)index]; }
            set { gamers[(int)index] = value; }
        }
    }

    /// <summary>
    /// One overlay on screen: a message box, or a notice with a single button and no result.
    /// </summary>
    class GuideOverlay : IAsyncResult
    {
        public PlayerIndex Player;
        public string Title;
        public string Text;
        public List<string> Buttons;
        public int Focus;
        public int? Result;
        public Buttons? Chosen;
        public GamePadState Previous;

        public object AsyncState => null;
        public bool IsCompleted { get; set; }
        public bool CompletedSynchronously => false;
        public WaitHandle AsyncWaitHandle => throw new NotSupportedException();
    }

    public static partial class Guide
    {
        static GuideOverlay overlay;

        /// <summary>
        /// The copy is unpaid. Only a test's own call may set this to false.
        /// </summary>
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode => SimulateTrialMode;

        public static bool IsVisible => overlay != null;

        static GameWindow Window;
        static string WindowTitle;

        /// <summary>
        /// A new game starts with the overlay closed.
        /// </summary>
        internal static void Start(GameWindow window)
        {
            Window = window;
            WindowTitle = window.Title;
            overlay = null;
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            overlay = new GuideOverlay
            {
                Player = player,
                Title = title,
                Text = text,
                Buttons = new List<string>(buttons),
                Focus = focusButton,
                Previous = GamePad.GetState(player)
            };
            Console.WriteLine("[" + icon + "] " + title + ": " + text);
            ShowOverlay();
            return overlay;
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ((GuideOverlay)result).Result;
        }

        /// <summary>
        /// No marketplace can be reached here: a notice says so and the copy stays a trial.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            BeginShowMessageBox(player, "MARKETPLACE", "The marketplace cannot be reached here. The game stays a trial.", new[] { "Back" }, 0, MessageBoxIcon.None, null, null);
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            BeginShowMessageBox(PlayerIndex.One, "SIGN IN", "No gamer profile can be signed in here.", new[] { "Back" }, 0, MessageBoxIcon.None, null, null);
        }

        static void ShowOverlay()
        {
            string title = overlay.Title + " - " + overlay.Text;
            for (int i = 0; i < overlay.Buttons.Count; i++)
                title += (i == overlay.Focus ? "  [" : "  ") + overlay.Buttons[i] + (i == overlay.Focus ? "]" : "");
            Console.WriteLine(title);
            Window.Title = title;
        }

        /// <summary>
        /// Reads the overlay's pad once a frame, counting only presses that begin while it is open.
        /// </summary>
        internal static void Update()
        {
            if (overlay == null)
                return;

            GamePadState pad = GamePad.GetState(overlay.Player);
            GamePadState last = overlay.Previous;
            overlay.Previous = pad;

            if (overlay.Chosen != null)
            {
                if (pad.IsButtonUp(overlay.Chosen.Value))
                {
                    overlay.IsCompleted = true;
                    overlay = null;
                    Window.Title = WindowTitle;
                }
            }
            else if (pad.IsButtonDown(Buttons.A) && last.IsButtonUp(Buttons.A))
            {
                overlay.Result = overlay.Focus;
                overlay.Chosen = Buttons.A;
            }
            else if (pad.IsButtonDown(Buttons.B) && last.IsButtonUp(Buttons.B))
                overlay.Chosen = Buttons.B;
            else if (pad.IsButtonDown(Buttons.DPadUp) && last.IsButtonUp(Buttons.DPadUp) && overlay.Focus > 0)
            {
                overlay.Focus--;
                ShowOverlay();
            }
            else if (pad.IsButtonDown(Buttons.DPadDown) && last.IsButtonUp(Buttons.DPadDown) && overlay.Focus < overlay.Buttons.Count - 1)
            {
                overlay.Focus++;
                ShowOverlay();
            }
        }
    }

    /// <summary>
    /// Runs the Guide overlay for the game it is added to.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
            Guide.Start(game.Window);
        }

        public override void Update(GameTime gameTime)
        {
            Guide.Update();
        }
    }
}
