using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using XN;

namespace Dungeon
{
    /// <summary>
    /// A static helper class for managing individual gib object
    /// </summary>
    public static class Gibs
    {
        public static XNPool<Gib> AllGibs;

        private static List<Texture2D> redGibTextures;
        private static List<Texture2D> greenGibTextures;
        private static List<Texture2D> purpleGibTextures;

        /// <summary>
        /// Initialises the pool and loads all of the required textures
        /// </summary>
        /// <param name="content"></param>
        public static void Initialise(ContentManager content)
        {
            // The pool holds at most 1000 gibs; Add reclaims active ones rather than growing it.
            AllGibs = new XNPool<Gib>(1000);

            redGibTextures = new List<Texture2D>();
            greenGibTextures = new List<Texture2D>();
            purpleGibTextures = new List<Texture2D>();

            // Runs for i = 1 to 4, so each colour loads four textures, e.g. "Gibs/Red/red1" to
            // "Gibs/Red/red4".
            for (int i = 1; i < 5; i++)
            {
                redGibTextures.Add(content.Load<Texture2D>("Gibs/Red/red" + i));
                greenGibTextures.Add(content.Load<Texture2D>("Gibs/Green/green" + i));
                purpleGibTextures.Add(content.Load<Texture2D>("Gibs/Purple/purple" + i));
            }
        }


        /// <summary>
        /// Loop through the pool updating active objects
        /// </summary>
        /// <param name="elapsed"></param>
        public static void Update(TimeSpan elapsed)
        {
            foreach (XNPool<Gib>.Node node in AllGibs.ActiveNodes)
            {
                node.Item.Update(elapsed);
            }
        }

        /// <summary>
        /// Kick off each gib to fly away from a certain position, each with some random values
        /// </summary>
        /// <param name="type">The way the gib is colored up (NPC is red, monster is green)</param>
        /// <param name="amount">The number of gibs to spawn</param>
        /// <param name="position">The position from which to spurt from</param>
        /// <param name="minAngle">Minimum angle of fling</param>
        /// <param name="maxAngle">Maximum angle of fling</param>
        /// <param name="minScale">Minimum scale of the new gib</param>
        /// <param name="maxScale">Maximum scale of the new gib</param>
        public static void Add(GibType type, Color colour, int amount, Vector2 position, float minAngle, float maxAngle, float minScale, float maxScale, Area area, Section section)
        {
            for (int i = 0; i < amount; i++)
            {
                if (AllGibs.AvailableCount > 0)
                {
                    Gib gib = AllGibs.Get().Item;
                    // Any type other than Red or Green falls through to the purple textures.
                    if (type == GibType.Red)
                    {
                        // Next(Count) gives an index from 0 to Count - 1, so each gib gets a
                        // random texture of its colour.
                        gib.Initialise(redGibTextures[XNMath.Random.Next(redGibTextures.Count)], colour, position, minAngle, maxAngle, minScale, maxScale, area, section);
                    }
                    else if (type == GibType.Green)
                    {
                        gib.Initialise(greenGibTextures[XNMath.Random.Next(greenGibTextures.Count)], colour, position, minAngle, maxAngle, minScale, maxScale, area, section);
                    }
                    else
                    {
                        gib.Initialise(purpleGibTextures[XNMath.Random.Next(purpleGibTextures.Count)], colour, position, minAngle, maxAngle, minScale, maxScale, area, section);
                    }
                }
                else
                {
                    // The pool is full, so exactly as many active gibs are reclaimed as are still
                    // to be spawned.
                    for (int j = 0; j < amount - i; j++)
                    {
                        AllGibs.FlagForReturn(AllGibs.ActiveNodes[j]);
                    }
                    // The loop above only flags nodes; they go back to the pool here, after all
                    // flags are set.
                    AllGibs.ReturnAllFlagged();
                    // Spawns the rest with the freed nodes. For example, amount 10 with the pool
                    // full at i = 4 frees 6 nodes and spawns 6 here.
                    Add(type, colour, amount - i, position, minAngle, maxAngle, minScale, maxScale, area, section);
                    // The recursive call has spawned the remainder, so this loop must not
                    // continue.
                    break;
                }
            }
        }

        /// <summary>
        /// Loop through the pool drawing each active item
        /// </summary>
        /// <param name="batch"></param>
        public static void Draw(SpriteBatch batch)
        {
            foreach (XNPool<Gib>.Node node in AllGibs.ActiveNodes)
            {
                node.Item.Draw(batch);
            }
        }
    }
}
