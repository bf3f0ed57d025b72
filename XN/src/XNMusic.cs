/*
 * Keeps a catalogue of songs by name and drives the shared media player from it, one track at a
 * time. The constructor sets itself as the static instance and subscribes to player state changes.
 * Those changes cache the state and clear the current song name when playback stops. Each update
 * pauses music while the system guide is open, resumes it afterwards, and steps any pending fade.
 * An explicit Pause keeps Update from touching the player until Resume or Stop is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using XN;

namespace XN
{
    public class XNMusic : GameComponent
    {

        // Singleton instance of the class
        public static XNMusic Instance;

        Dictionary<string, Song> music;
        private Song next;

        public string SongName;
        bool fadeDown;
        bool fadeUp;
        /// <summary>
        /// Cached copy of the player state, refreshed only by OnStateChanged.
        /// </summary>
        MediaState state;
        float volume;
        /// <summary>
        /// Set by Pause so that Update leaves the player alone; cleared by Resume and Stop.
        /// </summary>
        bool playerPaused;

        public XNMusic(Game game)
            : base(game)
        {
            music = new Dictionary<string, Song>();
            MediaPlayer.MediaStateChanged += new EventHandler<EventArgs>(OnStateChanged);
            Instance = this;
            SongName = "";
            Volume = 1f;
            playerPaused = false;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (!playerPaused)
            {
                if (Guide.IsVisible)
                {
                    if (state == MediaState.Playing)
                    {
                        MediaPlayer.Pause();
                    }
                }
                else
                {
                    if (state == MediaState.Paused)
                    {
                        MediaPlayer.Resume();
                    }
                    if (fadeDown)
                    {
                        // Lowers the volume by one full unit per second, clamped at zero. For
                        // example, from volume 1 at 60 updates per second, silence comes after
                        // about a second, and then playback stops.
                        MediaPlayer.Volume = MathHelper.Max(MediaPlayer.Volume - (float)(1.0f * gameTime.ElapsedGameTime.TotalSeconds), 0f);
                        if (MediaPlayer.Volume == 0f)
                        {
                            MediaPlayer.Stop();
                            fadeDown = false;
                        }
                    }
                    else if (fadeUp)
                    {
                        // Rises at the same rate but is capped at 0.5.
                        MediaPlayer.Volume = MathHelper.Min(MediaPlayer.Volume + (float)(1.0f * gameTime.ElapsedGameTime.TotalSeconds), 0.5f);
                        if (MediaPlayer.Volume == 1f)
                        {
                            fadeUp = false;
                        }
                    }
                }
            }
        }


        public void Add(string name, Song song)
        {
            // A duplicate name throws, as Dictionary.Add does.
            music.Add(name, song);
        }

        public void Play(string name)
        {
            // Playing the current name again does not restart the song. An unknown name throws
            // from the dictionary lookup. In either case the stored volume is reapplied and any
            // fade-down is cancelled.
            if (name != SongName)
            {
                MediaPlayer.Play(music[name]);
                SongName = name;
            }
            Volume = volume;
            fadeDown = false;
        }

        public void Stop(bool fade)
        {
            playerPaused = false;
            fadeDown = fade;
            // With fade, playback continues until Update brings the volume to zero and stops the
            // player.
            if (!fade) MediaPlayer.Stop();
        }

        public void Pause()
        {
            playerPaused = true;
            MediaPlayer.Pause();
        }

        public void Resume()
        {
            playerPaused = false;
            MediaPlayer.Resume();
        }

        public float Volume
        {
            get { return volume; }
            set 
            { 
                volume = value;
                // Sets the player volume at once; a running fade continues from this value.
                MediaPlayer.Volume = volume;
            }
        }

        private void OnStateChanged(object sender, EventArgs e)
        {
            state = MediaPlayer.State;
            if (state == MediaState.Stopped)
            {
                // Clearing the name lets a later Play of the same song start it again.
                SongName = "";
            }
        }
    }
}
