// TEMPORARY, integration only: empty placeholders for the members other branches are writing now, so that
// the game compiles while they land. Each branch deletes the placeholders it implements; this file goes
// when it is empty. It is not part of the game.
using System;
using Microsoft.Xna.Framework;

namespace Dungeon
{
    public partial class Area
    {
        // play (issue 13)
        public void Update(TimeSpan elapsed) { }
    }

    public partial class Player
    {
        // play (issue 13)
        public void Collect(TreasureItem.ItemRarity rarity, int amount) { }
        public void CollectSurplus(int amount) { }
        public void ExitChest() { }
        public void Move(Vector2 amount) { }
        public void SetArea(Area area, bool inChest) { }
    }
}
