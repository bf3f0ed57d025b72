using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XN
{
    /// <summary>
    /// A background of sprites laid end to end that scrolls across the viewport. The first sprite starts
    /// centred on the viewport and the others queue behind it; when wrapping, a sprite that has scrolled
    /// wholly out of the viewport goes round to the back of the queue, so the layer never runs out.
    /// </summary>
    public class XNScrollingLayer
    {
        /// <summary>The way the sprites move.</summary>
        public enum ScrollDirection
        {
            Left,
            Right,
            Up,
            Down
        }

        Viewport viewport;
        List<XNSprite> sprites;
        Vector2 direction;
        bool wrap;
        float distance;

        public XNScrollingLayer(Viewport viewport)
        {
            this.viewport = viewport;
            sprites = new List<XNSprite>();
        }

        /// <summary>
        /// Adds a sprite stretched to the viewport's size.
        /// </summary>
        public void AddSprite(XNSprite sprite)
        {
            AddSprite(sprite, true, true);
        }

        public void AddSprite(XNSprite sprite, bool fitWidth)
        {
            AddSprite(sprite, fitWidth, true);
        }

        /// <summary>
        /// Adds a sprite, stretched to the viewport's width and/or height, or kept at its own size.
        /// </summary>
        public void AddSprite(XNSprite sprite, bool fitWidth, bool fitHeight)
        {
            if (fitWidth)
                sprite.Scale.X = viewport.Width / (float)sprite.texture.Width;
            if (fitHeight)
                sprite.Scale.Y = viewport.Height / (float)sprite.texture.Height;
            sprites.Add(sprite);
        }

        /// <summary>
        /// Lays the sprites out to scroll the given way, the first centred on the viewport.
        /// </summary>
        public void Initialise(ScrollDirection scrollDirection, bool wrap)
        {
            switch (scrollDirection)
            {
                case ScrollDirection.Left:
                    direction = -Vector2.UnitX;
                    break;
                case ScrollDirection.Right:
                    direction = Vector2.UnitX;
                    break;
                case ScrollDirection.Up:
                    direction = -Vector2.UnitY;
                    break;
                default:
                    direction = Vector2.UnitY;
                    break;
            }

            this.wrap = wrap;
            distance = 0f;

            float behind = 0f;
            for (int i = 0; i < sprites.Count; i++)
            {
                float size = Size(sprites[i]);
                sprites[i].Position = Centre - direction * (i == 0 ? 0f : behind + size / 2f);
                behind += i == 0 ? size / 2f : size;
            }
        }

        /// <summary>
        /// Scrolls the sprites on at speed pixels a second, stopping once maxDistance pixels have been
        /// scrolled (a negative maxDistance never stops).
        /// </summary>
        public void Update(GameTime gameTime, float speed, float maxDistance)
        {
            float move = speed * (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (maxDistance >= 0f)
                move = MathHelper.Min(move, maxDistance - distance);
            distance += move;

            foreach (XNSprite sprite in sprites)
                sprite.Position += direction * move;

            if (!wrap)
                return;

            float edge = (Math.Abs(direction.X) * viewport.Width + Math.Abs(direction.Y) * viewport.Height) / 2f;
            foreach (XNSprite sprite in sprites)
            {
                float size = Size(sprite);
                float along = Along(sprite);
                if (along - size / 2f >= edge)
                {
                    float back = float.MaxValue;
                    foreach (XNSprite other in sprites)
                        back = MathHelper.Min(back, Along(other) - Size(other) / 2f);
                    sprite.Position += direction * (back - size / 2f - along);
                }
            }
        }

        public void Draw(SpriteBatch batch)
        {
            foreach (XNSprite sprite in sprites)
                sprite.Draw(batch);
        }

        Vector2 Centre
        {
            get { return new Vector2(viewport.Width / 2f, viewport.Height / 2f); }
        }

        /// <summary>How far the sprite's centre is past the viewport's centre, the way the layer scrolls.</summary>
        float Along(XNSprite sprite)
        {
            return Vector2.Dot(sprite.Position - Centre, direction);
        }

        /// <summary>The sprite's size the way the layer scrolls.</summary>
        float Size(XNSprite sprite)
        {
            return Math.Abs(direction.X) * sprite.Width + Math.Abs(direction.Y) * sprite.Height;
        }
    }
}
