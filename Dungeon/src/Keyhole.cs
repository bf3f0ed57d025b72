/*
 * Draws a keyhole sprite that starts with a locked texture. When Use is called, it switches to a
 * used texture, plays a sound and sets Used. The textures and the sound are static and shared by
 * every keyhole, so the static Initialise must run before any instance is initialised or used.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using XN;
using Microsoft.Xna.Framework.Audio;

namespace Dungeon
{
    /// <summary>
    /// Represents a keyhole that the player can use the key on to open a door.
    /// </summary>
    public class Keyhole : XNSprite
    {
        private static Texture2D lockedTexture;
        private static Texture2D usedTexture;
 
        public Section Section;
        public bool Used;
        private static SoundEffect sound;

        public Keyhole()
        {
            this.SortLevel = 6;
        }
        public static void Initialise(ContentManager content)
        {
            lockedTexture = content.Load<Texture2D>("Area/keyhole");
            usedTexture = content.Load<Texture2D>("Area/keyholeused");
            sound = content.Load<SoundEffect>("Sounds/keyinlock");
        }
        public void Initialise(Vector2 position, float rotation, Section section)
        {
            this.Section = section;

            base.Initialise(lockedTexture);

            this.Position = position;
            this.Rotation = rotation;
            Used = false;
        }
        /// <summary>
        /// Notifies the keyhole is being used and so alters its state.
        /// </summary>
        public void Use()
        {
            Vector2 position = this.Position;
            float rotation = Rotation;

            // Position and rotation are saved before base.Initialise and put back after it, so the
            // keyhole keeps its placement whatever that call sets.
            base.Initialise(usedTexture);

            this.Position = position;
            this.Rotation = rotation;

            sound.Play();
            Used = true;
        }
        public override RectangleF BoundingRectangle()
        {
            // This is a fixed 70 by 70 box centred on Position, independent of the texture size
            // and of rotation.
            return new RectangleF(Position.X - 35, Position.Y - 35, 70, 70);
        }
    }
}
