/*
 * Lists the kinds of icon a chest slot can show: fourteen members, ending with Random.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Dungeon
{
    public enum ChestSlotIcon
    {
        Life,
        Treasure,
        Gold,
        LifeX2,
        InstaKills,
        Lucky,
        Heartbreaker,
        Toasty,
        Kaboom,
        Scatter,
        Dash,
        Fireproof,
        IronGrip,
        Random,
    }
}
