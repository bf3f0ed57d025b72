/*
 * Builds floor tiles for an area. The static Initialise loads a table of texture lists indexed by
 * environment and surface type. Each instance Initialise picks its surface, takes a random texture
 * from the matching list, starts its animation and turns itself a random quarter turn. The static
 * Initialise must run first, because instance initialisation reads the shared table.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XN;
using XNMath = XN.XNMath;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace Dungeon
{
    /// <summary>
    /// Represents a section of the area in the level. Uses a bilocation suitable for graphics
    /// and objects as the game uses a bilocation of four sections per each graphical section
    /// that would confuse people. Sections have surface types; normal for walkable areas,
    /// dust for walkable slightly dirty areas, water for unwalkable areas and doorways for
    /// which a passing player can switch between sections.
    /// </summary>
    public class Section : XNAnimatedSprite
    {
        /// <summary>
        /// Holds the surface actually chosen, which differs from the argument when SurfaceType.Any
        /// is passed.
        /// </summary>
        public SurfaceType Surface;
        public Point GridPosition;

        static List<Texture2D>[,] textures;

        public static void Initialise(ContentManager content)
        {
            // The first index is the environment (five values) and the second is the surface type
            // (four values). Every environment and surface value cast below must stay within these
            // bounds.
            textures = new List<Texture2D>[5, 4];
            for (int z=0;z<textures.GetLength(0);z++)
            {
                for (int x = 0; x < textures.GetLength(1); x++)
                {
                    // Each cell gets an empty list before the loads below, so Add never meets a
                    // null entry.
                    textures[z, x] = new List<Texture2D>();
                }
            }

            // Dungeon normal floor has four texture variants, and every other cell gets exactly
            // one. So all 20 cells hold at least one texture for the random pick in the instance
            // Initialise.
            textures[(int)Area.AreaEnvironment.Dungeon, (int)SurfaceType.Normal].Add(content.Load<Texture2D>("Area/Environment0/normal0"));
            textures[(int)Area.AreaEnvironment.Dungeon, (int)SurfaceType.Normal].Add(content.Load<Texture2D>("Area/Environment0/normal1"));
            textures[(int)Area.AreaEnvironment.Dungeon, (int)SurfaceType.Normal].Add(content.Load<Texture2D>("Area/Environment0/normal2"));
            textures[(int)Area.AreaEnvironment.Dungeon, (int)SurfaceType.Normal].Add(content.Load<Texture2D>("Area/Environment0/normal3"));
            textures[(int)Area.AreaEnvironment.Dungeon, (int)SurfaceType.Dust].Add(content.Load<Texture2D>("Area/Environment0/dust0"));
            textures[(int)Area.AreaEnvironment.Dungeon, (int)SurfaceType.Water].Add(content.Load<Texture2D>("Area/Environment0/water0"));
            textures[(int)Area.AreaEnvironment.Dungeon, (int)SurfaceType.Doorway].Add(content.Load<Texture2D>("Area/Environment0/doorway0"));
            textures[(int)Area.AreaEnvironment.Chambers, (int)SurfaceType.Normal].Add(content.Load<Texture2D>("Area/Environment1/normal0"));
            textures[(int)Area.AreaEnvironment.Chambers, (int)SurfaceType.Dust].Add(content.Load<Texture2D>("Area/Environment1/dust0"));
            textures[(int)Area.AreaEnvironment.Chambers, (int)SurfaceType.Water].Add(content.Load<Texture2D>("Area/Environment1/water0"));
            textures[(int)Area.AreaEnvironment.Chambers, (int)SurfaceType.Doorway].Add(content.Load<Texture2D>("Area/Environment1/doorway0"));
            textures[(int)Area.AreaEnvironment.Underground, (int)SurfaceType.Normal].Add(content.Load<Texture2D>("Area/Environment2/normal0"));
            textures[(int)Area.AreaEnvironment.Underground, (int)SurfaceType.Dust].Add(content.Load<Texture2D>("Area/Environment2/dust0"));
            textures[(int)Area.AreaEnvironment.Underground, (int)SurfaceType.Water].Add(content.Load<Texture2D>("Area/Environment2/water0"));
            textures[(int)Area.AreaEnvironment.Underground, (int)SurfaceType.Doorway].Add(content.Load<Texture2D>("Area/Environment2/doorway0"));
            textures[(int)Area.AreaEnvironment.Temple, (int)SurfaceType.Normal].Add(content.Load<Texture2D>("Area/Environment3/normal0"));
            textures[(int)Area.AreaEnvironment.Temple, (int)SurfaceType.Dust].Add(content.Load<Texture2D>("Area/Environment3/dust0"));
            textures[(int)Area.AreaEnvironment.Temple, (int)SurfaceType.Water].Add(content.Load<Texture2D>("Area/Environment3/water0"));
            textures[(int)Area.AreaEnvironment.Temple, (int)SurfaceType.Doorway].Add(content.Load<Texture2D>("Area/Environment3/doorway0"));
            textures[(int)Area.AreaEnvironment.Infested, (int)SurfaceType.Normal].Add(content.Load<Texture2D>("Area/Environment4/normal0"));
            textures[(int)Area.AreaEnvironment.Infested, (int)SurfaceType.Dust].Add(content.Load<Texture2D>("Area/Environment4/dust0"));
            textures[(int)Area.AreaEnvironment.Infested, (int)SurfaceType.Water].Add(content.Load<Texture2D>("Area/Environment4/water0"));
            textures[(int)Area.AreaEnvironment.Infested, (int)SurfaceType.Doorway].Add(content.Load<Texture2D>("Area/Environment4/doorway0"));
        }
        public void Initialise(Area.AreaEnvironment environment, SurfaceType surface, Point gridPosition)
        {
            if (surface == SurfaceType.Any)
            {
                // Any is resolved at random to the surface type with value 0 or 1, so Any itself
                // is never used as a table index.
                this.Surface = (SurfaceType)XNMath.Random.Next(2);
            }
            else
            {
                this.Surface = surface;
            }
            this.GridPosition = gridPosition;

            List<Texture2D> material = textures[(int)environment,(int)Surface];

            // Next(material.Count) picks an index from 0 to Count minus 1, so for Dungeon normal
            // floor any of the four variants can appear. Animation frames are cut as 64 by 64.
            this.CurrentAnimation.Initialise(material[XNMath.Random.Next(material.Count)], new Vector2(64, 64), "floor", 0.5f, XNAnimationFrameDirection.RIGHT, true);
            // A 64-pixel frame drawn at a scale of 2.5 covers 160 pixels.
            this.Scale = new Vector2(2.5f);

            this.AnimationController.Play(true);

            // Next(4) gives 0 to 3, so the tile is turned by 0, 90, 180 or 270 degrees.
            this.Rotation = MathHelper.PiOver2 * XNMath.Random.Next(4);
        }
    }
}
