using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Murder_On_Snake_Road.Tests
{
    enum Button { A, B, X, Y, Back, Guide, Start, LeftStick, RightStick, LB, RB, Up, Down, Left, Right }

    /// <summary>
    /// A virtual SDL game controller; MonoGame's GamePad reads it like a real pad.
    /// </summary>
    sealed class Pad
    {
        const string Sdl = "libSDL2-2.0.so.0";
        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int index);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(Sdl)] internal static extern int SDL_JoystickDetachVirtual(int index);

        readonly IntPtr joystick;
        public readonly PlayerIndex Index;

        public Pad(PlayerIndex index)
        {
            Index = index;
            joystick = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0));
            SDL_JoystickSetVirtualAxis(joystick, 4, short.MinValue);
            SDL_JoystickSetVirtualAxis(joystick, 5, short.MinValue);
        }

        public void Set(Button button, bool down) => SDL_JoystickSetVirtualButton(joystick, (int)button, (byte)(down ? 1 : 0));

        /// <summary>
        /// The left stick, -1 to 1 on each axis, with y up as on the pad.
        /// </summary>
        public void Stick(float x, float y)
        {
            SDL_JoystickSetVirtualAxis(joystick, 0, (short)(x * short.MaxValue));
            SDL_JoystickSetVirtualAxis(joystick, 1, (short)(-y * short.MaxValue));
        }
    }

    /// <summary>
    /// Runs one Game1 frame by frame with SDL's events pumped before each frame, as Run() would.
    /// </summary>
    sealed class Driver : IDisposable
    {
        public readonly Game1 Game;
        public bool Exited;
        readonly List<Pad> pads = new List<Pad>();
        readonly Action pump;

        public Driver()
        {
            Guide.SimulateTrialMode = true;
            for (int i = 0; i < 4; i++)
                Gamer.SignedInGamers[(PlayerIndex)i] = null;

            // MonoGame shuts OpenAL down when a Game is disposed but leaves it marked as initialised,
            // and keeps the last game's sound instances, bound to the old OpenAL context, for reuse.
            FieldInfo sound = typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);
            sound.SetValue(null, Enum.ToObject(sound.FieldType, 0));
            Type pool = typeof(SoundEffect).Assembly.GetType("Microsoft.Xna.Framework.Audio.SoundEffectInstancePool");
            foreach (string list in new[] { "_playingInstances", "_pooledInstances" })
                ((System.Collections.IList)pool.GetField(list, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();

            Game = new Game1();
            Game.IsFixedTimeStep = false;
            Game.Exiting += (sender, args) => Exited = true;
            object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
            MethodInfo loop = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);
            pump = () => loop.Invoke(platform, null);
        }

        /// <summary>
        /// The test's own sign-in: a LIVE profile on pad one that may buy.
        /// </summary>
        public static void SignInBuyer()
        {
            SignedInGamer gamer = new SignedInGamer { Gamertag = "Player", IsSignedInToLive = true };
            gamer.Privileges.AllowPurchaseContent = true;
            Gamer.SignedInGamers[PlayerIndex.One] = gamer;
        }

        public T Get<T>(string field) => (T)typeof(Game1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);

        public state State => Get<state>("State");
        // The game's Video and VideoPlayer share their names with MonoGame's, so they go untyped here.
        public dynamic Player => Get<object>("player");
        public object Clip => Get<object>("player").GetType().GetField("video", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Get<object>("player"));
        public object[] Clues => Get<object[]>("clues");
        public int Clue => Get<int>("Clue");
        public minigame Minigame => Get<minigame>("Minigame");
        public pointer Pointer => Get<pointer>("Pointer");
        public man[] Suspect => Get<man[]>("Suspect");
        public bool Paused => Get<bool>("Pause");

        public float MusicVolume
        {
            get
            {
                AudioCategory music = Get<AudioEngine>("MyAudioEngine").GetCategory("Music");
                return ((float[])typeof(AudioCategory).GetField("_volume", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(music))[0];
            }
        }

        public void Frame(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                pump();
                Game.RunOneFrame();
            }
        }

        /// <summary>
        /// Steps frames until the condition holds; fails after the given wall-clock seconds.
        /// </summary>
        public void Until(Func<bool> condition, double seconds = 10)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
                Frame();
            }
        }

        public Pad AttachPad()
        {
            Pad pad = new Pad((PlayerIndex)pads.Count);
            pads.Add(pad);
            Until(() => GamePad.GetState(pad.Index).IsConnected);
            return pad;
        }

        /// <summary>
        /// Holds the button for two frames, then lets it go for two.
        /// </summary>
        public void Tap(Pad pad, Button button)
        {
            pad.Set(button, true);
            Frame(2);
            pad.Set(button, false);
            Frame(2);
        }

        public void Hold(Pad pad, Button button, int frames)
        {
            pad.Set(button, true);
            Frame(frames);
            pad.Set(button, false);
            Frame();
        }

        public void Stick(Pad pad, float x, float y, int frames)
        {
            pad.Stick(x, y);
            Frame(frames);
            pad.Stick(0, 0);
            Frame();
        }

        /// <summary>
        /// Waits for the fades to end, with the game on the given screen.
        /// </summary>
        public void Settle(state screen)
        {
            Until(() => State == screen && Get<int>("Fade") == 0 && Get<int>("FadeTarget") == 0);
        }

        /// <summary>
        /// Starts the game to the title and presses Start on a new pad: the menu.
        /// </summary>
        public Pad ToMenu()
        {
            Pad pad = AttachPad();
            Settle(state.Title);
            Tap(pad, Button.Start);
            return pad;
        }

        /// <summary>
        /// From the menu: a new game, clue 0's clip over and the start delay run out.
        /// </summary>
        public void ToBoard(Pad pad)
        {
            Tap(pad, Button.A);
            Settle(state.Play);
            Until(() => (MediaState)Player.State == MediaState.Stopped && Get<int>("NewGame_Counter") == 0);
        }

        /// <summary>
        /// Steers the pointer with the left stick at full tilt until it is within 5 px of the target.
        /// </summary>
        public void PointAt(Pad pad, Vector2 target)
        {
            Until(() =>
            {
                Vector2 to = target - Pointer.Position;
                pad.Stick(Math.Abs(to.X) < 5 ? 0 : Math.Sign(to.X), Math.Abs(to.Y) < 5 ? 0 : -Math.Sign(to.Y));
                return Math.Abs(to.X) < 5 && Math.Abs(to.Y) < 5;
            });
            Frame();
        }

        /// <summary>
        /// Once the clip has ended, Y for the next clue; a memory game that this arms is played
        /// through and won.
        /// </summary>
        public void NextClue(Pad pad)
        {
            ClipOver();
            Tap(pad, Button.Y);
            if (Minigame.Active)
            {
                ClipOver();
                Frame();
                Tap(pad, Button.A);
                while (Minigame.Active)
                {
                    Until(() => !Minigame.Brain_Turn);
                    for (int i = 0; i < Minigame.Buttons.Count - 1; i++)
                        Tap(pad, (Button)Minigame.Buttons[i]);
                }
            }
        }

        public void ClipOver() => Until(() => (MediaState)Player.State == MediaState.Stopped);

        public Color Pixel(int x, int y)
        {
            Color[] pixel = new Color[1];
            Game.GraphicsDevice.GetBackBufferData(new Rectangle(x, y, 1, 1), pixel, 0, 1);
            return pixel[0];
        }

        public void Dispose()
        {
            for (int i = pads.Count - 1; i >= 0; i--)
                Pad.SDL_JoystickDetachVirtual(i);
            pump();
            // Each game's OpenAL buffers go with it; left to finalizers they would delete the next
            // game's buffers of the same numbers.
            Get<SoundBank>("MySoundBank").Dispose();
            Get<WaveBank>("MyWaveBank").Dispose();
            Get<AudioEngine>("MyAudioEngine").Dispose();
            Game.Dispose();
        }
    }
}
