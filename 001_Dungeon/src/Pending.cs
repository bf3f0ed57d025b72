// TEMPORARY, integration only: empty placeholders for the members other branches are writing now, so that
// the game compiles while they land. Each branch deletes the placeholders it implements; this file goes
// when it is empty. It is not part of the game.
using System;
using Microsoft.Xna.Framework;

namespace Dungeon
{
    static class PendingScreens
    {
        // popups (issue 14)
        public static void Initialise(this TrapdoorGameScreen screen, int difficulty) { }
        public static void Reset(this AreaTransitionScreen screen) { }
        public static void Reset(this BossTransitionScreen screen) { }
    }
}
