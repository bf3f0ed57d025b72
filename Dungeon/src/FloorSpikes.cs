/*
 * Runs a floor trap that toggles between raised and lowered, resting two seconds after each toggle
 * animation finishes. Static Initialise loads the shared textures and sound, and it must run
 * before any instance Initialise binds those textures, picks a random starting state and places
 * the spikes on the section. Update plays each toggle with its sound. DamageOnContact works out
 * how much contact hurts from the state and from whether the toggle animation is still playing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XN;

namespace Dungeon
{
    /// <summary>
    /// Floor spikes object
    /// </summary>
    public class FloorSpikes : XNAnimatedSprite
    {
        private static Texture2D upTexture, downTexture;
        private Area area;
        public Section Section;
        private bool active;
        /// <summary>
        /// Time since the current animation finished; it stays zero while an animation plays,
        /// because each toggle resets it and it only grows once IsFinished is true.
        /// </summary>
        private TimeSpan delay;

        // Sound
        private static SoundEffect sound;

        public FloorSpikes()
        {
            AddAnimation(new XNAnimation());

            SortLevel = 7;
        }

        public static void Initialise(ContentManager content)
        {
            upTexture = content.Load<Texture2D>("Area/spikesup");
            downTexture = content.Load<Texture2D>("Area/spikesdown");

            sound = content.Load<SoundEffect>("Sounds/spikes");
        }

        public void Initialise(Area area, Section section)
        {
            Animations[0].Initialise(upTexture, new Vector2(137, 152), "up", 0.05f, XNAnimationFrameDirection.RIGHT, false);
            Animations[1].Initialise(downTexture, new Vector2(137, 152), "down", 0.05f, XNAnimationFrameDirection.RIGHT, false);

            // Even odds of starting raised or lowered.
            if (XNMath.Random.Next(2) == 1)
            {
                SetAnimation(0);
                active = true;
            }
            else
            {
                SetAnimation(1);
                active = false;
            }

            Position = section.Position;

            this.area = area;
            this.Section = section;
        }

        public void Update(TimeSpan elapsed)
        {
            if (AnimationController.IsFinished)
            {
                delay += elapsed;

                if (delay.TotalSeconds >= 2)
                {
                    if (active)
                    {
                        SetAnimation(1);
                        active = false;
                        XNSound.Play(sound, 1, -1, Position, area.Camera.Position);
                    }
                    else
                    {
                        SetAnimation(0);
                        active = true;
                        XNSound.Play(sound, 1, 0, Position, area.Camera.Position);
                    }

                    delay = TimeSpan.Zero;
                }
            }
        }

        public int DamageOnContact
        {
            get
            {
                int damage = 0;

                // A delay of zero means the toggle animation is still running: rising spikes deal
                // 10 and lowering ones 1. At rest, raised spikes deal 1 and lowered ones 0.
                if (delay ==  TimeSpan.Zero)
                {
                    if (active)
                    {
                        damage = 10;
                    }
                    else
                    {
                        damage = 1;
                    }
                }
                else if (active)
                {
                    damage = 1;
                }

                return damage;
            }
        }
    }
}
