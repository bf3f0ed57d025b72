using XN;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Dungeon
{
    /// <summary>
    /// The little chest the player's chest brings along at its last upgrade (PlayerChest.Upgrade.Mini).
    /// </summary>
    public class MiniChest : XNSprite
    {
        #region Construction
        /// <summary>
        /// base(texture) reads the static texture, so Initialise(ContentManager) must run before
        /// any MiniChest is built.
        /// </summary>
        public MiniChest()
            : base(texture)
        {
            SortLevel = 5;
            DepthSort = true;
        }

        public static void Initialise(ContentManager content)
        {
            texture = content.Load<Texture2D>("Player/minichest");
        }
        #endregion

        #region Fields
        private static Texture2D texture;
        #endregion
    }
}
