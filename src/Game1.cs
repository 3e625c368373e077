/*
 * Runs a console detective game as one XNA Game class. Update and Draw each switch on the State
 * field to a pair of navigation and drawing methods per screen: load, splash, title, the cover
 * carousel, help and play. Screen changes go through FadeTo, which only records a target;
 * FadeScreen, called from Draw, ramps a black overlay up, swaps State and runs that screen's init
 * method at full black, then ramps it down, and Update ignores input until the fade is back at
 * zero. During play, numbered clue videos and a matching ticker advance on button presses while
 * the player drags suspect tokens around a house map, with a repeat-the-sequence minigame inserted
 * every few clues and a final accusation. Message boxes, profile sign-in and save storage run as
 * multi-frame state machines polled from Update through shared flags.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

using System.IO;
using System.Xml.Serialization;

namespace Murder_On_Snake_Road
{
    /// <summary>
    /// Every screen keeps its state in fields, so methods pass data only through them. Most input
    /// uses a *_Pressed flag that is cleared when the button is seen released and set when a press
    /// is acted on, which turns a held button into a single press.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        /// <summary>
        /// Pad state read at the start of each navigation method and reused for the rest of the
        /// frame. Minigame_Draw also reads the buttons stored here by the last Update instead of
        /// polling again.
        /// </summary>
        GamePadState Control;

        /// <summary>
        /// Pending message box; while its Show flag is set, Update runs Error_Show and skips all
        /// screen navigation.
        /// </summary>
        error Error = new error();
        /// <summary>
        /// Carousel position, slide and zoom state for the MIROVIA screen. MIROVIA_Init resets only
        /// the centred index and the strip sizes, so slide and zoom values carry over between
        /// visits.
        /// </summary>
        ControllerState CoverCarousel = new ControllerState();

        /// <summary>
        /// Starts in Load, so the first frames draw LOADING while Load counts down.
        /// </summary>
        state State = state.Load;
        /// <summary>
        /// Screen that FadeScreen switches to once the overlay is fully opaque.
        /// </summary>
        state TargetState;

        SpriteFont Font;

        /// <summary>
        /// DataLoaded and Signed_In gate the title menu; with Uses_Data false, both become true as
        /// soon as Start is pressed.
        /// </summary>
        bool DataLoaded;
        bool Signed_In;
        /// <summary>
        /// Set once the storage selector has been opened, so LoadData polls its IAsyncResult
        /// instead of opening it again; clearing it forces a new selection.
        /// </summary>
        bool StorageDeviceSelected = false;
        StorageDevice storagedevice;
        /// <summary>
        /// Result of the storage selector. LoadData polls it, and SaveData checks it again before
        /// writing.
        /// </summary>
        IAsyncResult iasyncresult;
        /// <summary>
        /// Shared by LoadData and SaveData; each closes it after its own file work.
        /// </summary>
        FileStream filestream;
        StorageContainer container;
        /// <summary>
        /// Used both as the storage container name and as the stem of the save file, giving
        /// File_Name + ".sav" inside the container.
        /// </summary>
        string File_Name = "Game_Save";
        /// <summary>
        /// When false, profile checks, storage selection, loading, saving and the SAVING and
        /// LOADING bars are all bypassed.
        /// </summary>
        bool Uses_Data = false;

        /// <summary>
        /// Object handed to XmlSerializer; Load_Set and Save_Set copy values between it and the
        /// live Data_Test field.
        /// </summary>
        SaveGameData savegamedata = new SaveGameData();
        /// <summary>
        /// XmlSerializer needs this type public with a parameterless constructor, and each public
        /// field becomes an element in the .sav file.
        /// </summary>
        [Serializable]
        public class SaveGameData
        {
            public bool Data_Test;

            public SaveGameData()
            {
            }
        }

        /// <summary>
        /// Live copy of the saved flag; CreateData sets its default.
        /// </summary>
        bool Data_Test;

        /// <summary>
        /// Countdown in gated Update frames. LoadData sets it to 120 after creating a new file,
        /// SaveData runs on the frame it reaches 1, and while it is above zero the title menu is
        /// hidden and SAVING is drawn. Starting from 120, the write happens 119 frames after the
        /// one that set it, about two seconds at XNA's default 60 updates per second.
        /// </summary>
        int SaveGameRequested;

        /// <summary>
        /// Gamertag recorded at first sign-in; Check_Profile treats any other gamertag on the
        /// primary pad as a change of player.
        /// </summary>
        string Primary_Player_Name;

        /// <summary>
        /// Music category of the audio project; the LB toggle sets its volume to 0 or 1.
        /// </summary>
        AudioCategory Volume;
        AudioEngine MyAudioEngine;
        WaveBank MyWaveBank;
        SoundBank MySoundBank;
        /// <summary>
        /// Background track cue, started once after loading and paused and resumed along with the
        /// game.
        /// </summary>
        Cue Music;

        Texture2D image_title;
        Texture2D image_help;
        Texture2D image_box;
        Texture2D image_control_lb;
        Texture2D image_mirovia_bar;
        Texture2D image_mirovia_back;
        Texture2D image_mirovia_arrow;
        Texture2D image_mirovia_controls;
        Texture2D image_mirovia_logo;
        Texture2D image_mirovia_coin;
        Texture2D image_control_a;
        Texture2D image_control_b;
        Texture2D image_control_x;
        Texture2D image_control_y;
        Texture2D image_control_back;
        /// <summary>
        /// Cover textures and Titles are parallel arrays indexed by CoverCarousel.Image. They must
        /// keep the same length, which also sets the slot width of the thumbnail strip in
        /// MIROVIA_Init.
        /// </summary>
        Texture2D[] image_covers = new Texture2D[24];
        string[] Titles = new string[24]
            {
                "A Killer's Dream",
                "Crisis Nuclear Holocaust",
                "Mirror",
                "Advanced Rock Paper Scissors",
                "Arrow Run",
                "Bed Time Nursery Rhymes",
                "Blow",
                "Cassie's Corner",
                "Drop Zone",
                "Head Shot",
                "Head Shot 2",
                "Johnny's Minefield",
                "Johnny's Skydiving Lessons",
                "Reef Rave",
                "The Drinking Game",
                "The Headsman",
                "Wacky Water Fun",
                "War: The Card Game Advanced",
                "Who Did I Date Last Night?",
                "Don't Be Nervous Talking To Girls",
                "Hotel Danger",
                "Boom Chick Chick",
                "Mind Warp",
                "Murder On Snake Road"
            };

        /// <summary>
        /// Cleared when Back is up and set when Back is acted on. The press-start phase of the
        /// title, the carousel and play all ignore Back while it is set, so a Back held across a
        /// screen change is not acted on twice.
        /// </summary>
        bool Back_Pressed;
        bool LB_Pressed;
        bool A_Pressed, B_Pressed;
        bool Pause;
        bool Start_Pressed;
        /// <summary>
        /// True while the title shows PRESS START; the first pad to press Start clears it and
        /// becomes Primary_Pad.
        /// </summary>
        bool Press_Start = true;
        bool Music_Is_On = true;

        /// <summary>
        /// Number of Load calls before content loads, so LOADING is drawn first.
        /// </summary>
        int Load_Wait = 3;

        /// <summary>
        /// Index of the controlling pad, cast to PlayerIndex wherever input or a profile is read.
        /// </summary>
        int Primary_Pad;
        /// <summary>
        /// Fade is the current overlay alpha from 0 to 255, and FadeTarget is 255 while fading out
        /// and 0 otherwise. Update handles input only when both are 0.
        /// </summary>
        int Fade;
        int FadeTarget;
        /// <summary>
        /// Update frames spent on the splash screen.
        /// </summary>
        int Splash_Counter;

        /// <summary>
        /// Phase fed to Math.Sin for the size pulse of PRESS START.
        /// </summary>
        float Pulse;
        /// <summary>
        /// Coin rotation in whole degrees, 0 to 359.
        /// </summary>
        float Coin;

        Color Text_Color = Color.White;

        #region story
        /// <summary>
        /// Makes Play_Nav start the first clip on its first frame after Init_Level.
        /// </summary>
        bool Show_Intro;
        bool Y_Pressed, X_Pressed;
        /// <summary>
        /// Set once clue 33 has finished. From then on A accuses the suspect under the pointer
        /// instead of picking up tokens.
        /// </summary>
        bool Choose_Killer;

        /// <summary>
        /// Index into both clues and Clue_Text: 0 to 33 are the story clips, 34 the wrong answer,
        /// 35 the right answer, and 36 and 37 the minigame prompts.
        /// </summary>
        int Clue;
        /// <summary>
        /// In trial mode, play stops at this clue until the full game is unlocked.
        /// </summary>
        int Trail_Clue = 13;
        /// <summary>
        /// Frames after a level starts during which X and Y are ignored and the video controls are
        /// hidden; Init_Level sets it to 120.
        /// </summary>
        int NewGame_Counter;

        /// <summary>
        /// Left edge of the ticker text; it starts at 640 and scrolls left.
        /// </summary>
        float Ticker_X;
        /// <summary>
        /// Pixels per frame, chosen so the text scrolls its full width over the length of the clip.
        /// </summary>
        float Ticker_Speed;

        /// <summary>
        /// Suspect names, indexed the same way as Suspect and image_man.
        /// </summary>
        string[] Names = new string[7] { "SHANNON", "PATRICK", "LINDSAY", "TINA", "KELLY", "DAVE", "JOHNNY" };
        /// <summary>
        /// One entry per clip in clues at the same index; Play_New_Clip reads both arrays with the
        /// same Clue.
        /// </summary>
        string[] Clue_Text = new string[38]
            {
                "Poor Patrick he didn't deserve to die, especially with a Battleaxe in the back of his head.  I want to catch this killer and I know it must have been one of the people at the house that night.  There was me, Patrick, Lindsay, Kelly, Tina, Dave and Johnny at the house that night.  We were all meeting at Patrick's house for his birthday.  I arrived at the house at around nine.  When I walked in the door I could tell I was one of the last to arrive because the house was buzzing with chatter.  Tina was in the kitchen, putting icing on the birthday cake.  I think she wrote something like 'Congrats, you're not dead yet you big huge fatty, now eat some cake'.  She always had a strange sense of humour.",
                "Lindsay and Kelly were in the living room gossiping about boys.  They were pretty much boy crazy and their entire lives revolved around who they're dating.  Personally I could care less about this kind of crap.",
                "Johnny was in Patrick's office, probably trying to download some obscene picture to put as his desktop image.  That was Johnny's 'thing'.  He'd do that every time he was over.",
                "Dave was in the second guest room unpacking.  He was staying the night.  He lives on the other side of town and a sixty dollar cab ride must suck.",
                "I heard the first bathroom flush so that must have been Patrick.",
                "I took my shoes off and went to the living room to talk to the girls.",
                "Tina brought the cake out into the Dining Room.",
                "When I entered the living room Kelly stormed out.  Apparently they had a fight about one of the boys.  That was nothing new for those two so I sat down and tried to relax.",
                "The moment I sat down I heard Johnny say 'it's time for cake'.  I went into the dining room and Johnny called out for Patrick.",
                "Patrick was in the bathroom for a long time so either he had the runs or he didn't want to do that whole cake thing.  Either way we got him over.  We sang happy birthday to him and he cut the cake.",
                "I got up and went to the master bathroom.  I hate using the smaller ones because I'm kind of claustrophobic.  Plus I don't think Patrick cleans them.  Like ever.  It was in use, so I went into the first guest bedroom and used the first bathroom.",
                "I left through the second guest bedroom and noticed that none of Dave's things were unpacked yet.",
                "I walked to the kitchen to see people were still around.  Patrick was sitting at the table going to town on his cake.",
                "Patrick and Tina then walked to the kitchen and started cleaning up.",
                "I'm not lazy, I would have helped clean up too, but there's only so much room and it's a small kitchen.  So I went to the living room to chill out.  That's when I saw Johnny and Lindsay making out.  Oops, I forgot to mention Johnny and Kelly are dating.  So what was Johnny doing with Lindsay?  What a sleaze.  They quickly stopped kissing.  I was appalled so I left immediately.",
                "I needed to get some fresh air so I went out on the back porch to have a cigarette.  That's when I saw Johnny walk around the house up to the back porch.  He was walking on the grass with no shoes even though the ground was soaking wet.  I guess he snuck out the sliding door in the living room.  The door doesn't go anywhere, it just leads to the side of the house.",
                "He begged me not to tell Kelly.  I told him I wouldn't tell Kelly, if he told her himself.  He looked very guilty as he walked back into the house.",
                "After a few minutes I went back inside to talk to Patrick.  I couldn't find him at first.  There was no one in the master bedroom or the second bathroom.",
                "I found Patrick on his computer laughing at whatever Johnny downloaded earlier.  I wish I could have seen it, but Patrick told me it wasn't for girls.  Whatever that means...",
                "I asked where Tina went.  Patrick told me Tina went outside to take the garbage out.",
                "I haven't seen Dave in a long time.  I was wondering what he was up to.  I walked over to the second guest room.  He was there finishing unpacking his stuff.  I have no idea what took him so long.  How much stuff did he pack?",
                "I heard a noise in the closet, it sounded like a giggle.  But the night was already strange enough.  I wasn't going to question it.",
                "I walked back in the dining room.  Tina had come in from taking out the garbage.  One of the bags broke and garbage juice fell all over her face and skirt.  She smelt like the most epic stench you can imagine.  Very hot.  Tina ran to the master bathroom to have a shower.",
                "I went into the living room to see Lindsay playing with this life sized battle axe.  She was swinging it around like some kind of fool.  I told her to put it down before someone got killed.  Who would have thought I'd be right?  Then Kelly walked in.",
                "Lindsay and I had awkward looks on our faces.  We knew Lindsay had just made out with Kelly's boyfriend.  Kelly was in an amazing mood, as if she was just making out with someone herself.  She didn't even notice how strange Lindsay and I were acting.",
                "I wanted to see how Tina was doing.  I thought she was going to cry earlier.  I went to the master bathroom and she wasn't there.  I went into the first guest bedroom and checked the first bathroom.  She was in the shower singing, apparently the master bathroom didn't have the soap she liked.",
                "The night was turning out to be mental.  I went to the kitchen to get a drink.",
                "As I went to the kitchen I noticed the office was empty.  I felt like everyone was hiding from each other. ",
                "I haven't seen Kelly and Dave for most of the night.  Lindsay and Johnny were sneaking off to secretly make out.  It was getting late, I checked my watch and it was 11:30.  I walked over to the hallway and saw that someone was using the first bathroom.",
                "I walked over to the master bedroom and it was locked.  I thought Patrick might have been changing in there or something.",
                "Then I see Lindsay come around the side of the house to the back porch.  She doesn't have shoes on either.  She told me that she loves Johnny and that she needs to tell him right away.  Seriously, who cares?",
                "I told her I have no clue where anyone was, and I haven't seen Johnny since their make out session.  I walk back into the house looking for Johnny.",
                "I headed towards the living room.  I noticed that the second guest bedroom and second bathroom had the lights on.  Maybe Johnny was in one of those rooms?  I was going to go check, but something strange caught my eye.",
                "Peaking through the door of the living room, I saw the handle of the battle axe sticking out.  I opened the door and that's when I saw it.  A battleaxe stuck in the back of Patrick's head.  I yelled, 'there's a battleaxe stuck in the back of Patrick's head'.  At that moment everyone appeared over my shoulders.  I don't know where they came from, but I know one of them did it.  Who was with Patrick last?  Whoever that was must be the killer.  Detective, do you know who the killer is?",
                "Come on, there was only five options and you got this wrong?  Detective, you better go back and try that again.",
                "That's right.  Dave and Kelly were hiding all night while they secretly made out.  Johnny and Kelly were dating at the time, but she didn't want Johnny to find out she was cheating on him.  Little did Kelly know that Johnny was also cheating on her with Lindsay.  I know what you're thinking has everyone gone mad?  Anyways, apparently Patrick had webcams installed in every room of the house.  Patrick was on the computer laughing because he could see Dave and Kelly making out in the master bathroom and again in the second guest bedroom.  He went to tell Kelly that he saw everything and she lost it.  Good job detective.",
                "I can't seem to remember what happened next?  Can you help me?",
                "I have no idea what happened after that.  Can you help jog my memory?"
            };
        #endregion

        #region play
        /// <summary>
        /// Clip played behind the title screen.
        /// </summary>
        Video intro;
        /// <summary>
        /// Single player shared by the title and play screens. Its State decides when clues may
        /// advance and when the cover image hides the video area.
        /// </summary>
        VideoPlayer player = new VideoPlayer();
        /// <summary>
        /// Indices 0 to 33 hold Murder_CLUE 1 to 34, followed by the wrong, right and two help
        /// clips at 34 to 37.
        /// </summary>
        Video[] clues = new Video[38];
        Texture2D image_gameboard;
        Texture2D image_dining1;
        Texture2D image_dining2;
        /// <summary>
        /// Highlight shapes for each room; Map_Move also uses their sizes as hit boxes centred on
        /// Room_Position.
        /// </summary>
        Texture2D[] image_rooms = new Texture2D[15];
        /// <summary>
        /// Room_Name, Room_Position and image_rooms share indices; index 10 is hit-tested with the
        /// two dining textures instead of image_rooms[10].
        /// </summary>
        string[] Room_Name = new string[15]
            {
                "BACK PORCH", "FIRST GUEST BEDROOM", "FIRST BATHROOM", "CLOSET", "SECOND GUEST BEDROOM", "LIVING ROOM", "MASTER BEDROOM", "SECOND BATHROOM", "OFFICE", "KITCHEN", "DINING ROOM", "FRONT PORCH", "LIVING ROOM", "HALLWAY", "MASTER BATHROOM"
            };
        /// <summary>
        /// Screen-pixel centres of each room's highlight.
        /// </summary>
        Vector2[] Room_Position = new Vector2[15]
            {
                new Vector2(606, 446), new Vector2(706, 305), new Vector2(795, 286), new Vector2(795, 350), new Vector2(883, 304), new Vector2(1040, 347), new Vector2(713, 495), new Vector2(822, 441), new Vector2(821, 561), new Vector2(929, 605), new Vector2(983, 554), new Vector2(1114, 553), new Vector2(1040, 346), new Vector2(793, 391), new Vector2(703, 615)
            };
        /// <summary>
        /// Centres of the two rectangles that together make up the dining room hit area.
        /// </summary>
        Vector2 Dining_Position1 = new Vector2(983, 504);
        Vector2 Dining_Position2 = new Vector2(1041, 576);
        Texture2D[] image_man = new Texture2D[7];
        Texture2D image_pointer;
        /// <summary>
        /// Last frame taken from the player. It is kept while the player is stopped, so the last
        /// picture stays under the cover.
        /// </summary>
        Texture2D videoTexture;
        Texture2D image_cover;
        Texture2D image_video_ui;
        #region data
        /// <summary>
        /// Pointer position, hovered room, hovered or held suspect index (-1 for none) and whether
        /// a token is held.
        /// </summary>
        pointer Pointer = new pointer();
        /// <summary>
        /// Token positions, one per name; Init_Game creates them and Init_Level places them.
        /// </summary>
        man[] Suspect = new man[7];
        /// <summary>
        /// Minigame state; Init_Level replaces it, so each new game starts with fresh counters.
        /// </summary>
        minigame Minigame = new minigame();
        #endregion
        #region minigame
        Texture2D image_brain;
        Texture2D image_big_a;
        Texture2D image_big_b;
        Texture2D image_big_x;
        Texture2D image_big_y;
        #endregion
        #endregion

        /// <summary>
        /// Requests the 1280x720 back buffer that every hard-coded position assumes, and adds the
        /// gamer services component that the Guide and Gamer calls need.
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);

            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;

            Content.RootDirectory = "Content";

            Components.Add(new GamerServicesComponent(this));
        }

        protected override void Initialize()
        {
            // Audio files are opened by path from the Content folder, not through the content
            // manager.
            MyAudioEngine = new AudioEngine("Content\\audio.xgs");
            MyWaveBank = new WaveBank(MyAudioEngine, "Content\\Wave Bank.xwb");
            MySoundBank = new SoundBank(MyAudioEngine, "Content\\Sound Bank.xsb");
            Volume = MyAudioEngine.GetCategory("Music");
            // The cue is only fetched here; it is first played once Load finishes.
            Music = MySoundBank.GetCue("track0");

            base.Initialize();
        }

        protected override void LoadContent()
        {
            // Only the font loads here so LOADING can be drawn; every other asset waits for Load.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            Font = Content.Load<SpriteFont>("Font");
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            // A pending message box is handled first. If Error_Show clears it, the check below
            // lets navigation run in the same frame.
            if (Error.Show)
            {
                Error_Show();
            }
            
            if (!Error.Show && !Guide.IsVisible)
            {
                // Input stays frozen for the whole fade, so navigation cannot start a second fade
                // or act on a half-switched screen.
                if (Fade == 0 && FadeTarget == 0)
                {
                    // Runs before the screen handler, so a sign-out or profile change is handled
                    // before any input is acted on.
                    Check_Profile();

                    if (State == state.Load)
                        Load();
                    else if (State == state.Splash)
                        Splash_Nav();
                    else if (State == state.Title)
                        Title_Nav();
                    else if (State == state.MIROVIA)
                        MIROVIA_Nav();
                    else if (State == state.Help)
                        Help_Nav();
                    else
                        Play_Nav();

                    // Counts down once per gated frame; the save runs on the frame the count
                    // reaches 1.
                    if (SaveGameRequested > 0)
                    {
                        if (SaveGameRequested == 1)
                            SaveData();
                        SaveGameRequested -= 1;
                    }
                }
            }

            // The coin keeps turning during fades and message boxes, unlike the gated navigation
            // above.
            if (State == state.Splash || State == state.MIROVIA)
            {
                Coin += 1;
                if (Coin == 360)
                    Coin = 0;
            }

            // Opening the system guide during play pauses the game; play resumes only through
            // Start.
            if ((Guide.IsVisible && State == state.Play) && !Pause)
            {
                Pause_Game();
            }

            MyAudioEngine.Update(); // For audio management.

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            spriteBatch.Begin();

            // LOADING is drawn with the font alone because the textures are not loaded yet.
            if (State == state.Load)
            {
                spriteBatch.DrawString(Font,
                    "LOADING",
                    new Vector2(640, 360),
                    Text_Color,
                    0,
                    new Vector2(Font.MeasureString("LOADING").X / 2f, Font.MeasureString("0").Y / 2f),
                    0.75f,
                    SpriteEffects.None,
                    0);
            }
            else if (State == state.Title)
                Title_Draw();
            else if (State == state.Splash)
                Splash_Draw();
            else if (State == state.MIROVIA)
                MIROVIA_Draw();
            else if (State == state.Help)
                Help_Draw();
            else
                Play_Draw();

            // The bars are drawn after the screen so they sit on top of it.
            if (Uses_Data)
            {
                if (SaveGameRequested > 0)
                {
                    spriteBatch.Draw(image_mirovia_bar, new Vector2(640, 360), null, Color.White, 0, new Vector2(image_mirovia_bar.Width / 2, image_mirovia_bar.Height / 2), 1, SpriteEffects.None, 0);
                    spriteBatch.DrawString(Font, "SAVING", new Vector2(640, 360), Color.White, 0, new Vector2(Font.MeasureString("SAVING").X / 2f, Font.MeasureString("0").Y / 2f), 1, SpriteEffects.None, 0);
                }

                // Shown from the Start press until LoadData finishes.
                if (!Press_Start && !DataLoaded)
                {
                    spriteBatch.Draw(image_mirovia_bar, new Vector2(640, 360), null, Color.White, 0, new Vector2(image_mirovia_bar.Width / 2, image_mirovia_bar.Height / 2), 1, SpriteEffects.None, 0);
                    spriteBatch.DrawString(Font, "LOADING", new Vector2(640, 360), Color.White, 0, new Vector2(Font.MeasureString("LOADING").X / 2f, Font.MeasureString("0").Y / 2f), 1, SpriteEffects.None, 0);
                }
            }

            // The fade advances here, once per Draw call, so its speed follows the draw rate; 255
            // / 15 gives 17 steps each way.
            FadeScreen();
            if (Fade > 0)
                spriteBatch.Draw(image_box, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, Fade));

            spriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// With Load_Wait at 3, the first two calls only count down and the third loads everything,
        /// so at least two frames show LOADING. The FadeTo at the end freezes navigation and then
        /// changes State, so this never runs a second time.
        /// </summary>
        private void Load()
        {
            if (Load_Wait > 0)
                Load_Wait--;

            if (Load_Wait == 0)
            {
                image_title = Content.Load<Texture2D>("title");
                image_help = Content.Load<Texture2D>("help");
                image_box = Content.Load<Texture2D>("box");

                image_control_a = Content.Load<Texture2D>("control_a");
                image_control_b = Content.Load<Texture2D>("control_b");
                image_control_x = Content.Load<Texture2D>("control_x");
                image_control_y = Content.Load<Texture2D>("control_y");
                image_control_lb = Content.Load<Texture2D>("control_lb");
                image_control_back = Content.Load<Texture2D>("back");

                image_mirovia_bar = Content.Load<Texture2D>("MIROVIA/mirovia_bar");
                image_mirovia_back = Content.Load<Texture2D>("MIROVIA/mirovia_back");
                image_mirovia_arrow = Content.Load<Texture2D>("MIROVIA/mirovia_arrow");
                image_mirovia_controls = Content.Load<Texture2D>("MIROVIA/mirovia_controls");
                image_mirovia_coin = Content.Load<Texture2D>("MIROVIA/mirovia_coin");
                image_mirovia_logo = Content.Load<Texture2D>("MIROVIA/mirovia_logo");

                // Cover assets carry their index in parentheses, from cover (0) to cover (23).
                for (int i = 0; i < image_covers.Length; i++)
                    image_covers[i] = Content.Load<Texture2D>("MIROVIA/cover (" + i + ")");

                for (int i = 0; i < image_rooms.Length; i++)
                    image_rooms[i] = Content.Load<Texture2D>("room" + i);

                for (int i = 0; i < image_man.Length; i++)
                    image_man[i] = Content.Load<Texture2D>("man (" + i + ")");

                image_pointer = Content.Load<Texture2D>("pointer");
                image_gameboard = Content.Load<Texture2D>("gameboard");
                image_dining1 = Content.Load<Texture2D>("dining1");
                image_dining2 = Content.Load<Texture2D>("dining2");

                image_cover = Content.Load<Texture2D>("cover");
                image_video_ui = Content.Load<Texture2D>("video_ui");
                image_brain = Content.Load<Texture2D>("brain");
                image_big_a = Content.Load<Texture2D>("big_a");
                image_big_b = Content.Load<Texture2D>("big_b");
                image_big_x = Content.Load<Texture2D>("big_x");
                image_big_y = Content.Load<Texture2D>("big_y");

                intro = Content.Load<Video>("video/Murder_INTRO");
                // clues.Length - 4 is 34, leaving the last four slots for the fixed clips loaded
                // below; the clip files are numbered from 1, so index i gets CLUE i + 1.
                for (int i = 0; i < clues.Length - 4; i++)
                    clues[i] = Content.Load<Video>("video/Murder_CLUE " + (i + 1));

                clues[34] = Content.Load<Video>("video/Murder_WRONG");

                clues[35] = Content.Load<Video>("video/Murder_RIGHT");

                clues[36] = Content.Load<Video>("video/Murder_HELP 01");
                clues[37] = Content.Load<Video>("video/Murder_HELP 02");

                // The suspects must exist before Init_Level places them.
                Init_Game();

                Music.Play();
                // Music starts before the fade, so it plays under the splash screen.
                FadeTo(state.Splash);
            }
        }

        /// <summary>
        /// Creates one token object per name; Init_Level later sets their positions.
        /// </summary>
        private void Init_Game()
        {
            for (int i = 0; i < Suspect.Length; i++)
                Suspect[i] = new man();
        }

        /// <summary>
        /// FadeScreen calls this each time the title becomes active, so the intro clip restarts on
        /// every return and music paused during play resumes.
        /// </summary>
        private void Init_Title()
        {
            if (Music.IsPaused)
                Music.Resume();

            player.Play(intro);

            State = state.Title;
        }

        /// <summary>
        /// FadeScreen calls this when Play becomes active. It resets the story, pointer, tokens,
        /// minigame and pause, so each new game starts from the first clue.
        /// </summary>
        private void Init_Level()
        {
            NewGame_Counter = 120;

            Choose_Killer = false;
            Show_Intro = true;
            Clue = 0;

            Ticker_X = 640;
            // 0.06 frames per millisecond is 60 per second. Example: text 6000 px wide over a 50 s
            // clip gives 50000 * 0.06 = 3000 frames and 2 px per frame, so the end of the text
            // reaches the centre as the clip ends.
            Ticker_Speed = Font.MeasureString(Clue_Text[Clue]).X / (float)(clues[Clue].Duration.TotalMilliseconds * 0.06);

            // Starting point of the pointer on the board.
            Pointer.Position = new Vector2(852, 427);
            Pointer.Is_Holding_Man = false;
            // -1 means no suspect is hovered.
            Pointer.Man = -1;

            // All seven tokens start on the back porch (Room_Position[0]) in
            // a grid two wide, 40 px apart, with rows 85 px apart and the seventh centred below.
            // Subtracting z raises each token by half its height.
            int x = 20;
            int y = 85;
            int z = image_man[0].Height / 2;

            // With Room_Position[0] at (606, 446), the first two tokens sit at x 586 and 626 on
            // the same row.
            Suspect[0].Position = new Vector2(Room_Position[0].X - x, Room_Position[0].Y - z);
            Suspect[1].Position = new Vector2(Room_Position[0].X + x, Room_Position[0].Y - z);
            Suspect[2].Position = new Vector2(Room_Position[0].X - x, Room_Position[0].Y - y - z);
            Suspect[3].Position = new Vector2(Room_Position[0].X + x, Room_Position[0].Y - y - z);
            Suspect[4].Position = new Vector2(Room_Position[0].X - x, Room_Position[0].Y + y - z);
            Suspect[5].Position = new Vector2(Room_Position[0].X + x, Room_Position[0].Y + y - z);
            Suspect[6].Position = new Vector2(Room_Position[0].X, Room_Position[0].Y + y * 2 - z);

            // The two rounds here become three before the first minigame is played, because
            // Play_Nav adds one after each Minigame_Init triggered by a finished prompt clip.
            Minigame = new minigame();
            Minigame.Number_Rounds = 2;

            Pause = false;
        }

        /// <summary>
        /// Plays the splash cue on the first frame and fades to the title on the 120th, about two
        /// seconds at 60 updates per second.
        /// </summary>
        private void Splash_Nav()
        {
            Splash_Counter += 1;

            if (Splash_Counter == 1)
                MySoundBank.PlayCue("dalsaza");

            if (Splash_Counter == 120)
                FadeTo(state.Title);
        }

        /// <summary>
        /// The coin rotates under the fixed logo, both centred on the screen.
        /// </summary>
        private void Splash_Draw()
        {
            spriteBatch.Draw(image_mirovia_coin, new Vector2(640, 360), null, Color.White, MathHelper.ToRadians(Coin), new Vector2(image_mirovia_coin.Width / 2, image_mirovia_coin.Height / 2), 1f, SpriteEffects.None, 0);
            spriteBatch.Draw(image_mirovia_logo, new Vector2(640, 360), null, Color.White, 0, new Vector2(image_mirovia_logo.Width / 2, image_mirovia_logo.Height / 2), 1f, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Has two phases. While Press_Start is set, any of the four pads may claim control with
        /// Start or exit with Back. After that only Primary_Pad drives the menu, and only once
        /// sign-in, loading and any pending save are done.
        /// </summary>
        private void Title_Nav()
        {
            int pad;
            List<string> list;

            if (Press_Start)
            {
                // Back_Pressed clears only when Back is up on every pad, so a Back that just
                // returned here from another screen cannot exit the game at once.
                if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Released && GamePad.GetState(PlayerIndex.Two).Buttons.Back == ButtonState.Released && GamePad.GetState(PlayerIndex.Three).Buttons.Back == ButtonState.Released && GamePad.GetState(PlayerIndex.Four).Buttons.Back == ButtonState.Released)
                    Back_Pressed = false;
               
                if (!Back_Pressed)
                {
                    // Pads are scanned in index order; the first one with Start held wins and ends
                    // the scan.
                    for (pad = 0; pad < 4; pad++)
                    {
                        Control = GamePad.GetState((PlayerIndex)pad);
                        if (Control.Buttons.Start == ButtonState.Pressed)
                        {
                            // With storage in use, the flags are cleared so Check_Profile runs
                            // sign-in and LoadData for the new primary pad.
                            if (Uses_Data)
                            {
                                CreateData();
                                Signed_In = false;
                                DataLoaded = false;
                                StorageDeviceSelected = false;
                            }
                            else
                            {
                                Signed_In = true;
                                DataLoaded = true;
                            }
                            Press_Start = false;
                            Primary_Pad = pad;

                            MySoundBank.PlayCue("click");
                            break;
                        }

                        // Back on a pad exits the game unless an earlier pad in the scan has
                        // already pressed Start.
                        if (Control.Buttons.Back == ButtonState.Pressed)
                            this.Exit();
                    }
                }

                // The sine of this value scales PRESS START between 0.70 and 0.80.
                Pulse += 0.1f;
                if (Pulse >= 360)
                    Pulse -= 360;
            }
            else
            {
                // The menu ignores input while a save is counting down or data is still loading.
                if (Signed_In && DataLoaded && SaveGameRequested == 0)
                {
                    Control = GamePad.GetState((PlayerIndex)Primary_Pad);

                    if (Control.Buttons.LeftShoulder == ButtonState.Released)
                        LB_Pressed = false;
                    if (Control.Buttons.A == ButtonState.Released)
                        A_Pressed = false;
                    if (Control.Buttons.B == ButtonState.Released)
                        B_Pressed = false;

                    // The branches form one chain, so only one button acts per frame, in the order
                    // LB, A, X, Y, B, Back.
                    if (Control.Buttons.LeftShoulder == ButtonState.Pressed)
                    {
                        // LB_Pressed makes a held LB toggle the music only once.
                        if (!LB_Pressed)
                        {
                            if (Music_Is_On)
                            {
                                Music_Is_On = false;
                                Volume.SetVolume(0);
                            }
                            else
                            {
                                Music_Is_On = true;
                                Volume.SetVolume(1);
                            }

                            MySoundBank.PlayCue("click");
                            LB_Pressed = true;
                        }
                    }
                    else if (Control.Buttons.A == ButtonState.Pressed)
                    {
                        // Stopping the intro video here frees the shared player for the first clue
                        // clip.
                        if (!A_Pressed)
                        {
                            player.Stop();
                            FadeTo(state.Play);
                            MySoundBank.PlayCue("click");
                            A_Pressed = true;
                        }
                    }
                    else if (Control.Buttons.X == ButtonState.Pressed)
                    {
                        // X and Y need no held-button guard because the fade they start stops
                        // navigation on the following frames.
                        FadeTo(state.Help);
                        MySoundBank.PlayCue("click");
                    }
                    else if (Control.Buttons.Y == ButtonState.Pressed)
                    {
                        player.Stop();
                        FadeTo(state.MIROVIA);
                        MySoundBank.PlayCue("click");
                    }
                    else if (Control.Buttons.B == ButtonState.Pressed)
                    {
                        if (!B_Pressed)
                        {
                            // The marketplace opens only for a profile signed in on the primary
                            // pad that is on LIVE and allowed to buy. Otherwise, still in trial
                            // mode, a message box explains what is needed. Outside trial mode B
                            // does nothing.
                            if (Guide.IsTrialMode && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] != null && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].IsSignedInToLive && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Privileges.AllowPurchaseContent)
                            {
                                MySoundBank.PlayCue("click");
                                Guide.ShowMarketplace((PlayerIndex)Primary_Pad);
                            }
                            else if (Guide.IsTrialMode)
                            {
                                list = new List<string>();
                                list.Add("Ok");

                                Error_Call((PlayerIndex)Primary_Pad, "MESSAGE FOR PLAYER " + (Primary_Pad + 1), "A signed in gamer profile is required to unlock the full game.  A LIVE profile is also required.  There are no profiles currently signed in, or the profile is not signed in to LIVE.", list, MessageBoxIcon.Alert);
                            }

                            B_Pressed = true;
                        }
                    }
                    else if (Control.Buttons.Back == ButtonState.Pressed)
                    {
                        // Returns to the PRESS START phase; Back_Pressed keeps this same press
                        // from reaching the exit check there.
                        Press_Start = true;
                        MySoundBank.PlayCue("click");
                        Back_Pressed = true;
                    }
                }
            }
        }

        private void Title_Draw()
        {
            // GetTexture is called only while the player is not stopped; otherwise videoTexture
            // keeps the last frame, and the title image is drawn over it.
            if (player.State != MediaState.Stopped)
                videoTexture = player.GetTexture();

            if (videoTexture != null)
                spriteBatch.Draw(videoTexture, new Vector2(355, 431), null, Color.White, 0, new Vector2(videoTexture.Width / 2, videoTexture.Height / 2), 1, SpriteEffects.None, 0);

            spriteBatch.Draw(image_title, Vector2.Zero, Color.White);

            // The menu is drawn only when Title_Nav would accept its input, so what is shown
            // matches what responds.
            if (Press_Start)
                spriteBatch.DrawString(Font, "PRESS START", new Vector2(485, 636), Text_Color, 0, new Vector2(Font.MeasureString("PRESS START").X / 2f, Font.MeasureString("0").Y / 2f), 0.75f + ((float)Math.Sin(Pulse) / 20), SpriteEffects.None, 0);
            else if (Signed_In && DataLoaded && SaveGameRequested == 0)
                Draw_Main_Menu();

            spriteBatch.Draw(image_control_back, new Vector2(128, 648 - image_control_back.Height / 2), null, Color.White, 0, new Vector2(0, image_control_back.Height / 2), 1, SpriteEffects.None, 0);
            // Back is labelled EXIT before Start and NEW PROFILE after it, matching what Title_Nav
            // does with it.
            if (Press_Start)
                spriteBatch.DrawString(Font, "EXIT", new Vector2(128 + image_control_back.Width + 5, 648 - image_control_back.Height / 2), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2f), 0.75f, SpriteEffects.None, 0);
            else
                spriteBatch.DrawString(Font, "NEW PROFILE", new Vector2(128 + image_control_back.Width + 5, 648 - image_control_back.Height / 2), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2f), 0.75f, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Centres the carousel on the middle cover, index 12 for 24 covers, and sizes the
        /// thumbnail strip: 1152 px split over 24 covers gives 48 px per slot, spanning x 64 to
        /// 1216.
        /// </summary>
        private void MIROVIA_Init()
        {
            CoverCarousel.Image = image_covers.Length / 2;

            CoverCarousel.Width = 1152 / image_covers.Length;
            CoverCarousel.Scale = CoverCarousel.Width / 1280;
        }

        /// <summary>
        /// Each frame first advances any slide in progress, then starts at most one new action,
        /// then steps the zoom timer toward open or closed.
        /// </summary>
        private void MIROVIA_Nav()
        {
            Control = GamePad.GetState((PlayerIndex)Primary_Pad);

            if (Control.Buttons.Back == ButtonState.Released)
                Back_Pressed = false;
            if (Control.Buttons.A == ButtonState.Released)
                CoverCarousel.A_Pressed = false;
            if (Control.Buttons.B == ButtonState.Released)
                CoverCarousel.B_Pressed = false;

            // A slide counts Move_Duration down by the size of the speed while Move_Amount adds
            // the signed speed, so the covers shift Duration_Max pixels in total. The == 0 test
            // below needs Duration_Max to be a whole multiple of both speeds.
            if (CoverCarousel.Move_Duration > 0)
            {
                CoverCarousel.Move_Duration -= Math.Abs(CoverCarousel.Move_Speed);
                CoverCarousel.Move_Amount += CoverCarousel.Move_Speed;

                if (CoverCarousel.Move_Duration == 0)
                {
                    // A negative speed moves the covers left, so the next cover becomes centred,
                    // wrapping from the last index to 0; a positive speed does the reverse.
                    if (CoverCarousel.Move_Speed < 0)
                    {
                        CoverCarousel.Image++;
                        if (CoverCarousel.Image > image_covers.Length - 1)
                            CoverCarousel.Image = 0;
                    }
                    else
                    {
                        CoverCarousel.Image--;
                        if (CoverCarousel.Image < 0)
                            CoverCarousel.Image = image_covers.Length - 1;
                    }
                    // Image now absorbs the offset. Covers are drawn Duration_Max apart, so
                    // resetting Move_Amount causes no jump on screen.
                    CoverCarousel.Move_Amount = 0;
                }
            }
            else
                CoverCarousel.Move_Amount = 0;


            if (Control.DPad.Left == ButtonState.Pressed)
            {
                // A new slide starts only when none is running and the zoomed cover is fully
                // closed.
                if (CoverCarousel.Zoom_Timer == 0 && CoverCarousel.Move_Duration == 0)
                {
                    CoverCarousel.Move_Duration = CoverCarousel.Duration_Max;
                    // Left uses Speed_Dpad as given and right uses its negation; with a positive
                    // speed, left shifts the covers right and centres the previous one.
                    CoverCarousel.Move_Speed = CoverCarousel.Speed_Dpad;
                    CoverCarousel.Move_Amount = 0;

                    MySoundBank.PlayCue("nav");
                }
            }
            else if (Control.DPad.Right == ButtonState.Pressed)
            {
                if (CoverCarousel.Zoom_Timer == 0 && CoverCarousel.Move_Duration == 0)
                {
                    CoverCarousel.Move_Duration = CoverCarousel.Duration_Max;
                    CoverCarousel.Move_Speed = -CoverCarousel.Speed_Dpad;
                    CoverCarousel.Move_Amount = 0;

                    MySoundBank.PlayCue("nav");
                }
            }
            else if (Control.ThumbSticks.Left.X != 0)
            {
                // The stick uses its own speed; any non-zero X starts a slide, and its sign picks
                // the direction.
                if (CoverCarousel.Zoom_Timer == 0 && CoverCarousel.Move_Duration == 0)
                {
                    if (Control.ThumbSticks.Left.X < 0)
                    {
                        CoverCarousel.Move_Duration = CoverCarousel.Duration_Max;
                        CoverCarousel.Move_Speed = CoverCarousel.Speed_LS;
                        CoverCarousel.Move_Amount = 0;

                        MySoundBank.PlayCue("nav");
                    }
                    if (Control.ThumbSticks.Left.X > 0)
                    {
                        CoverCarousel.Move_Duration = CoverCarousel.Duration_Max;
                        CoverCarousel.Move_Speed = -CoverCarousel.Speed_LS;
                        CoverCarousel.Move_Amount = 0;

                        MySoundBank.PlayCue("nav");
                    }
                }
            }
            else if (Control.Buttons.Back == ButtonState.Pressed)
            {
                if (!Back_Pressed)
                {
                    // Back first closes a zoomed cover. Only once the zoom has fully shrunk does
                    // it leave for the title.
                    if (CoverCarousel.Move_Duration == 0 && CoverCarousel.Is_Zoomed)
                        CoverCarousel.Is_Zoomed = false;
                    else if (CoverCarousel.Zoom_Timer == 0)
                        FadeTo(state.Title);

                    MySoundBank.PlayCue("click");
                    Back_Pressed = true;
                }
            }
            else if (Control.Buttons.A == ButtonState.Pressed)
            {
                if (CoverCarousel.Move_Duration == 0 && !CoverCarousel.A_Pressed)
                {
                    // A toggles the zoom. Opening sets Zoom_Timer to 0, so the zoom always grows
                    // from the carousel size, even if it was still shrinking.
                    if (!CoverCarousel.Is_Zoomed)
                    {
                        CoverCarousel.Is_Zoomed = true;
                        CoverCarousel.Zoom_Timer = 0;
                    }
                    else
                        CoverCarousel.Is_Zoomed = false;

                    MySoundBank.PlayCue("click");
                    CoverCarousel.A_Pressed = true;
                }
            }
            else if (Control.Buttons.B == ButtonState.Pressed)
            {
                if (CoverCarousel.Move_Duration == 0 && !CoverCarousel.B_Pressed && CoverCarousel.Is_Zoomed)
                {
                    CoverCarousel.Is_Zoomed = false;

                    MySoundBank.PlayCue("click");
                    CoverCarousel.B_Pressed = true;
                }
            }

            // Zoom_Timer moves one step per frame toward Zoom_Timer_Max while zoomed and toward 0
            // otherwise, giving a timed grow and shrink.
            if (CoverCarousel.Is_Zoomed)
            {
                if (CoverCarousel.Zoom_Timer < CoverCarousel.Zoom_Timer_Max)
                    CoverCarousel.Zoom_Timer += 1;
            }
            else
            {
                if (CoverCarousel.Zoom_Timer > 0)
                    CoverCarousel.Zoom_Timer -= 1;
            }
        }

        /// <summary>
        /// A cover's x is 640 + (cover - Image) * Duration_Max + Move_Amount, and its scale falls
        /// by 0.0001 per pixel from 0.25 at the centre. For example, a cover 400 px off centre
        /// draws at 0.25 - 0.04 = 0.21.
        /// </summary>
        private void MIROVIA_Draw()
        {
            int cover, y = 300, strip_y = 154;

            spriteBatch.Draw(image_mirovia_back, Vector2.Zero, Color.White);
            spriteBatch.Draw(image_mirovia_coin, new Vector2(640, 360 + 107), null, Color.White, MathHelper.ToRadians(Coin), new Vector2(image_mirovia_coin.Width / 2, image_mirovia_coin.Height / 2), 1f, SpriteEffects.None, 0);
            spriteBatch.Draw(image_mirovia_logo, new Vector2(640, 360 + 107), null, Color.White, 0, new Vector2(image_mirovia_logo.Width / 2, image_mirovia_logo.Height / 2), 1f, SpriteEffects.None, 0);
            spriteBatch.Draw(image_mirovia_bar, new Vector2(640 - (image_mirovia_bar.Width / 2), 72), Color.White);
            // Title of the centred cover, taken from the parallel Titles array.
            spriteBatch.DrawString(Font, Titles[CoverCarousel.Image], new Vector2(640, 72 + image_mirovia_bar.Height / 2), Color.White, 0, new Vector2(Font.MeasureString(Titles[CoverCarousel.Image]).X / 2f, Font.MeasureString("0").Y / 2f), 1f, SpriteEffects.None, 0);

            for (cover = 0; cover < image_covers.Length; cover++)
            {
                // During a slide, the outgoing and incoming covers blend their scale with 0.3
                // using Move_Duration / Duration_Max, which runs from 1 down toward 0.
                if (CoverCarousel.Move_Duration > 0)
                {
                    if (cover == CoverCarousel.Image)
                    {
                        // Outgoing cover: at the start t is 1, giving the 0.3 centred size, and it
                        // shrinks to its distance-based size as t falls.
                        spriteBatch.Draw(image_covers[cover], new Vector2(640 + (cover * CoverCarousel.Duration_Max) - (CoverCarousel.Image * CoverCarousel.Duration_Max) + CoverCarousel.Move_Amount, y), null, Color.White, 0, new Vector2(image_covers[cover].Width / 2, image_covers[cover].Height / 2), MathHelper.Lerp(0.25f - (0.0001f * Math.Abs((640 + (cover * CoverCarousel.Duration_Max) - (CoverCarousel.Image * CoverCarousel.Duration_Max)) + CoverCarousel.Move_Amount - 640)), 0.3f, (float)CoverCarousel.Move_Duration / CoverCarousel.Duration_Max), SpriteEffects.None, 0);
                    }
                    else if (CoverCarousel.Move_Amount < 0 && cover == CoverCarousel.Image + 1)
                    {
                        // Incoming cover on the right during a leftward slide: the reverse blend,
                        // from the distance-based size at t = 1 to 0.3 at t = 0.
                        spriteBatch.Draw(image_covers[cover], new Vector2(640 + (cover * CoverCarousel.Duration_Max) - (CoverCarousel.Image * CoverCarousel.Duration_Max) + CoverCarousel.Move_Amount, y), null, Color.White, 0, new Vector2(image_covers[cover].Width / 2, image_covers[cover].Height / 2), MathHelper.Lerp(0.3f, 0.25f - (0.0001f * Math.Abs((640 + (cover * CoverCarousel.Duration_Max) - (CoverCarousel.Image * CoverCarousel.Duration_Max)) + CoverCarousel.Move_Amount - 640)), (float)CoverCarousel.Move_Duration / CoverCarousel.Duration_Max), SpriteEffects.None, 0);
                    }
                    else if (CoverCarousel.Move_Amount > 0 && cover == CoverCarousel.Image - 1)
                    {
                        spriteBatch.Draw(image_covers[cover], new Vector2(640 + (cover * CoverCarousel.Duration_Max) - (CoverCarousel.Image * CoverCarousel.Duration_Max) + CoverCarousel.Move_Amount, y), null, Color.White, 0, new Vector2(image_covers[cover].Width / 2, image_covers[cover].Height / 2), MathHelper.Lerp(0.3f, 0.25f - (0.0001f * Math.Abs((640 + (cover * CoverCarousel.Duration_Max) - (CoverCarousel.Image * CoverCarousel.Duration_Max)) + CoverCarousel.Move_Amount - 640)), (float)CoverCarousel.Move_Duration / CoverCarousel.Duration_Max), SpriteEffects.None, 0);
                    }
                    else
                    {
                        spriteBatch.Draw(image_covers[cover], new Vector2(640 + (cover * CoverCarousel.Duration_Max) - (CoverCarousel.Image * CoverCarousel.Duration_Max) + CoverCarousel.Move_Amount, y), null, Color.White, 0, new Vector2(image_covers[cover].Width / 2, image_covers[cover].Height / 2), 0.25f - (0.0001f * Math.Abs((640 + (cover * CoverCarousel.Duration_Max) - (CoverCarousel.Image * CoverCarousel.Duration_Max)) + CoverCarousel.Move_Amount - 640)), SpriteEffects.None, 0);
                    }
                }
                else
                {
                    spriteBatch.Draw(image_covers[cover], new Vector2(640 + (cover * CoverCarousel.Duration_Max) - (CoverCarousel.Image * CoverCarousel.Duration_Max) + CoverCarousel.Move_Amount, y), null, Color.White, 0, new Vector2(image_covers[cover].Width / 2, image_covers[cover].Height / 2), 0.25f - (0.0001f * Math.Abs((640 + (cover * CoverCarousel.Duration_Max) - (CoverCarousel.Image * CoverCarousel.Duration_Max)) + CoverCarousel.Move_Amount - 640)), SpriteEffects.None, 0);
                }
            }

            // After the loop, redraws the centred cover, or during a slide the incoming neighbour,
            // so it sits above the smaller covers; the neighbour index wraps at both ends.
            if (CoverCarousel.Move_Duration == 0)
                spriteBatch.Draw(image_covers[CoverCarousel.Image], new Vector2(640, y), null, Color.White, 0, new Vector2(image_covers[CoverCarousel.Image].Width / 2, image_covers[CoverCarousel.Image].Height / 2), 0.3f, SpriteEffects.None, 0);
            else
            {
                if (CoverCarousel.Move_Speed < 0)
                    cover = CoverCarousel.Image + 1;
                else
                    cover = CoverCarousel.Image - 1;

                if (cover < 0)
                    cover = image_covers.Length - 1;
                if (cover > image_covers.Length - 1)
                    cover = 0;

                spriteBatch.Draw(image_covers[cover], new Vector2(640 + (cover * CoverCarousel.Duration_Max) - (CoverCarousel.Image * CoverCarousel.Duration_Max) + CoverCarousel.Move_Amount, y), null, Color.White, 0, new Vector2(image_covers[cover].Width / 2, image_covers[cover].Height / 2), MathHelper.Lerp(0.3f, 0.25f - (0.0001f * Math.Abs((640 + (cover * CoverCarousel.Duration_Max) - (CoverCarousel.Image * CoverCarousel.Duration_Max)) + CoverCarousel.Move_Amount - 640)), (float)CoverCarousel.Move_Duration / CoverCarousel.Duration_Max), SpriteEffects.None, 0);
            }

            // Thumbnail strip: every cover left-anchored in its 48 px slot and scaled by
            // CoverCarousel.Scale.
            for (cover = 0; cover < image_covers.Length; cover++)
                spriteBatch.Draw(image_covers[cover], new Vector2(64 + (cover * CoverCarousel.Width), strip_y), null, Color.White, 0, new Vector2(0, image_covers[cover].Height / 2), CoverCarousel.Scale, SpriteEffects.None, 0);

            // The arrow under the selected slot is placed using the size of the first cover, so
            // all covers are taken to share that size.
            spriteBatch.Draw(image_mirovia_arrow, new Vector2(64 + ((image_covers[0].Width / 2) * CoverCarousel.Scale) + (CoverCarousel.Image * CoverCarousel.Width), strip_y + (image_covers[0].Height / 2) * CoverCarousel.Scale), null, Color.LightGreen, 0, new Vector2(image_mirovia_arrow.Width / 2, 0), 1f, SpriteEffects.None, 0);
            spriteBatch.Draw(image_mirovia_controls, new Vector2(640, 648 - image_mirovia_controls.Height), null, Color.White, 0, new Vector2(image_mirovia_controls.Width / 2, 0), 1f, SpriteEffects.None, 0);
            spriteBatch.Draw(image_control_back, new Vector2(128, 648 - image_control_back.Height / 2), null, Color.White, 0, new Vector2(0, image_control_back.Height / 2), 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(Font, "BACK", new Vector2(128 + image_control_back.Width + 5, 648 - image_control_back.Height / 2 + 2), Color.White, 0, new Vector2(0, Font.MeasureString("0").Y / 2f), 0.75f, SpriteEffects.None, 0);

            // The zoomed cover moves from the carousel row at y 300 to the screen centre and grows
            // from 0.3 to full size as Zoom_Timer goes from 0 to Zoom_Timer_Max.
            if (CoverCarousel.Zoom_Timer > 0f)
                spriteBatch.Draw(image_covers[CoverCarousel.Image], Vector2.Lerp(new Vector2(640, y), new Vector2(640, 360), CoverCarousel.Zoom_Timer / CoverCarousel.Zoom_Timer_Max), null, Color.White, 0, new Vector2(image_covers[CoverCarousel.Image].Width / 2, image_covers[CoverCarousel.Image].Height / 2), MathHelper.Lerp(0.3f, 1f, CoverCarousel.Zoom_Timer / CoverCarousel.Zoom_Timer_Max), SpriteEffects.None, 0);
        }

        /// <summary>
        /// Handles, in order, the first clip, a lost controller and pause, then one of four modes:
        /// minigame, trial stop, accusation, or free play with the pointer. Back opens the quit box
        /// even while the game is paused.
        /// </summary>
        private void Play_Nav()
        {
            List<string> list;

            // Deferred to here so the first clip starts after the fade into Play ends, not while
            // it is still dark.
            if (Show_Intro)
            {
                Play_New_Clip();
                Show_Intro = false;
            }

            Control = GamePad.GetState((PlayerIndex)Primary_Pad);
            // Reports the loss only if a profile is signed in on that pad index. Once the box is
            // dismissed, it is raised again on each later frame while the pad stays disconnected.
            if (!Control.IsConnected && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] != null)
            {
                list = new List<string>();
                list.Add("Ok");

                Error_Call((PlayerIndex)Primary_Pad, "CONTROLLER " + (Primary_Pad + 1) + " DISCONNECTED", "Your Xbox 360 Controller has become disconnected!", list, MessageBoxIcon.Alert);
            }

            if (Control.Buttons.Start == ButtonState.Released)
                Start_Pressed = false;
            // Start toggles pause on each fresh press; Pause_Game and UnPause_Game also pause and
            // resume the clip and the music.
            if (Control.Buttons.Start == ButtonState.Pressed && !Start_Pressed)
            {
                if (!Pause)
                {
                    Pause_Game();
                    MySoundBank.PlayCue("click");
                }
                else
                {
                    UnPause_Game();
                    MySoundBank.PlayCue("click");
                }
                Start_Pressed = true;
            }

            // While paused nothing below runs, so the clue, minigame, pointer and ticker stay
            // frozen.
            if (!Pause)
            {
                if (NewGame_Counter > 0)
                    NewGame_Counter--;

                if (Minigame.Active)
                {
                    // Waits for a fresh A press before the brain plays its sequence.
                    if (Minigame.Begin)
                    {
                        if (Control.Buttons.A == ButtonState.Released)
                            A_Pressed = false;

                        if (Control.Buttons.A == ButtonState.Pressed)
                        {
                            if (!A_Pressed)
                            {
                                Minigame.Begin = false;
                                A_Pressed = true;
                            }
                        }
                    }
                    else
                    {
                        // A Wrong value above zero is a lockout countdown after a mistake.
                        if (Minigame.Wrong == 0)
                        {
                            if (Minigame.Init)
                            {
                                Minigame_Move();

                                // Player's turn. Buttons holds the sequence just shown plus one
                                // value appended at the end of the brain's turn, so the player
                                // repeats only the first Count - 1 entries.
                                if (!Minigame.Brain_Turn)
                                {
                                    if (Control.Buttons.A == ButtonState.Released)
                                        A_Pressed = false;
                                    if (Control.Buttons.B == ButtonState.Released)
                                        B_Pressed = false;
                                    if (Control.Buttons.X == ButtonState.Released)
                                        X_Pressed = false;
                                    if (Control.Buttons.Y == ButtonState.Released)
                                        Y_Pressed = false;

                                    // A correct press sets Good. The step advances only once all
                                    // four face buttons are up, so one press cannot count for two
                                    // steps.
                                    if (Minigame.Good)
                                    {
                                        if (!A_Pressed && !B_Pressed && !X_Pressed && !Y_Pressed)
                                        {
                                            Minigame.Good = false;
                                            Minigame.Button++;
                                            // Example with Number_Rounds 3: Buttons grows to 2, 3,
                                            // then 4 entries. After the player repeats 3 buttons,
                                            // Count 4 exceeds 3, the minigame ends, and play
                                            // returns to the clue saved in Temp_Clue.
                                            if (Minigame.Button == Minigame.Buttons.Count - 1)
                                            {
                                                if (Minigame.Buttons.Count > Minigame.Number_Rounds)
                                                {
                                                    Minigame.Active = false;
                                                    Minigame.Init = false;
                                                    Clue = Minigame.Temp_Clue;
                                                    Play_New_Clip();
                                                }
                                                else
                                                {
                                                    // Not finished yet: the brain replays the now longer
                                                    // sequence from the start, after the start delay.
                                                    Minigame.Start_Delay = 0;
                                                    Minigame.Brain_Turn = true;
                                                    Minigame.Button = 0;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (Control.Buttons.A == ButtonState.Pressed)
                                        {
                                            if (!A_Pressed)
                                            {
                                                // Values 0 to 3 map to A, B, X and Y, matching the
                                                // bell cue numbers and the brain colours in
                                                // Minigame_Draw.
                                                if (Minigame.Buttons[Minigame.Button] == 0)
                                                {
                                                    Minigame.Good = true;
                                                    MySoundBank.PlayCue("bell0");
                                                }
                                                else
                                                    Minigame_Lose();

                                                A_Pressed = true;
                                            }
                                        }
                                        else if (Control.Buttons.B == ButtonState.Pressed)
                                        {
                                            if (!B_Pressed)
                                            {
                                                if (Minigame.Buttons[Minigame.Button] == 1)
                                                {
                                                    Minigame.Good = true;
                                                    MySoundBank.PlayCue("bell1");
                                                }
                                                else
                                                    Minigame_Lose();

                                                B_Pressed = true;
                                            }
                                        }
                                        else if (Control.Buttons.X == ButtonState.Pressed)
                                        {
                                            if (!X_Pressed)
                                            {
                                                if (Minigame.Buttons[Minigame.Button] == 2)
                                                {
                                                    Minigame.Good = true;
                                                    MySoundBank.PlayCue("bell2");
                                                }
                                                else
                                                    Minigame_Lose();

                                                X_Pressed = true;
                                            }
                                        }
                                        else if (Control.Buttons.Y == ButtonState.Pressed)
                                        {
                                            if (!Y_Pressed)
                                            {
                                                if (Minigame.Buttons[Minigame.Button] == 3)
                                                {
                                                    Minigame.Good = true;
                                                    MySoundBank.PlayCue("bell3");
                                                }
                                                else
                                                    Minigame_Lose();

                                                Y_Pressed = true;
                                            }
                                        }
                                    }

                                }
                            }
                        }
                        else
                        {
                            // When the lockout ends, the sequence restarts from one new random
                            // button, with the begin prompt shown again.
                            Minigame.Wrong--;
                            if (Minigame.Wrong == 0)
                                Minigame_Init();
                        }
                    }
                }
                else if (Guide.IsTrialMode && Clue == Trail_Clue)
                {
                    // Trial stop: nothing advances. A opens the marketplace under the same profile
                    // checks as the B option on the title screen.
                    if (Control.Buttons.A == ButtonState.Released)
                        A_Pressed = false;

                    if (Control.Buttons.A == ButtonState.Pressed)
                    {
                        if (!A_Pressed)
                        {
                            if (Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] != null && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].IsSignedInToLive && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Privileges.AllowPurchaseContent)
                            {
                                MySoundBank.PlayCue("click");
                                Guide.ShowMarketplace((PlayerIndex)Primary_Pad);
                            }
                            else
                            {
                                list = new List<string>();
                                list.Add("Ok");

                                Error_Call((PlayerIndex)Primary_Pad, "MESSAGE FOR PLAYER " + (Primary_Pad + 1), "A signed in gamer profile is required to unlock the full game.  A LIVE profile is also required.  There are no profiles currently signed in, or the profile is not signed in to LIVE.", list, MessageBoxIcon.Alert);
                            }

                            A_Pressed = true;
                        }
                    }
                }
                else
                {
                    // Clue 33 is the final question; once its clip has ended, accusation mode
                    // starts and any held token is dropped.
                    if (Clue == 33 && player.State == MediaState.Stopped && !Choose_Killer)
                    {
                        Choose_Killer = true;
                        Pointer.Is_Holding_Man = false;
                    }

                    // The stick moves the pointer up to 5 px per frame, with Y inverted because
                    // screen y grows downward, then clamps it to the board area.
                    Pointer.Position += new Vector2(Control.ThumbSticks.Left.X, -Control.ThumbSticks.Left.Y) * 5f;
                    Pointer.Position = new Vector2(MathHelper.Clamp(Pointer.Position.X, 533, 1170), MathHelper.Clamp(Pointer.Position.Y, 183, 670));

                    if (Choose_Killer)
                    {
                        if (player.State == MediaState.Stopped)
                        {
                            if (Control.Buttons.A == ButtonState.Released)
                                A_Pressed = false;

                            if (Control.Buttons.A == ButtonState.Pressed)
                            {
                                // After the right-answer clip, A returns to the title.
                                if (Clue == 35)
                                    FadeTo(state.Title);
                                else
                                {
                                    if (!A_Pressed && Pointer.Man != -1)
                                    {
                                        // Index 4 is the only suspect treated as the killer. Any
                                        // other choice plays the wrong-answer clip, after which
                                        // the player can accuse again.
                                        if (Pointer.Man == 4)
                                            Clue = 35;
                                        else
                                            Clue = 34;

                                        Play_New_Clip();
                                        A_Pressed = true;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (Pointer.Is_Holding_Man)
                        {
                            // A held token moves with the same delta and clamp as the pointer.
                            Suspect[Pointer.Man].Position += new Vector2(Control.ThumbSticks.Left.X, -Control.ThumbSticks.Left.Y) * 5f;
                            Suspect[Pointer.Man].Position = new Vector2(MathHelper.Clamp(Suspect[Pointer.Man].Position.X, 533, 1170), MathHelper.Clamp(Suspect[Pointer.Man].Position.Y, 183, 670));
                        }

                        if (Control.Buttons.A == ButtonState.Released)
                            A_Pressed = false;
                        if (Control.Buttons.Y == ButtonState.Released)
                            Y_Pressed = false;
                        if (Control.Buttons.X == ButtonState.Released)
                            X_Pressed = false;

                        if (Control.Buttons.A == ButtonState.Pressed)
                        {
                            if (!A_Pressed)
                            {
                                // A picks up the hovered token or drops the held one; Map_Move
                                // stops changing Pointer.Man while a token is held.
                                if (!Pointer.Is_Holding_Man)
                                {
                                    if (Pointer.Man != -1)
                                    {
                                        Pointer.Is_Holding_Man = true;
                                        MySoundBank.PlayCue("pickup");
                                    }
                                }
                                else
                                {
                                    Pointer.Is_Holding_Man = false;
                                    MySoundBank.PlayCue("placedown");
                                }
                                A_Pressed = true;
                            }
                        }
                        else if (Control.Buttons.Y == ButtonState.Pressed && NewGame_Counter == 0)
                        {
                            // Y advances only after the current clip has ended and the 120-frame
                            // start delay has run out.
                            if (player.State == MediaState.Stopped && !Y_Pressed)
                            {
                                Clue += 1;
                                // only for minigame
                                Minigame.Clue += 1;
                                // Every Clue_Max advances, the next clue is stored and a help
                                // prompt clip plays instead; the minigame itself is set up once
                                // that clip ends.
                                if (Minigame.Clue == Minigame.Clue_Max)
                                {
                                    Minigame.Clue = 0;
                                    Minigame.Temp_Clue = Clue;
                                    Clue = MyMath.GetRandomInteger(36, 37);
                                    Minigame.Active = true;
                                }

                                Play_New_Clip();
                                Y_Pressed = true;
                            }
                        }
                        else if (Control.Buttons.X == ButtonState.Pressed && NewGame_Counter == 0)
                        {
                            // X replays the current clip.
                            if (player.State == MediaState.Stopped && !X_Pressed)
                            {
                                Play_New_Clip();
                                X_Pressed = true;
                            }
                        }
                    }
                }

                // Runs in every mode except pause, so the hovered room and suspect stay current.
                Map_Move();

                // Scrolls until the right end of the text reaches x 640.
                if (Ticker_X > 640 - Font.MeasureString(Clue_Text[Clue]).X)
                    Ticker_X -= Ticker_Speed;

                // Once a help prompt clip has finished and the minigame is not yet set up, this
                // sets it up and adds a round, so each minigame in a game is one round longer than
                // the last.
                if (player.State == MediaState.Stopped && Minigame.Active && !Minigame.Init)
                {
                    Minigame_Init();
                    Minigame.Number_Rounds += 1;
                }
            }

            if (Control.Buttons.Back == ButtonState.Released)
                Back_Pressed = false;
            // Back opens a two-button quit box; Error_Show fades to the title if the second button
            // is chosen.
            if (Control.Buttons.Back == ButtonState.Pressed && !Back_Pressed)
            {
                list = new List<string>();
                list.Add("Keep Playing");
                list.Add("Return To Title Screen");
                Error_Call((PlayerIndex)Primary_Pad, "WARNING", "QUIT GAME?", list, MessageBoxIcon.Warning);

                MySoundBank.PlayCue("click");
                Back_Pressed = true;
            }
        }

        private void Play_Draw()
        {
            // The video frame is drawn first, then the cover image, the map and the texts on top.
            if (player.State != MediaState.Stopped)
                videoTexture = player.GetTexture();

            if (videoTexture != null)
                spriteBatch.Draw(videoTexture, new Vector2(270, 378), null, Color.White, 0, new Vector2(videoTexture.Width / 2, videoTexture.Height / 2), 1, SpriteEffects.None, 0);

            // While playing, image_cover fades out over the first second and back in over the
            // last. For example, at 250 ms its alpha is 255 - 0.25 * 255, about 191. When paused
            // or stopped, the cover hides the video area completely.
            if (player.State == MediaState.Playing)
            {
                if (player.PlayPosition.TotalMilliseconds <= 1000)
                    spriteBatch.Draw(image_cover, new Vector2(270, 378), null, new Color(255, 255, 255, (int)MathHelper.Lerp(255, 0, (float)player.PlayPosition.TotalMilliseconds / 1000f)), 0, new Vector2(image_cover.Width / 2, image_cover.Height / 2), 1, SpriteEffects.None, 0);
                if (player.PlayPosition.TotalMilliseconds >= (clues[Clue].Duration.TotalMilliseconds - 1000))
                    spriteBatch.Draw(image_cover, new Vector2(270, 378), null, new Color(255, 255, 255, (int)MathHelper.Lerp(255, 0, (float)(clues[Clue].Duration.TotalMilliseconds - player.PlayPosition.TotalMilliseconds) / 1000f)), 0, new Vector2(image_cover.Width / 2, image_cover.Height / 2), 1, SpriteEffects.None, 0);
            }
            else
                spriteBatch.Draw(image_cover, new Vector2(270, 378), null, Color.White, 0, new Vector2(image_cover.Width / 2, image_cover.Height / 2), 1, SpriteEffects.None, 0);

            Map_Draw();

            // In trial mode at the stop clue, the unlock prompt replaces the ticker and every
            // other hint.
            if (Guide.IsTrialMode && Clue == Trail_Clue)
                spriteBatch.DrawString(Font, "TO CONTINUE PRESS [A] TO UNLOCK THE FULL GAME", new Vector2(640, 111), Color.White, 0, new Vector2(Font.MeasureString("TO CONTINUE PRESS [A] TO UNLOCK THE FULL GAME").X / 2f, Font.MeasureString("0").Y / 2f), 1, SpriteEffects.None, 0);
            else
            {
                // The ticker shows during any clip, help prompts included; the minigame texts take
                // over once the prompt clip ends.
                if (!Minigame.Active || player.State == MediaState.Playing)
                {
                    if (player.State == MediaState.Playing || player.State == MediaState.Paused)
                        spriteBatch.DrawString(Font, Clue_Text[Clue], new Vector2(Ticker_X, 111), Color.White, 0, new Vector2(0, Font.MeasureString("0").Y / 2f), 1f, SpriteEffects.None, 0);
                    else
                    {
                        if (Choose_Killer)
                        {
                            if (Clue == 35)
                                spriteBatch.DrawString(Font, "Press [A] to Continue", new Vector2(640, 111), Color.White, 0, new Vector2(Font.MeasureString("Press [A] to Continue").X / 2f, Font.MeasureString("0").Y / 2f), 1, SpriteEffects.None, 0);
                            else
                                spriteBatch.DrawString(Font, "Use your pointer and Press [A] on the KILLER", new Vector2(640, 111), Color.White, 0, new Vector2(Font.MeasureString("Use your pointer and Press [A] on the KILLER").X / 2f, Font.MeasureString("0").Y / 2f), 1, SpriteEffects.None, 0);
                        }
                    }
                }
                else
                {
                    if (Minigame.Begin)
                        spriteBatch.DrawString(Font, "REPEAT AFTER ME Press [A] to begin", new Vector2(640, 111), Color.White, 0, new Vector2(Font.MeasureString("REPEAT AFTER ME Press [A] to begin").X / 2f, Font.MeasureString("0").Y / 2f), 1, SpriteEffects.None, 0);
                    else if (Minigame.Init)
                    {
                        if (Minigame.Wrong > 0)
                            spriteBatch.DrawString(Font, "WRONG Try Again", new Vector2(640, 111), Color.White, 0, new Vector2(Font.MeasureString("WRONG Try Again").X / 2f, Font.MeasureString("0").Y / 2f), 1, SpriteEffects.None, 0);
                        else
                        {
                            // Count - 1 is the length the player must repeat, shown as the round
                            // number only on the player's turn.
                            if (Minigame.Buttons.Count - 1 > 0)
                            {
                                if (Minigame.Brain_Turn)
                                    spriteBatch.DrawString(Font, "REPEAT AFTER ME", new Vector2(640, 111), Color.White, 0, new Vector2(Font.MeasureString("REPEAT AFTER ME").X / 2f, Font.MeasureString("0").Y / 2f), 1, SpriteEffects.None, 0);
                                else
                                    spriteBatch.DrawString(Font, "PLAYBACK Round " + (Minigame.Buttons.Count - 1) + "/" + Minigame.Number_Rounds, new Vector2(640, 111), Color.White, 0, new Vector2(Font.MeasureString("PLAYBACK Round " + (Minigame.Buttons.Count - 1) + "/" + Minigame.Number_Rounds).X / 2f, Font.MeasureString("0").Y / 2f), 1, SpriteEffects.None, 0);
                            }
                            else
                                spriteBatch.DrawString(Font, "REPEAT AFTER ME", new Vector2(640, 111), Color.White, 0, new Vector2(Font.MeasureString("REPEAT AFTER ME").X / 2f, Font.MeasureString("0").Y / 2f), 1, SpriteEffects.None, 0);
                        }
                    }
                }
            }

            // The video controls appear only when X and Y would be accepted.
            if (player.State == MediaState.Stopped && !Minigame.Active && !Choose_Killer && NewGame_Counter == 0)
            {
                if (!Guide.IsTrialMode || Clue != Trail_Clue)
                    spriteBatch.Draw(image_video_ui, new Vector2(350, 378), null, Color.White, 0, new Vector2(image_video_ui.Width / 2, image_video_ui.Height / 2), 1, SpriteEffects.None, 0);
            }

            if (Minigame.Active)
            {
                // Minigame_Draw runs only after Minigame_Init, since before that Buttons is not
                // yet set up for this minigame.
                if (Minigame.Init)
                    Minigame_Draw();
            }

            // The pause banner is drawn last so it covers everything else.
            if (Pause)
            {
                spriteBatch.Draw(image_mirovia_bar, new Vector2(640 - (image_mirovia_bar.Width / 2), 360 - (image_mirovia_bar.Height / 2)), Color.White);
                spriteBatch.DrawString(Font, "PAUSE", new Vector2(640 - Font.MeasureString("PAUSE").X / 2f, 360 - Font.MeasureString("0").Y / 2f), Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// Finds the hovered room as the first hit box containing the pointer, then, unless a token
        /// is held, the token nearest the pointer among those whose box contains it.
        /// </summary>
        private void Map_Move()
        {
            Pointer.Room = -1;
            for (int i = 0; i < image_rooms.Length; i++)
            {
                // The dining room is tested against two rectangles, and a hit in either one
                // counts.
                if (i == 10)
                {
                    if ((Pointer.Position.X > Dining_Position1.X - image_dining1.Width / 2 &&
                        Pointer.Position.X < Dining_Position1.X + image_dining1.Width / 2 &&
                        Pointer.Position.Y > Dining_Position1.Y - image_dining1.Height / 2 &&
                        Pointer.Position.Y < Dining_Position1.Y + image_dining1.Height / 2) ||
                        (Pointer.Position.X > Dining_Position2.X - image_dining2.Width / 2 &&
                        Pointer.Position.X < Dining_Position2.X + image_dining2.Width / 2 &&
                        Pointer.Position.Y > Dining_Position2.Y - image_dining2.Height / 2 &&
                        Pointer.Position.Y < Dining_Position2.Y + image_dining2.Height / 2))
                    {
                        Pointer.Room = i;
                        break;
                    }
                }
                else
                {
                    // The tests are strict, so a pointer exactly on an edge counts for neither
                    // room; where boxes overlap, the lower index wins.
                    if (Pointer.Position.X > Room_Position[i].X - image_rooms[i].Width / 2 &&
                        Pointer.Position.X < Room_Position[i].X + image_rooms[i].Width / 2 &&
                        Pointer.Position.Y > Room_Position[i].Y - image_rooms[i].Height / 2 &&
                        Pointer.Position.Y < Room_Position[i].Y + image_rooms[i].Height / 2)
                    {
                        Pointer.Room = i;
                        break;
                    }
                }
            }

            if (!Pointer.Is_Holding_Man)
            {
                Pointer.Man = -1;
                // Starting bound for the distance; each token whose box holds the pointer and is
                // closer replaces the current pick, so overlapping tokens resolve to the nearest
                // centre.
                float nearest = 1280;
                for (int i = 0; i < Suspect.Length; i++)
                {
                    if (Pointer.Position.X > Suspect[i].Position.X - image_man[i].Width / 2 &&
                        Pointer.Position.X < Suspect[i].Position.X + image_man[i].Width / 2 &&
                        Pointer.Position.Y > Suspect[i].Position.Y - image_man[i].Height / 2 &&
                        Pointer.Position.Y < Suspect[i].Position.Y + image_man[i].Height / 2
                        && Vector2.Distance(Pointer.Position, Suspect[i].Position) < nearest)
                    {
                        nearest = Vector2.Distance(Pointer.Position, Suspect[i].Position);
                        Pointer.Man = i;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the board, the hovered room's highlight and name, the tokens with the hovered one
        /// last so it sits on top, the pick-up hint and then the pointer.
        /// </summary>
        private void Map_Draw()
        {
            spriteBatch.Draw(image_gameboard, Vector2.Zero, Color.White);

            if (Pointer.Room != -1)
            {
                // The room shape is tinted translucent blue as a highlight, and its name is
                // right-aligned at x 1162.
                spriteBatch.Draw(image_rooms[Pointer.Room], Room_Position[Pointer.Room], null, new Color(0, 0, 255, 64), 0, new Vector2(image_rooms[Pointer.Room].Width / 2, image_rooms[Pointer.Room].Height / 2), 1, SpriteEffects.None, 0);
                spriteBatch.DrawString(Font, Room_Name[Pointer.Room], new Vector2(1162, 211), Color.SkyBlue, 0, new Vector2(Font.MeasureString(Room_Name[Pointer.Room]).X, Font.MeasureString("0").Y / 2f), 1, SpriteEffects.None, 0);
            }

            for (int i = 0; i < Suspect.Length; i++)
            {
                if (Pointer.Man != i)
                    spriteBatch.Draw(image_man[i], Suspect[i].Position, null, Color.White, 0, new Vector2(image_man[i].Width / 2, image_man[i].Height / 2), .8f, SpriteEffects.None, 0);
            }

            for (int i = 0; i < Suspect.Length; i++)
            {
                if (Pointer.Man == i)
                {
                    if (Pointer.Is_Holding_Man)
                        spriteBatch.Draw(image_man[i], Suspect[i].Position, null, Color.LightGreen, 0, new Vector2(image_man[i].Width / 2, image_man[i].Height / 2), 1, SpriteEffects.None, 0);
                    else
                        spriteBatch.Draw(image_man[i], Suspect[i].Position, null, Color.LightGreen, 0, new Vector2(image_man[i].Width / 2, image_man[i].Height / 2), .8f, SpriteEffects.None, 0);
                    // Name tag: a cyan box with a dark box 1 px inside it forms a border, and the
                    // name is drawn over it at 0.8 scale above the token.
                    spriteBatch.Draw(image_box, new Rectangle((int)(Suspect[i].Position.X - Font.MeasureString(Names[i]).X / 2f), (int)(Suspect[i].Position.Y - image_man[i].Height / 2 - Font.MeasureString("0").Y / 2f), (int)Font.MeasureString(Names[i]).X, (int)Font.MeasureString("0").Y), new Color(0, 214, 255));
                    spriteBatch.Draw(image_box, new Rectangle((int)(Suspect[i].Position.X - Font.MeasureString(Names[i]).X / 2f) + 1, (int)(Suspect[i].Position.Y - image_man[i].Height / 2 - Font.MeasureString("0").Y / 2f) + 1, (int)Font.MeasureString(Names[i]).X - 2, (int)Font.MeasureString("0").Y - 2), new Color(29, 33, 95));
                    spriteBatch.DrawString(Font, Names[i], new Vector2(Suspect[i].Position.X, Suspect[i].Position.Y - image_man[i].Height / 2), Color.White, 0, new Vector2(Font.MeasureString(Names[i]).X / 2f, Font.MeasureString("0").Y / 2f), 0.8f, SpriteEffects.None, 0);
                }
            }

            spriteBatch.Draw(image_control_a, new Vector2(540, 211), null, Color.White, 0, new Vector2(0, image_control_a.Height / 2), 1, SpriteEffects.None, 0);
            if (Pointer.Is_Holding_Man)
                spriteBatch.DrawString(Font, "PUT DOWN", new Vector2(540 + image_control_a.Width + 5, 211), Color.LightGreen, 0, new Vector2(0, Font.MeasureString("0").Y / 2f), .8f, SpriteEffects.None, 0);
            else
                spriteBatch.DrawString(Font, "PICK UP", new Vector2(540 + image_control_a.Width + 5, 211), Color.LightGreen, 0, new Vector2(0, Font.MeasureString("0").Y / 2f), .8f, SpriteEffects.None, 0);

            spriteBatch.Draw(image_pointer, Pointer.Position, null, Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, 0);

            // Once the prompt clip has ended, the board, tokens and pointer are dimmed behind the
            // minigame brain.
            if (Minigame.Active && player.State == MediaState.Stopped)
                spriteBatch.Draw(image_gameboard, Vector2.Zero, new Color(0, 0, 0, 128));
        }

        /// <summary>
        /// Every clip change goes through here, so the ticker restarts at x 640 with a speed fitted
        /// to the new clip; Clue must be set before the call.
        /// </summary>
        private void Play_New_Clip()
        {
            Ticker_X = 640;
            Ticker_Speed = Font.MeasureString(Clue_Text[Clue]).X / (float)(clues[Clue].Duration.TotalMilliseconds * 0.06);

            player.Play(clues[Clue]);
        }

        /// <summary>
        /// Starts a sequence of one random button and waits for A. It is used for the first attempt
        /// and again after each mistake.
        /// </summary>
        private void Minigame_Init()
        {
            Minigame.Init = true;
            Minigame.Buttons = new List<int>();
            Minigame.Buttons.Add(MyMath.GetRandomInteger(0, 3));
            Minigame.Brain_Turn = true;
            Minigame.Button = 0;
            Minigame.Show_Delay = 0;
            Minigame.Good = false;
            Minigame.Start_Delay = 0;
            Minigame.Begin = true;
            Minigame.Wrong = 0;
        }

        /// <summary>
        /// Brain's turn: waits Start_Delay_Max frames, then shows each button for Show_Delay_Max
        /// frames with its bell on the first frame. After the last button it appends a new random
        /// one and hands the turn to the player.
        /// </summary>
        private void Minigame_Move()
        {
            if (Minigame.Brain_Turn)
            {
                if (Minigame.Start_Delay < Minigame.Start_Delay_Max)
                    Minigame.Start_Delay += 1;
                else
                {
                    Minigame.Show_Delay += 1;
                    if (Minigame.Show_Delay == 1)
                        MySoundBank.PlayCue("bell" + Minigame.Buttons[Minigame.Button]);

                    if (Minigame.Show_Delay == Minigame.Show_Delay_Max)
                    {
                        Minigame.Show_Delay = 0;
                        Minigame.Button += 1;

                        if (Minigame.Button == Minigame.Buttons.Count)
                        {
                            Minigame.Button = 0;
                            Minigame.Brain_Turn = false;

                            // The appended value stays hidden from the player until the next brain
                            // turn shows it.
                            Minigame.Buttons.Add(MyMath.GetRandomInteger(0, 3));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lights the brain in the colour of each shown button for the first half of its show
        /// period; on the player's turn it uses the colour of whichever face button is held.
        /// </summary>
        private void Minigame_Draw()
        {
            if (Minigame.Brain_Turn)
            {
                if (Minigame.Show_Delay < Minigame.Show_Delay_Max / 2 && Minigame.Start_Delay == Minigame.Start_Delay_Max)
                {
                    if (Minigame.Buttons[Minigame.Button] == 0)
                    {
                        spriteBatch.Draw(image_brain, new Vector2(640, 360), null, Color.LightGreen, 0, new Vector2(image_brain.Width / 2, image_brain.Height / 2), 1f, SpriteEffects.None, 0);
                        spriteBatch.Draw(image_big_a, new Vector2(640, 360), null, Color.White, 0, new Vector2(image_big_a.Width / 2, image_big_a.Height / 2), 1f, SpriteEffects.None, 0);
                    }
                    else if (Minigame.Buttons[Minigame.Button] == 1)
                    {
                        spriteBatch.Draw(image_brain, new Vector2(640, 360), null, Color.LightCoral, 0, new Vector2(image_brain.Width / 2, image_brain.Height / 2), 1f, SpriteEffects.None, 0);
                        spriteBatch.Draw(image_big_b, new Vector2(640, 360), null, Color.White, 0, new Vector2(image_big_b.Width / 2, image_big_b.Height / 2), 1f, SpriteEffects.None, 0);
                    }
                    else if (Minigame.Buttons[Minigame.Button] == 2)
                    {
                        spriteBatch.Draw(image_brain, new Vector2(640, 360), null, Color.LightBlue, 0, new Vector2(image_brain.Width / 2, image_brain.Height / 2), 1f, SpriteEffects.None, 0);
                        spriteBatch.Draw(image_big_x, new Vector2(640, 360), null, Color.White, 0, new Vector2(image_big_x.Width / 2, image_big_x.Height / 2), 1f, SpriteEffects.None, 0);
                    }
                    else
                    {
                        spriteBatch.Draw(image_brain, new Vector2(640, 360), null, Color.Yellow, 0, new Vector2(image_brain.Width / 2, image_brain.Height / 2), 1f, SpriteEffects.None, 0);
                        spriteBatch.Draw(image_big_y, new Vector2(640, 360), null, Color.White, 0, new Vector2(image_big_y.Width / 2, image_big_y.Height / 2), 1f, SpriteEffects.None, 0);
                    }
                }
                else
                    spriteBatch.Draw(image_brain, new Vector2(640, 360), null, Color.White, 0, new Vector2(image_brain.Width / 2, image_brain.Height / 2), 1f, SpriteEffects.None, 0);
            }
            else
            {
                if (Minigame.Wrong == 0)
                {
                    if (Control.Buttons.A == ButtonState.Pressed)
                        spriteBatch.Draw(image_brain, new Vector2(640, 360), null, Color.LightGreen, 0, new Vector2(image_brain.Width / 2, image_brain.Height / 2), 1f, SpriteEffects.None, 0);
                    else if (Control.Buttons.B == ButtonState.Pressed)
                        spriteBatch.Draw(image_brain, new Vector2(640, 360), null, Color.LightCoral, 0, new Vector2(image_brain.Width / 2, image_brain.Height / 2), 1f, SpriteEffects.None, 0);
                    else if (Control.Buttons.X == ButtonState.Pressed)
                        spriteBatch.Draw(image_brain, new Vector2(640, 360), null, Color.LightBlue, 0, new Vector2(image_brain.Width / 2, image_brain.Height / 2), 1f, SpriteEffects.None, 0);
                    else if (Control.Buttons.Y == ButtonState.Pressed)
                        spriteBatch.Draw(image_brain, new Vector2(640, 360), null, Color.Yellow, 0, new Vector2(image_brain.Width / 2, image_brain.Height / 2), 1f, SpriteEffects.None, 0);
                    else
                        spriteBatch.Draw(image_brain, new Vector2(640, 360), null, Color.White, 0, new Vector2(image_brain.Width / 2, image_brain.Height / 2), 1f, SpriteEffects.None, 0);
                }
                else
                    spriteBatch.Draw(image_brain, new Vector2(640, 360), null, Color.White, 0, new Vector2(image_brain.Width / 2, image_brain.Height / 2), 1f, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// Starts the WRONG lockout, which Play_Nav counts down before restarting the sequence.
        /// </summary>
        private void Minigame_Lose()
        {
            Minigame.Wrong = Minigame.Wrong_Max;
            MySoundBank.PlayCue("error");
        }

        /// <summary>
        /// Any Back press returns to the title. No held-button check is needed because the fade
        /// gates the following frames.
        /// </summary>
        private void Help_Nav()
        {
            Control = GamePad.GetState((PlayerIndex)Primary_Pad);

            if (Control.Buttons.Back == ButtonState.Pressed)
            {
                FadeTo(state.Title);
                MySoundBank.PlayCue("click");
                Back_Pressed = true;
            }
        }

        private void Help_Draw()
        {
            spriteBatch.Draw(image_help, Vector2.Zero, Color.White);

            spriteBatch.Draw(image_control_back, new Vector2(1152 - image_control_back.Width, 648 - image_control_back.Height / 2), null, Color.White, 0, new Vector2(0, image_control_back.Height / 2), 1, SpriteEffects.None, 0);
            // The text is right-aligned against the icon by subtracting its width at 0.75 scale.
            spriteBatch.DrawString(Font, "BACK", new Vector2(1152 - image_control_back.Width - 5 - Font.MeasureString("BACK").X * 0.75f, 648 - image_control_back.Height / 2 + 2), Color.Black, 0, new Vector2(0, Font.MeasureString("0").Y / 2f), 0.75f, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Rows are 40 px apart starting at y 235. In trial mode an unlock row is inserted in
        /// fourth place and the music row moves down one.
        /// </summary>
        private void Draw_Main_Menu()
        {
            int icon_x = 610, text_x = icon_x + 30;
            int row_gap = 40, top_y = 235;

            spriteBatch.Draw(image_control_a, new Vector2(icon_x, top_y), null, Color.White, 0, new Vector2(image_control_a.Width / 2, image_control_a.Height / 2), 1f, SpriteEffects.None, 0);
            spriteBatch.DrawString(Font, "Play", new Vector2(text_x, top_y), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2f), 1f, SpriteEffects.None, 0);

            spriteBatch.Draw(image_control_x, new Vector2(icon_x, top_y + row_gap), null, Color.White, 0, new Vector2(image_control_x.Width / 2, image_control_x.Height / 2), 1f, SpriteEffects.None, 0);
            spriteBatch.DrawString(Font, "How To Play", new Vector2(text_x, top_y + row_gap), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2f), 1f, SpriteEffects.None, 0);

            spriteBatch.Draw(image_control_y, new Vector2(icon_x, top_y + (row_gap * 2)), null, Color.White, 0, new Vector2(image_control_x.Width / 2, image_control_x.Height / 2), 1f, SpriteEffects.None, 0);
            spriteBatch.DrawString(Font, "DalsaZa Games", new Vector2(text_x, top_y + (row_gap * 2)), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2f), 1f, SpriteEffects.None, 0);

            if (Guide.IsTrialMode)
            {
                spriteBatch.Draw(image_control_b, new Vector2(icon_x, top_y + (row_gap * 3)), null, Color.White, 0, new Vector2(image_control_x.Width / 2, image_control_x.Height / 2), 1f, SpriteEffects.None, 0);
                spriteBatch.DrawString(Font, "Unlock Full Game", new Vector2(text_x, top_y + (row_gap * 3)), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2f), 1f, SpriteEffects.None, 0);

                spriteBatch.Draw(image_control_lb, new Vector2(icon_x, top_y + (row_gap * 4)), null, Color.White, 0, new Vector2(image_control_lb.Width / 2, image_control_lb.Height / 2), 1f, SpriteEffects.None, 0);
                if (Music_Is_On)
                    spriteBatch.DrawString(Font, "Music (on)", new Vector2(text_x, top_y + (row_gap * 4)), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2f), 1f, SpriteEffects.None, 0);
                else
                    spriteBatch.DrawString(Font, "Music (off)", new Vector2(text_x, top_y + (row_gap * 4)), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2f), 1f, SpriteEffects.None, 0);
            }
            else
            {
                spriteBatch.Draw(image_control_lb, new Vector2(icon_x, top_y + (row_gap * 3)), null, Color.White, 0, new Vector2(image_control_lb.Width / 2, image_control_lb.Height / 2), 1f, SpriteEffects.None, 0);
                if (Music_Is_On)
                    spriteBatch.DrawString(Font, "Music (on)", new Vector2(text_x, top_y + (row_gap * 3)), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2f), 1f, SpriteEffects.None, 0);
                else
                    spriteBatch.DrawString(Font, "Music (off)", new Vector2(text_x, top_y + (row_gap * 3)), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2f), 1f, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// Only records the target; FadeScreen performs the switch at full black. Calling it again
        /// mid-fade just changes the target screen.
        /// </summary>
        private void FadeTo(state next_state)
        {
            TargetState = next_state;
            FadeTarget = 255;
        }

        /// <summary>
        /// Example: from 0 the overlay reaches 255 after 17 steps of 15. That step switches State,
        /// runs the new screen's init and drops FadeTarget to 0, and the block below starts fading
        /// back at once, so the same call ends with Fade at 240.
        /// </summary>
        private void FadeScreen()
        {
            if (Fade < FadeTarget)
            {
                Fade += 15;
                if (Fade >= FadeTarget)
                {
                    Fade = FadeTarget;
                    State = TargetState;

                    // The init runs while the screen is fully black, before the new screen is
                    // first drawn.
                    if (State == state.Title)
                        Init_Title();
                    if (State == state.MIROVIA)
                        MIROVIA_Init();
                    if (State == state.Play)
                        Init_Level();

                    FadeTarget = 0;
                }
            }

            // Also runs at Fade 0 with a target of 0, where the clamp below keeps Fade at 0.
            if (Fade >= FadeTarget)
            {
                Fade -= 15;
                if (Fade <= FadeTarget)
                    Fade = FadeTarget;
            }
        }

        /// <summary>
        /// Pauses the music cue and the clip if they are running, then freezes play through the
        /// Pause flag.
        /// </summary>
        private void Pause_Game()
        {
            if (Music.IsPlaying)
                Music.Pause();
            if (player.State == MediaState.Playing)
                player.Pause();

            Pause = true;
        }

        private void UnPause_Game()
        {
            if (Music.IsPaused)
                Music.Resume();
            if (player.State == MediaState.Paused)
                player.Resume();

            Pause = false;
        }

        /// <summary>
        /// Queues a message box; Error_Show opens it once the guide is free. The parameter named
        /// player hides the video player field inside this method.
        /// </summary>
        private void Error_Call(PlayerIndex player, string title, string text, List<string> buttons, MessageBoxIcon alert)
        {
            Error.Player = player;

            Error.Show = true;
            Error.Requested = true;
            Error.Title = title;
            Error.Text = text;
            Error.Buttons = buttons;
            Error.Alert = alert;
        }

        /// <summary>
        /// Works in two steps: begin the asynchronous box once, then on later frames wait for
        /// IsCompleted and end it. If beginning throws, the request is dropped.
        /// </summary>
        private void Error_Show()
        {
            if (Error.Show)
            {
                if (!Guide.IsVisible && Error.Requested)
                {
                    try
                    {
                        Error.Result = Guide.BeginShowMessageBox(Error.Player, Error.Title, Error.Text, Error.Buttons, 0, Error.Alert, null, null);
                        Error.Requested = false;
                    }
                    catch
                    {
                        Error.Show = false;
                    }
                }
                if (!Error.Requested && Error.Result.IsCompleted)
                {
                    // The quit box is recognised by its text; its second button, index 1, returns
                    // to the title.
                    if (Error.Text == "QUIT GAME?")
                    {
                        if (Guide.EndShowMessageBox(Error.Result) == 1)
                            FadeTo(state.Title);
                    }
                    else
                    {
                        Guide.EndShowMessageBox(Error.Result);
                    }
                    Error.Show = false;
                }
            }
        }

        /// <summary>
        /// Check_Profile calls this every frame until DataLoaded is set. The first call opens the
        /// storage selector and later calls poll it, then open the existing save or create a new
        /// one.
        /// </summary>
        private void LoadData(SaveGameData data)
        {
            string path;
            XmlSerializer serializer;
            List<string> list;

            if (!Guide.IsVisible)
            {
                if (!StorageDeviceSelected)
                {
                    try
                    {
                        // If the selector cannot be opened, the flags are reset and the title goes
                        // back to PRESS START.
                        iasyncresult = Guide.BeginShowStorageDeviceSelector((PlayerIndex)Primary_Pad, null, null);
                        StorageDeviceSelected = true;
                    }

                    catch
                    {
                        Signed_In = false;
                        DataLoaded = false;
                        StorageDeviceSelected = false;

                        Press_Start = true;
                    }
                }

                // A cancelled selection returns null. DataLoaded still becomes true below, and
                // Check_Profile then sees the null device and clears the flags, so the selector
                // opens again.
                if (StorageDeviceSelected && iasyncresult.IsCompleted)
                {
                    storagedevice = Guide.EndShowStorageDeviceSelector(iasyncresult);

                    if (storagedevice != null)
                    {
                        if (storagedevice.IsConnected)
                        {
                            try
                            {
                                container = storagedevice.OpenContainer(File_Name);
                            }
                            catch
                            {
                                StorageDeviceSelected = false;
                            }

                            if (StorageDeviceSelected)
                            {
                                path = Path.Combine(container.Path, File_Name + ".sav");

                                // A new empty file is created now and filled by SaveData about two
                                // seconds later through SaveGameRequested.
                                if (!File.Exists(path))
                                {
                                    filestream = File.Open(path, FileMode.CreateNew);
                                    CreateData();
                                    SaveGameRequested = 120;
                                }
                                else
                                {
                                    try
                                    {
                                        filestream = File.Open(path, FileMode.Open);
                                        serializer = new XmlSerializer(typeof(SaveGameData));
                                        savegamedata = (SaveGameData)serializer.Deserialize(filestream);
                                        Load_Set();
                                    }
                                    catch
                                    {
                                        // Unreadable data: defaults are restored, the title
                                        // returns to PRESS START, and a box names the file to
                                        // remove.
                                        CreateData();
                                        Signed_In = false;
                                        DataLoaded = false;
                                        StorageDeviceSelected = false;

                                        Press_Start = true;

                                        list = new List<string>();
                                        list.Add("Ok");
                                        Error_Call((PlayerIndex)Primary_Pad, "FILE CORRUPT", "The SAVE file has become corrupted.  Please use the Dashboard to remove the file named '" + File_Name + "' from the Storage Device.", list, MessageBoxIcon.Alert);
                                    }
                                }

                                if (filestream != null)
                                    filestream.Close();
                                // The container is disposed after each load, and SaveData opens it
                                // again for each write.
                                container.Dispose();
                            }
                        }
                    }

                    if (StorageDeviceSelected)
                        DataLoaded = true;
                }
            }
        }

        /// <summary>
        /// Writes only with a profile signed in on the primary pad, a finished selector and a
        /// connected device; FileMode.Create replaces the old file. On failure the stream is closed
        /// and the error is swallowed.
        /// </summary>
        private void SaveData()
        {
            StorageContainer container;
            string path;
            XmlSerializer serializer;

            if (Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] != null)
            {
                if (iasyncresult.IsCompleted)
                {
                    if (storagedevice != null)
                    {
                        if (storagedevice.IsConnected)
                        {
                            try
                            {
                                container = storagedevice.OpenContainer(File_Name);
                                path = Path.Combine(container.Path, File_Name + ".sav");

                                filestream = File.Open(path, FileMode.Create);
                                serializer = new XmlSerializer(typeof(SaveGameData));

                                Save_Set();
                                serializer.Serialize(filestream, savegamedata);

                                filestream.Close();
                                container.Dispose();
                            }
                            catch
                            {
                                if (filestream != null)
                                    filestream.Close();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Default save values, used for a new file, a new profile and after a corrupt load.
        /// </summary>
        private void CreateData()
        {
            Data_Test = true;
        }

        private void Load_Set()
        {
            Data_Test = savegamedata.Data_Test;
        }

        private void Save_Set()
        {
            savegamedata.Data_Test = Data_Test;
        }

        /// <summary>
        /// Runs each gated frame once past PRESS START, except on the load and splash screens. A
        /// missing profile or a different gamertag cancels the pending save, forces a reload and
        /// opens sign-in; Update then skips navigation while the guide is visible.
        /// </summary>
        private void Check_Profile()
        {
            if (Uses_Data)
            {
                if (!Press_Start && State != state.Load && State != state.Splash)
                {
                    if (Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] == null ||
                        (Signed_In && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Gamertag != Primary_Player_Name))
                    {
                        SaveGameRequested = 0;

                        DataLoaded = false;
                        StorageDeviceSelected = false;
                        // Opens one sign-in pane, not limited to online profiles.
                        Guide.ShowSignIn(1, false);

                    }
                    else
                    {
                        if (!Signed_In) //we have signed in for the first time
                        {
                            Signed_In = true;
                            Primary_Player_Name = Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Gamertag;
                        }

                        // LoadData is polled here until it marks the data as loaded.
                        if (!DataLoaded)
                            LoadData(savegamedata);
                        else if (storagedevice == null)
                        {
                            DataLoaded = false;
                            StorageDeviceSelected = false;
                        }
                    }

                    // Removing the storage device forces a new selection and load.
                    if (storagedevice != null)
                    {
                        if (!storagedevice.IsConnected && DataLoaded)
                        {
                            DataLoaded = false;
                            StorageDeviceSelected = false;
                        }
                    }
                }
            }
        }
    }
}
