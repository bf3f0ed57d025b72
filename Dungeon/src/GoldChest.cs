/*
 * Draws a treasure chest at its section's position with a shadow beneath it, and switches it from
 * a locked to an open texture. The constructor loads both textures, but the shadow sprite and
 * sound are static, so each new chest replaces the ones all chests share. Initialise picks the
 * starting texture and state, and Open swaps in the open texture and plays the lock sound.
 */
using XN;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace Dungeon
{
    public class GoldChest : XNSprite
    {
        Texture2D lockedTexture, openTexture;
        public enum ChestState { Locked, Open };

        public ChestState State;

        Area area;
        public Section Section;

        static XNSprite shadow;
        static SoundEffect sound;

        public GoldChest(ContentManager content)
        {
            lockedTexture = content.Load<Texture2D>("Area/Chests/GoldChest/locked");
            openTexture = content.Load<Texture2D>("Area/Chests/GoldChest/open");
            SortLevel = 5;
            DepthSort = true;

            shadow = new XNSprite(content.Load<Texture2D>("Area/shadow"));
            shadow.Scale = new Vector2(5, 3);
            shadow.SortLevel = 7;

            sound = content.Load<SoundEffect>("Sounds/keyinlock");
        }

        public void Initialise(Area area, Section section, bool opened)
        {
            if(opened) 
            {
                Initialise(openTexture);
                State = ChestState.Open;
            }  
            else 
            { 
                Initialise(lockedTexture);
                State = ChestState.Locked;
            }

            this.area = area;
            this.Section = section;
            Position = section.Position;
            Scale = new Vector2(3);
        }

        public void Open()
        {
            // Position and scale are reapplied after the texture change, as in Initialise. State
            // is not checked, so each call plays the sound again.
            Initialise(openTexture);
            Position = Section.Position;
            Scale = new Vector2(3);
            State = ChestState.Open;
            sound.Play();
        }

        public override void Draw(SpriteBatch batch)
        {
            // The shadow sits 50 px below the chest and is drawn before it, so the chest covers
            // it.
            shadow.Position = new Vector2(Position.X, Position.Y + 50);
            shadow.Draw(batch);
            base.Draw(batch);
        }
    }
}
