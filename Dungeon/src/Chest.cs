/*
 * A chest sprite that is either locked or open. The static Initialise(ContentManager) loads the
 * textures, shadow sprite and sound that every chest shares, so it must run before any chest's
 * Initialise, Open or Draw. Initialise(Area, Section) places a chest at its section in the locked
 * state. Open swaps to the open texture, calls GameplayScreen to show its slot screen and plays
 * the lock sound.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XN;
using Microsoft.Xna.Framework.Audio;

namespace Dungeon
{
    public class Chest : XNSprite
    {
        public enum ChestState { Locked, Open }
        static Texture2D lockedTexture;
        static Texture2D openTexture;
        public ChestState State;
        Area area;
        public Section Section;
        static XNSprite shadow;
        static SoundEffect sound;

        public Chest()
        {
            this.SortLevel = 5;
            this.DepthSort = true;
        }

        public static void Initialise(ContentManager content)
        {
            // These fields are static, so this call fills them for every chest at once.
            lockedTexture = content.Load<Texture2D>("Area/Chests/chestlocked");
            openTexture = content.Load<Texture2D>("Area/Chests/chestopen");
            shadow = new XNSprite(content.Load<Texture2D>("Area/shadow"));
            shadow.Scale = new Vector2(3, 2);
            shadow.SortLevel = 7;
            sound = content.Load<SoundEffect>("Sounds/keyinlock");

        }

        public void Initialise(Area area, Section section)
        {
            Initialise(lockedTexture);
            this.State = ChestState.Locked;
            this.area = area;
            this.Section = section;
            this.Position = this.Section.Position;
            this.Scale = new Vector2(2);
        }

        public void Open()
        {
            // Position and Scale are reassigned after the texture is swapped, in the same order as
            // Initialise(Area, Section).
            Initialise(openTexture);
            GameplayScreen.Instance.ShowSlotScreen();
            this.Position = this.Section.Position;
            this.Scale = new Vector2(2);
            State = ChestState.Open;
            sound.Play();
        }

        public override void Draw(SpriteBatch batch)
        {
            // The shadow is a single static sprite shared by all chests, so its position is
            // rewritten before every draw. It goes 30 pixels below the chest and is drawn before
            // the chest itself.
            shadow.Position = new Vector2(Position.X, Position.Y + 30);
            shadow.Draw(batch);
            base.Draw(batch);
        }
    }
}
