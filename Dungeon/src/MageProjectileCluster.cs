/*
 * A mage's shot that flies as one large projectile and, once that projectile finishes, bursts into
 * smaller fragments fanned around its heading. All projectiles come from a pool of three. Each
 * Update checks them for finishing or hitting the player and gives each a particle trail. The
 * static Initialise must load the textures before any cluster is constructed, and the instance
 * Initialise launches the shot. The owner polls Finished to learn when every projectile and its
 * trail is gone.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using XN;

namespace Dungeon
{
    public class MageProjectileCluster
    {
        #region Construction
        public MageProjectileCluster()
        {
            Projectiles = new XNPool<Projectile>(3);
            // The trail is built from the static trailTexture, which is why the static Initialise
            // has to run first.
            trail = new ParticleMageProjectileTrail(trailTexture, 50);
            trail.SortLevel = 6;
        }
        #endregion

        #region Methods
        public static void Initialise(ContentManager content)
        {
            clusterTexture = content.Load<Texture2D>("Enemies/Textures/magecluster");
            projectileTexture = content.Load<Texture2D>("Enemies/Textures/mageprojectile");
            impactTexture = content.Load<Texture2D>("Enemies/Textures/projectileimpact");
            trailTexture = content.Load<Texture2D>("Particles/trail2");
        }

        public void Initialise(Area area, Section section, Vector2 position, Vector2 direction, float speed)
        {
            cluster = null;
            // Clearing the pool lets a cluster be relaunched; the first node taken becomes the
            // main projectile.
            Projectiles.Clear();

            cluster = Projectiles.Get().Item;
            cluster.Initialise(area, section, clusterTexture, impactTexture, 50, position, direction, speed, 10);

            split = false;

            Finished = false;
        }

        public void Update(TimeSpan elapsed)
        {
            foreach (XNPool<Projectile>.Node n in Projectiles.ActiveNodes)
            {
                n.Item.Update(elapsed);

                if (n.Item.State == Projectile.ProjectileState.Finished)
                {
                    Projectiles.FlagForReturn(n);
                }
                else
                {
                    // Projectiles pass through a player who is not active or who is inside the
                    // chest.
                    if (Player.PlayerOne.State == Player.PlayerState.Active && Player.PlayerOne.InChest == false)
                    {
                        if (XNMath.CirclesIntersect(n.Item.BoundingCircle(), Player.PlayerOne.CollisionCircle))
                        {
                            Player.PlayerOne.Hit(5, n.Item.Direction, true);

                            // A projectile that strikes the player deals a fixed 5 damage,
                            // whatever it was launched with, and is returned.
                            Projectiles.FlagForReturn(n);
                        }
                    }
                }

                // A trail particle is emitted behind each projectile: its rotation turned by pi,
                // with up to 0.1 radians of jitter each way.
                trail.Add(n.Item.Position, n.Item.Rotation - MathHelper.Pi + XNMath.RandomBetween(-0.1f, 0.1f),
                    n.Item.Rotation - MathHelper.Pi + XNMath.RandomBetween(-0.1f, 0.1f));
            }

            // Flagged nodes go back to the pool here, after the loop, so the cluster's node is
            // free again before the split below.
            Projectiles.ReturnAllFlagged();

            if (cluster.State == Projectile.ProjectileState.Finished && split == false)
            {
                // With nothing else in flight, all three nodes are free. Fragment i heads at angle
                // - pi/4 + i*pi/4, which gives -45, 0 and +45 degrees around the cluster's last
                // heading.
                float angle = XNMath.AngleFromDirection(cluster.Direction);

                for (int j = Projectiles.AvailableCount, i = 0; i < j; i++)
                {
                    Projectiles.Get().Item.Initialise(cluster.Area, cluster.Section, projectileTexture, impactTexture, 5, cluster.Position,
                        XNMath.DirectionFromAngle(angle - MathHelper.PiOver2 / 2 + i * (MathHelper.PiOver2 / 2)), 0.3f, 10);
                }

                split = true;
            }

            trail.Update(elapsed);

            // Finished is set only when no projectile is active and all 50 trail particles have
            // expired, so the trail fades out before the owner drops the cluster.
            if (Projectiles.ActiveCount == 0 && trail.AvailableCount == 50)
            {
                Finished = true;
            }
        }

        public void Draw(SpriteBatch batch)
        {
            trail.Draw(batch);

            foreach (XNPool<Projectile>.Node n in Projectiles.ActiveNodes)
            {
                n.Item.Draw(batch);
            }
        }
        #endregion

        #region Fields
        public XNPool<Projectile> Projectiles;

        private Projectile cluster;

        private XNParticleSystem trail;

        private static Texture2D clusterTexture;
        private static Texture2D projectileTexture;
        private static Texture2D impactTexture;
        private static Texture2D trailTexture;

        private bool split;
        public bool Finished;
        #endregion
    }
}
