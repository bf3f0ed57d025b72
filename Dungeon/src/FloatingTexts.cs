/*
 * Shows short text labels that rise, stretch or bounce and then vanish, drawn from a shared pool
 * of 500 reusable FloatingText objects. Add takes a free object, sets its starting scale for the
 * chosen style and returns it, or returns null when none are free. Update advances every active
 * text and returns those marked Finished, and Draw renders the active ones. Initialise must run
 * first to create the pool.
 */
using System;
using System.Linq;
using XN;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Dungeon
{
    public class FloatingTexts
    {
        // The current active texts.
        public static XNPool<FloatingText> AllTexts;

        public class FloatingText : XNTextE
        {
            public FloatingTextStyle style;
            TimeSpan delay;
            Color startColour;
            float amount;
            float colourAmount;
            public bool Finished;

            /// <summary>
            /// Every field is reset here because pooled objects are reused and would otherwise keep
            /// the previous text's delay, fade progress and bounce offset.
            /// </summary>
            public void Initialise(string text, Vector2 position, float rotation, Vector2 scale, Color colour, XNTextAlignment alignment, FloatingTextStyle style)
            {
                this.style = style;
                delay = TimeSpan.Zero;
                base.Initialise(text, position, rotation, scale, colour, alignment);
                amount = -10;
                startColour = colour;
                colourAmount = 0;
                Finished = false;
            }

            public void Update(TimeSpan elapsed)
            {
                switch (style)
                {
                    case FloatingTextStyle.None:
                        // None style rises 25 px per second; after 0.6 s it fades, with
                        // colourAmount growing 5 per second, so alpha reaches 0 about 0.2 s later
                        // and the text finishes.
                        Position = new Vector2(Position.X, Position.Y - (25 * (float)elapsed.TotalSeconds));
                        delay += elapsed;
                        if (delay.TotalSeconds >= 0.6f)
                        {
                            Colour = Color.Lerp(startColour, Color.Transparent, colourAmount);
                            colourAmount += 5 * (float)elapsed.TotalSeconds;
                            if (Colour.A == 0)
                                Finished = true;
                        }
                        break;
                    case FloatingTextStyle.Expand:
                        Position = new Vector2(Position.X, Position.Y - (10 * (float)elapsed.TotalSeconds));
                        // Expand style rises 10 px per second while its scale grows 3 per second
                        // across and 10 per second up from the flattened height Add gives it; the
                        // fade starts after 0.2 s and lasts about a third of a second.
                        Scale = new Vector2(Scale.X + (3 * (float)elapsed.TotalSeconds), Scale.Y + (10 * (float)elapsed.TotalSeconds));
                        delay += elapsed;
                        if (delay.TotalSeconds >= 0.2f)
                        {
                            Colour = Color.Lerp(startColour, Color.Transparent, colourAmount);
                            colourAmount += 3 * (float)elapsed.TotalSeconds;
                            if (Colour.A == 0)
                                Finished = true;
                        }
                        break;
                    case FloatingTextStyle.Bounce:
                        // Bounce style moves the text by amount each update, with amount rising
                        // from -10 by 0.1 per millisecond up to 5, so the text goes up and then
                        // down; e.g. a 16 ms frame takes amount to -8.4 and lifts the text 8.4 px.
                        // Once amount holds at 5, the text stops and finishes 0.5 s later without
                        // fading.
                        amount = MathHelper.Min(amount + elapsed.Milliseconds * 0.1f,5);
                        if (amount == 5)
                        {
                            delay += elapsed;
                            if (delay.TotalSeconds >= 0.5)
                                Finished = true;
                        }
                        else
                            Position = new Vector2(Position.X, Position.Y + amount);
                        break;
                }
            }
        }

        public FloatingTexts()
        {
        }

        public static void Initialise()
        {
            AllTexts = new XNPool<FloatingText>(500);
        }

        public static void Update(TimeSpan elapsed)
        {
            foreach (var node in AllTexts.ActiveNodes)
            {
                node.Item.Update(elapsed);
                if (node.Item.Finished)
                    AllTexts.FlagForReturn(node);
            }

            AllTexts.ReturnAllFlagged();
        }

        public static FloatingText Add(Vector2 position, float scale, Color colour, string text, FloatingTextStyle style)
        {
            if (AllTexts.AvailableCount > 0)
            {
                FloatingText ft = AllTexts.Get().Item;
                switch (style)
                {
                    case FloatingTextStyle.None:
                        ft.Initialise(text, position, 0f, new Vector2(scale), colour, XNTextAlignment.Centered, style);
                        break;
                    case FloatingTextStyle.Expand:
                        // Expand starts at a tenth of the requested height and is stretched in
                        // Update.
                        ft.Initialise(text, position, 0f, new Vector2(scale, scale * 0.1f), colour, XNTextAlignment.Centered, style);
                        break;
                    case FloatingTextStyle.Bounce:
                        ft.Initialise(text, position, 0f, new Vector2(scale), colour, XNTextAlignment.Centered, style);
                        break;
                }
                return ft;
            }

            return null;
        }

        public static void Draw(SpriteBatch batch)
        {
            foreach (var node in AllTexts.ActiveNodes)
                node.Item.Draw(batch);
        }
    }
}
