/*
 * Runs an enemy that acts as the player's chest before it is recovered. It cannot be hurt, and its
 * behaviour depends on a static count of how many times it has been initialised. On the first
 * spawn it vanishes with a shout once the player comes within 200 units. On later spawns it
 * wanders and cries for help until every Imp2 in the area is dead, then hands its position to the
 * player's chest. The second spawn also teleports between free sections and opens the chest screen
 * when freed. Once the chest is upgraded, it also stomps nearby enemies every second.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using XN;

namespace Dungeon
{
    public class WildChest : Enemy
    {

        private float speed;
        /// <summary>
        /// Time since the last full change of heading; after more than 2 seconds a new random
        /// heading replaces the slow drift.
        /// </summary>
        private TimeSpan changeDirectionTime;
        /// <summary>
        /// Counts toward the 2-second teleport on the second spawn.
        /// </summary>
        private TimeSpan teleportTime;        
        /// <summary>
        /// Time spent waiting after the imps are gone on the second spawn; the chest screen opens
        /// at 1.5 seconds.
        /// </summary>
        private TimeSpan splashTime;
        private XNParticleSystem trailParticles;
        private XNParticleSystem stompParticles;
        /// <summary>
        /// Shared by all instances. Each constructor resets it to zero and Initialise increments it
        /// at its end, so Update sees 1 after the first Initialise and 2 after the second.
        /// </summary>
        private static int spawns;

        private TimeSpan speechTime;
        private TimeSpan stompTime;

        public WildChest()
            : base()
        {

            // Each view gets four animations, one per texture set, at indexes 0 to 3. Initialise
            // chooses the index from the chest's upgrade level, so that level's integer value must
            // stay within 0 to 3.
            AddAnimation(XN4DirectionSprite.SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Player/chestside0"), new Vector2(25, 35), "f", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Player/chestfront0"), new Vector2(30, 30), "r", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Player/chestside0"), new Vector2(25, 35), "b", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Player/chestfront0"), new Vector2(30, 30), "l", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            // The Right view reuses the Left view's texture, mirrored.
            GetAnimation(XN4DirectionSprite.SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

            AddAnimation(XN4DirectionSprite.SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Player/chestside1"), new Vector2(25, 35), "f1", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Player/chestfront1"), new Vector2(30, 30), "r1", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Player/chestside1"), new Vector2(25, 35), "b1", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Player/chestfront1"), new Vector2(30, 30), "l1", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            GetAnimation(XN4DirectionSprite.SpriteView.Right, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

            AddAnimation(XN4DirectionSprite.SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Player/chestside2"), new Vector2(25, 35), "f2", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Player/chestfront2"), new Vector2(30, 30), "r2", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Player/chestside2"), new Vector2(25, 35), "b2", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Player/chestfront2"), new Vector2(30, 30), "l2", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            GetAnimation(XN4DirectionSprite.SpriteView.Right, 2).SpriteEffect = SpriteEffects.FlipHorizontally;

            AddAnimation(XN4DirectionSprite.SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Player/chestside3"), new Vector2(25, 35), "f3", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Player/chestfront3"), new Vector2(30, 30), "r3", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Player/chestside3"), new Vector2(25, 35), "b3", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Player/chestfront3"), new Vector2(30, 30), "l3", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            GetAnimation(XN4DirectionSprite.SpriteView.Right, 3).SpriteEffect = SpriteEffects.FlipHorizontally;


            SetView(XN4DirectionSprite.SpriteView.Front);
            SetAnimation(0);
            base.SortLevel = 5;
            DepthSort = true;

            SetShadowProperties(new Vector2(2), new Vector2(0, 23));


            // Both particle systems are created once here. Initialise clears them, so particles
            // from an earlier spawn do not carry over.
            trailParticles = new ParticleDust(Content.Load<Texture2D>("Particles/trail"), 3);
            trailParticles.SortLevel = 6;

            stompParticles = new ParticleShockwave(Content.Load<Texture2D>("Particles/explosion"), 1);
            stompParticles.SortLevel = 6;

            spawns = 0;

            hasDustTrail = false;

        }

        public override void Initialise(Area area, Section section)
        {
            base.Initialise(area, section);

            // This reads the count before the increment at the end of this method, so the first
            // two initialisations move at 0.1 and later ones at 0.4.
            speed = (spawns < 2) ? 0.1f : 0.4f;

            Health = 9;
            SetView(XN4DirectionSprite.SpriteView.Front);
            // The sprite matches the current chest upgrade through the animation index set up in
            // the constructor.
            SetAnimation((int)Player.PlayerOne.Chest.UpgradeLevel);
            Play(true);

            ImmuneEffects = new StatusEffects(true, true, true);

            SetGibType(GibType.White, 1f, 2f, false);

            Scale = new Vector2(1.5f, 1.5f);

            Position = section.Position;

            DoesDamageOnContact = false;


            speechTime = TimeSpan.Zero;
            stompTime = TimeSpan.Zero;

            // Starting at 1 second makes the first teleport come after one more second instead of
            // two.
            teleportTime = TimeSpan.FromSeconds(1);

            trailParticles.Clear();
            stompParticles.Clear();

            spawns++;
        }


        public override void Update(TimeSpan elapsed)
        {
            base.Update(elapsed);


            // All behaviour runs only while Active, but the particles below still update so
            // existing ones can finish.
            if (State == EnemyState.Active)
            {
                // First spawn: the chest flees instead of being rescued.
                if (spawns == 1)
                {
                    if (Vector2.Distance(Player.PlayerOne.Position, Position) < 200 && !Area.TransitionOut)
                    {
                        FloatingTexts.Add(new Vector2(Position.X, Position.Y - 50), 1, Color.White, "EEK!", FloatingTextStyle.None);
                        Area.AddFlash(Position, new Vector2(Scale.X), Color.White);
                        Finish();
                    }
                }
                else
                {
                    // The flag stays true when the area has no active Imp2 nodes or all of them
                    // are dead. The first living one ends the scan.
                    bool last = true;
                    foreach (var imp2 in Area.Imp2s.ActiveNodes)
                    {
                        if (imp2.Item.State != EnemyState.Dead)
                        {
                            last = false;
                            break;
                        }
                    }

                    if(last)
                    {

                        if (spawns == 2)
                        {
                            splashTime += elapsed;
                            if(splashTime.TotalSeconds >= 1.5)
                            {   
                                // Finish removes this enemy. The player's chest then takes its
                                // place at the same position and starts following. Only this path
                                // sets HasChest.
                                GameplayScreen.Instance.ShowChestScreen();
                                XNMusic.Instance.Stop(true);
                                Finish();
                                Player.PlayerOne.HasChest = true;
                                Player.PlayerOne.ChestIsFollowing = true;
                                Player.PlayerOne.Chest.Position = Position;
                            }
                        }
                        else
                        {
                            // Later spawns skip the screen and the wait and hand the chest back at
                            // once.
                            Finish();
                            Player.PlayerOne.ChestIsFollowing = true;
                            Player.PlayerOne.Chest.Position = Position;
                        }
                    }
                    else
                    {

                        if (spawns == 2)
                        {
                            teleportTime += elapsed;
                            // The timer resets even when no free section is found, so a failed
                            // attempt waits another full 2 seconds.
                            if (teleportTime.TotalSeconds >= 2)
                            {
                                var free = Area.GetFreeSection();
                                if (free != null)
                                {
                                    Area.AddFlash(Position, new Vector2(Scale.X), Color.White);
                                    Section = free;
                                    // The landing point is offset from the section centre by up to
                                    // a third of its width and height. A flash is added at both
                                    // the old and the new position.
                                    Position = free.Position + new Vector2(XNMath.Random.Next(-free.Width / 3, free.Width / 3), XNMath.Random.Next(-free.Height / 3, free.Height / 3));
                                    Area.AddFlash(Position, new Vector2(Scale.X), Color.White);
                                }
                                teleportTime = TimeSpan.Zero;
                            }
                        }

                        // Wander around
                        moveDirection = XNMath.DirectionFromAngle(XNMath.AngleFromDirection(moveDirection) + XNMath.RandomBetween(-0.1f, 0.1f));
                        // The heading drifts by up to 0.1 radians each frame. The distance is
                        // speed times the millisecond part of elapsed: at 0.1 over a 16 ms frame,
                        // that is 1.6 units.
                        Move(moveDirection * speed * elapsed.Milliseconds);
                        changeDirectionTime += elapsed;
                        if (changeDirectionTime.TotalSeconds > 2)
                        {
                            moveDirection = XNMath.DirectionFromAngle(XNMath.RandomBetween(0, MathHelper.TwoPi));
                            changeDirectionTime = TimeSpan.Zero;
                        }

                        speechTime += elapsed;
                        // The cry for help repeats every 3 seconds while the imps live.
                        if (speechTime.TotalSeconds >= 3)
                        {
                            FloatingTexts.Add(new Vector2(Position.X, Position.Y - 50), 1, Color.White, "HELP!", FloatingTextStyle.None);
                            speechTime = TimeSpan.Zero;
                        }


                        // Stomping starts only after the chest has any upgrade.
                        if (Player.PlayerOne.Chest.UpgradeLevel != PlayerChest.Upgrade.None)
                        {
                            stompTime += elapsed;
                            if (stompTime.TotalSeconds >= 1)
                            {
                                stompParticles.Add(Position, Color.White, Color.Black);
                                // Every other active enemy within 50 units takes 1 damage with
                                // force 5, pushed in the direction from the chest toward that
                                // enemy.
                                for (int i = 0; i < AllEnemies.Count; i++)
                                {
                                    var e = AllEnemies[i];
                                    if (e != this && e.State == EnemyState.Active && Vector2.Distance(Position, e.Position) <= 50)
                                    {
                                        e.Hit(1, XNMath.GetDirection(Position, e.Position), 5, new StatusEffects());
                                    }

                                }
                                stompTime = TimeSpan.Zero;
                                // The shake goes to player one's index, tying the stomp's feedback
                                // to that player.
                                GameplayScreen.Instance.Shake(Player.PlayerOne.PlayerIndex, 5, TimeSpan.FromMilliseconds(50));

                            }
                        }
                        // Dust is emitted 10 units below the centre, near the chest's base, every
                        // frame while it wanders.
                        trailParticles.Add(new Vector2(Position.X, Position.Y + 10));

                    }


                }
            }
            trailParticles.Update(elapsed);
            stompParticles.Update(elapsed);

        }

        public override HitResult Hit(int damage, Vector2 direction, float force, StatusEffects effects)
        {
            // All incoming damage becomes 0, so hits still apply direction, force and effects
            // through the base class but never lower health.
            return base.Hit(0, direction, force, effects);
        }

        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            // Both particle systems are drawn with the same batch before the chest sprite.
            trailParticles.Draw(batch);

            stompParticles.Draw(batch);

            base.Draw(elapsed, batch);
        }

    }
}
