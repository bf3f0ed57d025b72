using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using XN;

namespace Dungeon
{
    /// <summary>
    /// Trap Door.
    /// </summary>
    public class TrapDoor : XNSprite
    {
        #region Fields
        #region Public

        /// <summary>
        /// Section.
        /// </summary>
        public Section Section;

        /// <summary>
        /// Used.
        /// </summary>
        public bool Used;

        #endregion
        #region Private

        /// <summary>
        /// Locked Texture.
        /// </summary>
        private static Texture2D lockedTexture;

        /// <summary>
        /// Used Texture.
        /// </summary>
        private static Texture2D usedTexture;

        /// <summary>
        /// Difficulty.
        /// </summary>
        private static int difficulty;

        #endregion
        #endregion

        /// <summary>
        /// Initialise.
        /// </summary>
        /// <param name="content">Content.</param>
        public static void Initialise(ContentManager content)
        {
            lockedTexture = content.Load<Texture2D>("Area/trapdoor");
            usedTexture = content.Load<Texture2D>("Area/trapdoorused");
            // Textures and difficulty are static, shared by every trap door.
            difficulty = 0;
        }

        /// <summary>
        /// Initialise.
        /// </summary>
        /// <param name="section">Section.</param>
        public void Initialise(Section section)
        {
            // Set section.
            this.Section = section;

            // Set texture.
            Initialise(lockedTexture);

            // Set position.
            Position = this.Section.Position;

            Used = false;

            // Each door initialised raises the shared difficulty by one, capped at 3. After a
            // reset, doors set up in turn see 1, 2, 3, 3.
            difficulty = (difficulty < 3) ? difficulty + 1 : 3;
        }

        /// <summary>
        /// Reset.
        /// </summary>
        public void Reset()
        {
            // Clears the static value, so it affects every trap door, not just this one.
            difficulty = 0;
        }

        /// <summary>
        /// Open.
        /// </summary>
        public void Open()
        {
            // Set texture.
            Initialise(usedTexture);

            // Set position.
            Position = this.Section.Position;

            // Opening passes the shared difficulty as it stands now, not as it was when this door
            // was initialised.
            Used = true;

            // Show game.
            GameplayScreen.Instance.ShowTrapdoorGameScreen(difficulty);
        }
    }
}
