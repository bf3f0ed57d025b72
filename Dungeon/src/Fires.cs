/*
 * Runs every fire from one pool of 500 reusable Fire objects. Initialise must come first to create
 * the pool and load the fire and light-mask textures. Add then takes fires from the pool with
 * random life, angle and speed, Update advances them and returns burnt-out ones, and the draw
 * methods render fires and their masks.
 */
using XN;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Dungeon
{
    public static class Fires
    {
        public static XNPool<Fire> AllFires;

        static Texture2D fireTexture;
        static XNSprite mask;

        public static void Initialise(ContentManager content)
        {
            AllFires = new XNPool<Fire>(500);

            fireTexture = content.Load<Texture2D>("Area/fire");
            mask = new XNSprite(content.Load<Texture2D>("Area/lightmask"));
            mask.Scale = new Vector2(0.4f);
        }

        public static void Update(System.TimeSpan elapsed)
        {
            foreach (var f in AllFires.ActiveNodes)
            {
                f.Item.Update(elapsed);
                // Finished fires are only flagged inside the loop and returned after it, so the
                // active set is not changed while it is being enumerated.
                if (!f.Item.Active)
                    AllFires.FlagForReturn(f);
            }

            AllFires.ReturnAllFlagged();
        }

        public static void Add(int amount, System.TimeSpan minLifeTime, System.TimeSpan maxLifeTime, Vector2 position, float minAngle, float maxAngle, float minVelocity, float maxVelocity, Area area, Section section)
        {
            for (int i = 0; i < amount; i++)
            {
                // When the pool is empty, the rest of the request is skipped without error.
                if (AllFires.AvailableCount > 0)
                {
                    Fire f = AllFires.Get().Item;
                    f.Initialise(XNMath.Random.Next((int)minLifeTime.TotalMilliseconds, (int)maxLifeTime.TotalMilliseconds), fireTexture, position, XNMath.DirectionFromAngle(XNMath.RandomBetween(minAngle, maxAngle)), XNMath.RandomBetween(minVelocity, maxVelocity), area, section);
                }
            }
        }

        public static void Draw(System.TimeSpan elapsed, SpriteBatch batch)
        {
            foreach (var f in AllFires.ActiveNodes)
                f.Item.Draw(elapsed, batch);
        }

        public static void DrawMasks(SpriteBatch batch)
        {
            foreach (var f in AllFires.ActiveNodes)
            {
                mask.Position = f.Item.Position;
                // One mask sprite is moved and resized for every fire, to a third of that fire's
                // scale: a fire at scale 3 gets a mask of scale 1.
                mask.Scale = f.Item.Scale / 3;
                mask.Draw(batch);
            }
        }
    }
}
