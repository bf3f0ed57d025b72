/*
 * Drives a treasure-chest enemy that sits dormant until the player enters its section or damages
 * it, then wakes, chases and periodically slams the ground. Update moves it through three phases:
 * dormant, waking and active. The waking phase and the post-slam pause share the `time` field.
 * When active, every fifth completed stomp animation sets the public ShockwaveActive flag. While
 * that flag is set, Update applies a status effect to the nearby player, knocks back other active
 * enemies within range and shakes the screen. Hit and Draw read the same phase flags, so a dormant
 * chest takes no knockback and is drawn without advancing its animation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using XN;

using System;

namespace Dungeon
{
    public class EvilChest : Enemy
    {
        float speed;
        Vector2 direction;

        XNParticleSystem particles;
        /// <summary>
        /// Counts completed stomp animations; it wraps back to 0 on the fifth, which triggers a
        /// slam.
        /// </summary>
        Int32 stompCount;
        /// <summary>
        /// Latch so that one finished animation adds exactly one stomp, however many updates
        /// IsFinished stays true.
        /// </summary>
        Boolean addedToStompCount;

        public Boolean ShockwaveActive;

        /// <summary>
        /// True during the pause after a slam, when the chest neither chases nor wanders.
        /// </summary>
        Boolean stopped;
        /// <summary>
        /// Elapsed-time accumulator reused by the waking delay and by the post-slam pause; the two
        /// never overlap because waking clears it before active begins.
        /// </summary>
        TimeSpan time;

        Boolean waking;
        Boolean active;

        SoundEffectInstance hitSoundI;

        SoundEffect awakenSound;
        SoundEffect slamSound;

        public EvilChest()
        {
            // Animation index 0 in every view is the waking sequence; the second block below adds
            // index 1, the normal chest loop that Update switches to once awake.
            AddAnimation(XN4DirectionSprite.SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/chestwaking"), new Vector2(32, 30), "fw", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/chestwaking"), new Vector2(32, 30), "lw", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/chestwaking"), new Vector2(32, 30), "bw", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/chestwaking"), new Vector2(32, 30), "rw", 0.05f, XNAnimationFrameDirection.RIGHT, true)); GetAnimation(XN4DirectionSprite.SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

            AddAnimation(XN4DirectionSprite.SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/chest"), new Vector2(32, 35), "f", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/chest"), new Vector2(32, 35), "l", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/chest"), new Vector2(32, 35), "b", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/chest"), new Vector2(32, 35), "r", 0.1f, XNAnimationFrameDirection.RIGHT, true)); GetAnimation(XN4DirectionSprite.SpriteView.Right, 1).SpriteEffect = SpriteEffects.FlipHorizontally;


            SetView(XN4DirectionSprite.SpriteView.Front);
            SetAnimation(0);

            // The shockwave emitter is owned by this chest and is updated and drawn by it even
            // while the chest is dormant.
            particles = new ParticleShockwave(Content.Load<Texture2D>("Particles/explosion"), 5); particles.SortLevel = 6;

            awakenSound = Content.Load<SoundEffect>("Enemies/Sounds/evilchestawaken");
            slamSound = Content.Load<SoundEffect>("Sounds/slam");
        }

        public override void Initialise(Area area, Section section)
        {
            base.Initialise(area, section);

            SetAnimation(0);

            Scale = new Vector2(2);

            // Chase speed in units per millisecond: a 16 ms frame moves it 0.1 * 16 = 1.6 units.
            speed = 0.1f;
            Health = 12;

            Play(true);

            SetGibType(GibType.Purple, 2, 4);

            stompCount = 0;
            addedToStompCount = false;

            ShockwaveActive = false;

            // Immune to all three status effects, including the one its own shockwave applies to
            // the player.
            ImmuneEffects = new StatusEffects(true, true, true);

            stopped = false;
            time = TimeSpan.Zero;

            waking = false;
            active = false;

            SetShadowProperties(new Vector2(Width/20f), new Vector2(0f, Height/2f));
        }

        public override void Update(TimeSpan elapsed)
        {
            base.Update(elapsed);
            if (State == EnemyState.Active && HasControl)
            {
                // Waking lasts half a second of active updates before the chest switches to its
                // chest animation and starts acting.
                if (waking)
                {
                    time += elapsed;
                    if (time.TotalSeconds >= 0.5)
                    {
                        SetAnimation(1);
                        active = true;
                        waking = false;
                        time = TimeSpan.Zero;
                    }
                }
                else if (active)
                {
                    // A stomp is counted at the point each animation cycle reports finished; the
                    // latch is cleared as soon as it reports unfinished again.
                    if (AnimationController.IsFinished)
                    {
                        if (!addedToStompCount)
                        {
                            stompCount += 1;
                            // On the fifth stomp the chest slams: it spawns the shockwave at its
                            // position, pauses movement and plays the slam sound.
                            if (stompCount == 5)
                            {
                                particles.Add(Position);
                                ShockwaveActive = true;
                                stompCount = 0;
                                stopped = true;

                                XNSound.Play(slamSound, 1, 0, Position, Area.Camera.Position);
                            }
                            addedToStompCount = true;
                        }
                    }
                    else
                    {
                        addedToStompCount = false;
                        // ShockwaveActive is only cleared here, so it stays set, and its effects
                        // below repeat, for every update in which the animation still reports
                        // finished.
                        ShockwaveActive = false;
                    }

                    if (!stopped)
                    {
                        // Within 300 units it heads straight at the player; farther away it falls
                        // back to the base wandering behaviour.
                        if (Vector2.Distance(Player.PlayerOne.Position, Position) <= 300)
                        {
                            direction = Player.GetDirection(Position);
                            Move(direction * (speed * elapsed.Milliseconds));
                        }
                        else
                            Wander(elapsed);
                    }
                    else
                    {
                        time += elapsed;
                        // The pause after a slam ends once more than 0.75 s has accumulated.
                        if (time.TotalSeconds > 0.75)
                        {
                            time = TimeSpan.Zero;
                            stopped = false;
                        }
                    }

                    if (ShockwaveActive)
                    {
                        // Only the player within 200 units receives the third status effect,
                        // pushed in the direction away from the chest.
                        if (Vector2.Distance(Position, Player.PlayerOne.Position) <= 200)
                            Player.PlayerOne.SetStatusEffects(new StatusEffects(false, false, true), XNMath.GetDirection(Position, Player.PlayerOne.Position));

                        // Other active enemies within the same 200-unit radius take a zero-damage
                        // hit with force 5, so they are knocked away but not hurt.
                        for (Int32 i = 0; i < AllEnemies.Count; i++)
                        {
                            Enemy enemy = AllEnemies[i];
                            if (enemy != this)
                                if (enemy.State == Enemy.EnemyState.Active)
                                    if (Vector2.Distance(Position, enemy.Position) <= 200)
                                        enemy.Hit(0, XNMath.GetDirection(Position, enemy.Position), 5, new StatusEffects());
                        }

                        GameplayScreen.Instance.Shake(Player.PlayerOne.PlayerIndex, 5f, TimeSpan.FromMilliseconds(50));
                    }
                }
                else
                {
                    // A dormant chest wakes as soon as player one is in the same section, without
                    // being hit.
                    if (Player.PlayerOne.Section == Section)
                    {
                        waking = true;
                        XNSound.Play(awakenSound, 1, 0, Position, Area.Camera.Position);
                    }
                }
            }

            particles.Update(elapsed);
        }

        public override HitResult Hit(Int32 damage, Vector2 direction, Single force, StatusEffects effects)
        {
            // The wood-hit sound plays only for damaging hits, and only if the previous instance
            // has finished.
            if(damage > 0)
                hitSoundI = XNSound.PlayIfFinished(hitSoundI, "woodhit", 1.0f, -1f, Position, Area.Camera.Position);
            if (active)
                return base.Hit(damage, direction, force, effects);
            else
            {
                // While not yet active, any damaging hit starts the waking phase, including a hit
                // that arrives while it is already waking, which replays the awaken sound.
                if (damage > 0)
                {
                    waking = true;
                    XNSound.Play(awakenSound, 1, 0, Position, Area.Camera.Position);
                }
                // Force is passed as zero so a chest that is not yet active cannot be knocked
                // back.
                return base.Hit(damage, direction, 0f, effects);
            }
        }

        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            // Particles are drawn before the sprite.
            particles.Draw(batch);

            if (active || waking)
                base.Draw(elapsed, batch);
            else
                base.Draw(TimeSpan.Zero, batch);
        }
    }
}
