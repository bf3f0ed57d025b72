/*
 * Shows a section marker whose glint animation speeds up with each Charge call until it freezes on
 * one frame and Charged becomes true. The static Initialise must load both textures before any
 * Seal is constructed, because the constructor passes them to the sprite and glint.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XN;

namespace Dungeon
{
    public class Seal : XNSprite
    {
        private static Texture2D texture;
        private static Texture2D glintTexture;

        private Area area;
        public Section Section;

        private XNAnimatedSprite glint;
        private bool charging;
        public bool Charged;

        /// <summary>
        /// Used as the glint's frame time, starting at 0.2 and falling to a floor of 0.01.
        /// </summary>
        private float charge;


        public Seal()
        {
            base.Initialise(texture);

            glint = new XNAnimatedSprite();
            glint.CurrentAnimation.Initialise(glintTexture, new Vector2(8f, 8f), "glint", 0.2f, XNAnimationFrameDirection.RIGHT, true);
            glint.Scale = new Vector2(4f);

            this.Scale = new Vector2(4f);
        }

        public static void Initialise(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            texture = content.Load<Texture2D>("Area/mark");
            glintTexture = content.Load<Texture2D>("Area/glint");
        }

        public void Initialise(Area area, Section section)
        {
            this.area = area;
            this.Section = section;

            this.Position = this.Section.Position;

            this.glint.Position = this.Position;
            this.glint.Play(true);

            this.charging = false;
            this.Charged = false;

            this.charge = 0.2f;
        }

        public void Charge()
        {
            charging = true;
            // Each call removes 0.0003, so going from 0.2 to 0.01 takes about 634 calls.
            charge = MathHelper.Max(charge - 0.0003f, 0.01f);
            glint.CurrentAnimation.FrameTime = charge;
            if (charge <= 0.01f)
            {
                // Pins the glint on frame index 4 once fully charged.
                glint.AnimationController.FrameIndex = 4;
                charging = false;
                Charged = true;
            }
        }

        public void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            base.Draw(batch);

            // With zero elapsed time the charged glint stays on its pinned frame; before the first
            // Charge call only the seal itself is drawn.
            if (charging)
            {
                glint.Draw(elapsed, batch);
            }
            else if (Charged)
            {
                glint.Draw(TimeSpan.Zero, batch);
            }
        }
    }
}
