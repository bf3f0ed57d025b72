/*
 * Spawns and runs dropped treasure pieces from a fixed pool of 500 TreasureItem objects.
 * Initialise must run before any other call, because it creates the pool and loads the texture
 * lists for each rarity. For each piece, Add picks a rarity and a random texture, takes a free
 * pool node and passes the values to TreasureItem.Initialise. UpdateAll and DrawAll then visit
 * only the pool's active nodes each frame.
 */
using System;
using System.Collections.Generic;

#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XN;

#endregion

namespace Dungeon
{
    public static class Treasure
    {
        #region Private Fields

        /// <summary>
        /// Sprite sheets for each rarity, filled once by Initialise; Add indexes them at random, so
        /// each list must hold at least one texture.
        /// </summary>
        private static List<Texture2D> normalTextures;
        private static List<Texture2D> rareTextures;
        private static List<Texture2D> ultraTextures;

        #endregion

        #region Public Fields

        /// <summary>
        /// Shared pool of every treasure piece; its capacity caps how many pieces can be out at
        /// once.
        /// </summary>
        public static XNPool<TreasureItem> AllTreasure;

        #endregion

        #region Public Methods

        /// <summary>
        /// Calling this again replaces the pool, so any pieces that were active are dropped along
        /// with the old pool.
        /// </summary>
        public static void Initialise(ContentManager content)
        {
            AllTreasure = new XNPool<TreasureItem>(500);

            normalTextures = new List<Texture2D>();
            rareTextures = new List<Texture2D>();
            ultraTextures = new List<Texture2D>();
            normalTextures.Add(content.Load<Texture2D>("Area/Treasure/n1"));
            rareTextures.Add(content.Load<Texture2D>("Area/Treasure/r1"));
            rareTextures.Add(content.Load<Texture2D>("Area/Treasure/r2"));
            rareTextures.Add(content.Load<Texture2D>("Area/Treasure/r3"));
            ultraTextures.Add(content.Load<Texture2D>("Area/Treasure/u1"));
            ultraTextures.Add(content.Load<Texture2D>("Area/Treasure/u2"));
            ultraTextures.Add(content.Load<Texture2D>("Area/Treasure/u3"));
        }

        public static void UpdateAll(TimeSpan elapsed)
        {
            foreach (XNPool<TreasureItem>.Node node in AllTreasure.ActiveNodes)
            {
                node.Item.Update(elapsed);
            }
        }

        /// <summary>
        /// Spawns amount pieces at position, each flung at an angle between minAngle and maxAngle;
        /// passing ItemRarity.Any rolls a rarity separately for each piece.
        /// </summary>
        public static void Add(TreasureItem.ItemRarity rarity, int amount, Vector2 position, float minAngle, float maxAngle, Area area, Section section)
        {
            // Nothing spawns unless the player has a chest, whatever amount is asked for.
            if (Player.PlayerOne.HasChest)
            {
                for (int i = 0; i < amount; i++)
                {
                    Texture2D texture = null;

                    TreasureItem.ItemRarity thisRarity;
                    if (rarity == TreasureItem.ItemRarity.Any)
                    {
                        // Next(1000) gives 0 to 999, so 990 values are Normal (99%), 990 to 998
                        // are Rare (9 in 1000) and only 999 is Ultra (1 in 1000).
                        int randomSelect = XNMath.Random.Next(1000);
                        if (randomSelect < 990)
                        {
                            thisRarity = TreasureItem.ItemRarity.Normal;
                        }
                        else if (randomSelect < 999)
                        {
                            thisRarity = TreasureItem.ItemRarity.Rare;
                        }
                        else
                        {
                            thisRarity = TreasureItem.ItemRarity.Ultra;
                        }
                    }
                    else
                        thisRarity = rarity;

                    // By now thisRarity is never Any, so one of these cases always sets the
                    // texture.
                    switch (thisRarity)
                    {
                        case TreasureItem.ItemRarity.Normal:
                            texture = normalTextures[XNMath.Random.Next(normalTextures.Count)];
                            break;
                        case TreasureItem.ItemRarity.Rare:
                            texture = rareTextures[XNMath.Random.Next(rareTextures.Count)];
                            break;
                        case TreasureItem.ItemRarity.Ultra:
                            texture = ultraTextures[XNMath.Random.Next(ultraTextures.Count)];
                            break;
                    }

                    // When the pool is empty the piece is skipped rather than spawned, so a large
                    // amount can yield fewer pieces.
                    if (AllTreasure.AvailableCount > 0)
                    {
                        TreasureItem newTreasure = AllTreasure.Get().Item;
                        newTreasure.Initialise(texture, position, minAngle, maxAngle, thisRarity, area, section);
                    }
                }
            }
        }

        /// <summary>
        /// Draws only the active nodes, in pool order.
        /// </summary>
        public static void DrawAll(TimeSpan elapsed, SpriteBatch batch)
        {
            foreach (XNPool<TreasureItem>.Node node in AllTreasure.ActiveNodes)
            {
                node.Item.Draw(elapsed, batch);
            }
        }

        #endregion
    }
}
