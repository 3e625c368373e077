// Stand-in for XNA's video playback: MonoGame's Video and VideoPlayer throw on DesktopGL and no
// decoder is served for it. A clip is the placeholder .xnb's duration and frame size, read by
// VideoReader; the player times it on the wall clock and shows a blank frame of the clip's size.
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public class Video
    {
        public TimeSpan Duration { get; internal set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }

        internal GraphicsDevice GraphicsDevice;
        Texture2D frame;

        internal Texture2D Frame
        {
            get
            {
                if (frame == null)
                {
                    frame = new Texture2D(GraphicsDevice, Width, Height);
                    Color[] black = new Color[Width * Height];
                    Array.Fill(black, Color.Black);
                    frame.SetData(black);
                }
                return frame;
            }
        }
    }

    /// <summary>
    /// Reads int32 duration in milliseconds, int32 width and int32 height.
    /// </summary>
    public class VideoReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            Video video = new Video();
            video.Duration = TimeSpan.FromMilliseconds(input.ReadInt32());
            video.Width = input.ReadInt32();
            video.Height = input.ReadInt32();
            video.GraphicsDevice = ((IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
            return video;
        }
    }

    public class VideoPlayer
    {
        Video video;
        readonly Stopwatch clock = new Stopwatch();
        MediaState state = MediaState.Stopped;

        /// <summary>
        /// A playing clip stops by itself once its duration has passed.
        /// </summary>
        public MediaState State
        {
            get
            {
                if (state == MediaState.Playing && clock.Elapsed >= video.Duration)
                    Stop();
                return state;
            }
        }

        public TimeSpan PlayPosition => video == null || clock.Elapsed < video.Duration ? clock.Elapsed : video.Duration;

        public void Play(Video video)
        {
            this.video = video;
            clock.Restart();
            state = MediaState.Playing;
        }

        public void Pause()
        {
            if (State == MediaState.Playing)
            {
                clock.Stop();
                state = MediaState.Paused;
            }
        }

        public void Resume()
        {
            if (state == MediaState.Paused)
            {
                clock.Start();
                state = MediaState.Playing;
            }
        }

        public void Stop()
        {
            clock.Reset();
            state = MediaState.Stopped;
        }

        public Texture2D GetTexture()
        {
            return video?.Frame;
        }
    }
}
