using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XN;
using Microsoft.Xna.Framework;

namespace Dungeon
{
    /// <summary>
    /// A switch on the floor, active while the player stands on it
    /// </summary>
    public class FloorSwitch : XNSprite
    {
        private static Texture2D switchTexture;
        private static Texture2D switchActiveTexture;
        private static SoundEffect sound;
        private Texture2D texture;
        private Texture2D activeTexture;
        private Area area;
        private bool stayActive;
        private bool playSound;
        public bool Active;

        public FloorSwitch() : base()
        {
            SortLevel = 9;
        }

        /// <summary>
        /// Loads the textures of the switches that don't bring their own (the exit switches)
        /// </summary>
        public static void Initialise(ContentManager content)
        {
            // The short Initialise overload uses these, so this must run first.
            switchTexture = content.Load<Texture2D>("Area/switch");
            switchActiveTexture = content.Load<Texture2D>("Area/activeswitch");
            sound = content.Load<SoundEffect>("Sounds/lightswitch");
        }

        public void Initialise(Area area, Section section, Vector2 offset, bool stayActive, bool playSound)
        {
            Initialise(area, section, offset, switchTexture, switchActiveTexture, stayActive, playSound);
        }

        /// <summary>
        /// Places the switch at an offset from the centre of the section. Once pressed, a switch that stays
        /// active no longer lets go; one that plays a sound clicks when it is pressed.
        /// </summary>
        public void Initialise(Area area, Section section, Vector2 offset, Texture2D texture, Texture2D activeTexture, bool stayActive, bool playSound)
        {
            this.area = area;
            this.texture = texture;
            this.activeTexture = activeTexture;
            this.stayActive = stayActive;
            this.playSound = playSound;
            Active = false;

            Initialise(texture);
            Position = section.Position + offset;
        }

        public void Update()
        {
            // A latched switch stays pressed without testing the player again.
            if (Active && stayActive)
                return;

            bool pressed = XNMath.CircleRectangleIntersect(BoundingCircle(), Player.PlayerOne.BaseRectangle());
            // The switch acts only on a change of state, so the texture swap and sound happen once
            // per press, not on every frame the player stands there.
            if (pressed == Active)
                return;

            Active = pressed;

            // Position is kept and put back around the re-initialise, so swapping the texture does
            // not move the switch.
            Vector2 position = Position;
            Initialise(Active ? activeTexture : texture);
            Position = position;

            // Clicks only on press; releasing is silent.
            if (Active && playSound)
                XNSound.Play(sound, 1f, 0f, Position, area.Camera.Position);
        }
    }
}
