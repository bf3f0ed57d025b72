using System;
using XN;
using Microsoft.Xna.Framework;

namespace Dungeon
{
	public partial class Area
	{
        // The final exit's door, good or bad as CreateWalls chose it when the final area was created
        private bool goodExit;

        #region Update

        /// <summary>
        /// Runs the area for one frame: the mask opening at the entrance or closing behind the exit, the look
        /// at a newly opened exit, then the player and everything in the area, the exit criteria and spawning.
        /// </summary>
        public void Update(TimeSpan elapsed)
        {
            // The mask scales below are in units per second, so its speed does not depend on the
            // frame rate.
            float seconds = (float)elapsed.TotalSeconds;

            // Transition in: the mask opens, then the screens the new area waits for are shown
            if (TransitionIn)
            {
                // The mask grows by 6 per second up to a cap of 6. NextArea resets it to 0, so it
                // takes one second to open fully. At 60 frames per second that is 0.1 per frame.
                transitionMask.Scale = new Vector2(MathHelper.Min(transitionMask.Scale.X + 6f * seconds, 6f));
                if (transitionMask.Scale.X >= 6f)
                {
                    TransitionIn = false;
                    // Music for the first area starts here rather than in NextArea. A mayhem area
                    // starts the game timer only once its mask is fully open.
                    if (mayhem)
                    {
                        GameplayScreen.Instance.ShowMayhemScreen();
                        GameplayScreen.Instance.TimeActive = true;
                    }
                    else if (Type == AreaType.First)
                    {
                        XNMusic.Instance.Play("environment" + (int)Environment);
                        GameplayScreen.Instance.ShowWelcomeScreen();
                    }
                    if (showMessage)
                    {
                        GameplayScreen.Instance.ShowMessageScreen(msgPart1, msgPart2);
                        showMessage = false;
                    }
                }
            }

            // Transition out: after a moment the mask closes behind the player, then comes the next area
            else if (TransitionOut)
            {
                // The mask stays fully open until this delay runs out, and only then starts to
                // close.
                transitionDelay -= elapsed;
                if (transitionDelay.TotalSeconds <= 0)
                {
                    // The mask closes at the same rate it opens, taking one second to go from 6 to
                    // 0. Nothing after this branch runs until it reaches 0.
                    if (transitionMask.Scale.X > 0f)
                        transitionMask.Scale = new Vector2(MathHelper.Max(transitionMask.Scale.X - 6f * seconds, 0f));
                    else if (showAreaTransitionScreen)
                    {
                        // The route chosen there is the environment of the area to create
                        GameplayScreen.Instance.ShowAreaTransitionScreen(areaCount == areaIndexPath1 ? 0 : 1);
                        // The flag is cleared so the screen is shown once. On later frames, with
                        // the mask still at 0, the final area or NextArea is reached instead.
                        showAreaTransitionScreen = false;
                    }
                    else if (FinalArea)
                    {
                        // Endings are checked in order: a defeated master outranks the good door,
                        // and the bad door comes last.
                        if (player.MasterDefeated)
                            GameplayScreen.Instance.ShowEndingScreen(3);
                        else if (goodExit)
                            GameplayScreen.Instance.ShowEndingScreen(2);
                        else
                            GameplayScreen.Instance.ShowEndingScreen(1);
                    }
                    else
                        NextArea();
                }
            }

            // Looking at the exit that has just opened: the area waits
            if (lookAtPoint)
            {
                // The early return below freezes everything else while the camera looks, including
                // the player, enemies, traps, exit criteria and spawning.
                lookAtTime -= elapsed;
                if (lookAtTime.TotalSeconds <= 0)
                {
                    lookAtPoint = false;
                    GameplayScreen.Instance.HideCinematicBars();
                }
                return;
            }

            // Player
            player.Update(elapsed);

            // Enemies, frozen while the mask moves
            Enemy.UpdateStatic(elapsed);
            // Enemy.UpdateStatic still runs during transitions; only the per-enemy updates stop.
            if (!TransitionIn && !TransitionOut)
            {
                for (int i = 0; i < Enemy.AllEnemies.Count; i++)
                    Enemy.AllEnemies[i].Update(elapsed);
            }

            // Containers, pickups, treasure, gibs, ripples, fire and projectiles
            foreach (var node in Containers.ActiveNodes)
                node.Item.Update(elapsed);
            Pickup.UpdateAll(elapsed);
            Treasure.UpdateAll(elapsed);
            Gibs.Update(elapsed);
            Ripples.Update(elapsed);
            Fires.Update(elapsed);
            WallShooter.UpdateAllProjectiles(elapsed);

            // Traps
            foreach (var node in FloorSwitches.ActiveNodes)
                node.Item.Update();
            foreach (var node in SpikesFloor.ActiveNodes)
                node.Item.Update(elapsed);
            foreach (var node in SpikesWall.ActiveNodes)
                node.Item.Update(elapsed);
            foreach (var node in WallShooters.ActiveNodes)
                node.Item.Update(elapsed);
            foreach (var node in SpinningBlades.ActiveNodes)
                node.Item.Update(elapsed);
            foreach (var node in Teleporters.ActiveNodes)
                node.Item.Update(elapsed);

            // Champions leave a wisp and go
            foreach (var node in champions.ActiveNodes)
            {
                node.Item.Update(elapsed);
                // Finished champions are only flagged inside the loop. They are returned after it,
                // so the active nodes do not change while they are being enumerated.
                if (node.Item.Finished)
                    champions.FlagForReturn(node);
            }
            champions.ReturnAllFlagged();
            foreach (var node in Wisps.ActiveNodes)
                node.Item.Update(elapsed);

            FloatingTexts.Update(elapsed);

            // Exit criteria
            if (!exitCriteriaMet)
            {
                // Once exitCriteriaMet is true the check stops, so OpenExit(true) is called only
                // once per area.
                switch (exitCriteria)
                {
                    case ExitCriteria.Enemies:
                        exitCriteriaMet = Enemy.AliveCount <= 0;
                        break;
                    case ExitCriteria.Key:
                        exitCriteriaMet = Keyhole.Used;
                        break;
                    case ExitCriteria.Switches:
                        // The check starts as met, and any inactive switch light or floor switch
                        // clears it. An area with no switches therefore opens its exit on the
                        // first frame.
                        exitCriteriaMet = true;
                        foreach (var node in Lights.ActiveNodes)
                        {
                            if ((node.Item.Type == LightType.Switch) && (!node.Item.SwitchActive))
                                exitCriteriaMet = false;
                        }
                        foreach (var node in FloorSwitches.ActiveNodes)
                        {
                            if (!node.Item.Active)
                                exitCriteriaMet = false;
                        }
                        break;
                }
                if (exitCriteriaMet)
                    OpenExit(true);
            }

            // Nothing spawns while the mask is moving.
            if (!TransitionIn && !TransitionOut)
                Spawn(elapsed);
        }

        /// <summary>
        /// Creates the area Next() chose behind the closed mask, opens the mask at its entrance, and shows the
        /// cut-scene it asked for.
        /// </summary>
        private void NextArea()
        {
            // All camera and transition state is reset before the new area is created, so nothing
            // from the old area carries over.
            lookAtPoint = false;
            bossCamera = false;
            TransitionOut = false;
            TransitionIn = true;
            CreateArea(nextType);
            if (FinalArea)
                goodExit = player.GoldKeys == 10 || player.Champion || player.MasterDefeated;
            // The mask starts closed at the new entrance, and Update grows it from 0 while
            // TransitionIn is set.
            transitionMask.Scale = new Vector2(0f);
            transitionMask.Position = entrance.Position;
            transitionMask.Rotation = entrance.Rotation;
            // Boss areas start no music here.
            if (Type == AreaType.Chest)
                XNMusic.Instance.Play("chest");
            else if (Type != AreaType.Boss)
                XNMusic.Instance.Play("environment" + (int)Environment);
            if (showBossTransitionScreen)
            {
                GameplayScreen.Instance.ShowBossTransitionScreen();
                showBossTransitionScreen = false;
            }
        }

        #endregion
	}
}
