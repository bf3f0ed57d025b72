/*
 * A wall trap whose spikes cycle out and in only while its hidden floor switch is active, and
 * which snap back in when the switch turns off. The static Initialise loads the shared textures
 * and sound and must run before the instance Initialise. That method sets up both animations, sets
 * the sprite 20 units out from the section centre along the wall's rotation, and places the switch
 * at the section. Update polls the switch every frame. While the switch stays active, Update
 * starts the opposite animation each time the current one finishes.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XN;
using Microsoft.Xna.Framework;

namespace Dungeon
{
    /// <summary>
    /// Spikes in a wall that thrust in and out while the player stands on their hidden floor switch
    /// </summary>
    public class WallSpikes : XNAnimatedSprite
    {
        private static Texture2D outTexture;
        private static Texture2D inTexture;
        private static Texture2D switchTexture;
        private static Texture2D switchActiveTexture;
        private Area area;
        public Section Section;
        /// <summary>
        /// Records which animation was last started, so the next finished animation knows which way
        /// to switch.
        /// </summary>
        private bool spikesOut;
        private FloorSwitch floorSwitch;
        private static SoundEffect sound;

        public WallSpikes() : base()
        {
            AddAnimation(new XNAnimation());
            SortLevel = 3;
            floorSwitch = new FloorSwitch();
        }

        public static void Initialise(ContentManager content)
        {
            outTexture = content.Load<Texture2D>("Area/wallspikesout");
            inTexture = content.Load<Texture2D>("Area/wallspikesin");
            switchTexture = content.Load<Texture2D>("Area/switchhidden");
            switchActiveTexture = content.Load<Texture2D>("Area/activeswitchhidden");
            sound = content.Load<SoundEffect>("Sounds/spikes");
        }

        public void Initialise(Area area, Section section, float rotation)
        {
            // Both animations use 158×202 frames at 0.1 s each and do not loop, which lets
            // IsFinished mark the end of each thrust or retraction.
            Animations[(int)SpikeState.Out].Initialise(outTexture, new Vector2(158, 202), "out", 0.1f, 
                XNAnimationFrameDirection.RIGHT, false);
            Animations[(int)SpikeState.In].Initialise(inTexture, new Vector2(158, 202), "in", 0.1f,
                XNAnimationFrameDirection.RIGHT, false);
            SetAnimation((int)SpikeState.In);
            spikesOut = false;
            // For example, a rotation of 0 puts the sprite 20 units along DirectionFromAngle(0)
            // from the section centre.
            Position = section.Position + XNMath.DirectionFromAngle(rotation) * 20f;
            Rotation = rotation;

            this.area = area;
            this.Section = section;
            floorSwitch.Initialise(area, section, Vector2.Zero, switchTexture, switchActiveTexture, false, false);
        }

        public void Update(TimeSpan elapsed)
        {
            // The previous state is kept to detect the single frame on which the switch goes from
            // active to inactive.
            var lastActive = floorSwitch.Active;
            floorSwitch.Update();

            if (!floorSwitch.Active)
            {
                if (lastActive)
                {
                    // On that frame the spikes are sent back in at once, even if they were partway
                    // out.
                    AnimationController.SetAnimation(Animations[(int)SpikeState.In], true);
                    spikesOut = false;
                }

                // While the switch is off, nothing else happens: no cycling and no sound.
                return;
            }

            // Each finished animation starts the opposite one, so the spikes keep cycling for as
            // long as the switch stays active.
            if (floorSwitch.Active && AnimationController.IsFinished)
            {
                if (spikesOut)
                {
                    SetAnimation((int)SpikeState.In);
                    spikesOut = false;
                    XNSound.Play(sound, 1f, -1f, Position, area.Camera.Position);
                }
                else
                {
                    SetAnimation((int)SpikeState.Out);
                    spikesOut = true;
                    XNSound.Play(sound, 1f, 0f, Position, area.Camera.Position);
                }
            }
        }

        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            // The switch is drawn before the spikes, underneath them.
            floorSwitch.Draw(batch);
            base.Draw(elapsed, batch);
        }

        public int DamageOnContact
        {
            get
            {
                // Damage follows the switch alone, not spikesOut, so it is 10 for the whole time
                // the switch is active, including while the spikes are in.
                if (!floorSwitch.Active)
                    return 0;
                return 10;
            }
        }
    }
}
