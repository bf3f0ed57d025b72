using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace XN
{
    /// <summary>
    /// A radial menu: the root node's children sit in a ring around the point it is shown at, the first
    /// at the top and the others clockwise. The left stick points at one, A selects it (its SelectedDelegate
    /// is called) and hides the menu; B hides it. Hiding calls HiddenDelegate.
    /// </summary>
    public class XNPieMenu
    {
        #region Fields

        const float Radius = 120f;
        const float OpenSeconds = 0.15f;
        const float StickThreshold = 0.5f;

        public SimpleDelegate HiddenDelegate;
        public XNPieMenuNode RootNode;

        Vector2 position;
        bool visible;
        int selected;
        float open;

        #endregion

        #region Public Methods

        /// <summary>Opens the menu around position, with nothing chosen.</summary>
        public void Show(Vector2 position)
        {
            this.position = position;
            visible = true;
            selected = -1;
            open = 0;
        }

        public void Update(GameTime gameTime)
        {
            if (visible)
                open = MathHelper.Min(open + (float)gameTime.ElapsedGameTime.TotalSeconds / OpenSeconds, 1);
        }

        public void HandleInput(XNInput input, PlayerIndex player)
        {
            if (!visible)
                return;

            int count = RootNode.Children.Count;
            Vector2 stick = input.CurrentGamePadStates[(int)player].ThumbSticks.Left;

            // The stick's y is up, the screen's down
            if (count > 0 && stick.Length() > StickThreshold)
            {
                float step = MathHelper.TwoPi / count;
                float angle = XNMath.AngleFromDirection(new Vector2(stick.X, -stick.Y));
                selected = (int)((angle + step / 2) / step) % count;
            }

            PlayerIndex index;
            if (selected >= 0 && input.IsNewButtonPress(Buttons.A, player, out index))
            {
                XNPieMenuNode node = RootNode.Children[selected];
                if (node.SelectedDelegate != null)
                    node.SelectedDelegate(node);

                Hide();
            }
            else if (input.IsNewButtonPress(Buttons.B, player, out index))
            {
                Hide();
            }
        }

        /// <summary>Draws the ring of choices with its own Begin and End, the chosen one highlighted.</summary>
        public void Draw(SpriteBatch batch, SpriteFont font)
        {
            if (!visible)
                return;

            int count = RootNode.Children.Count;

            batch.Begin();

            for (int i = 0; i < count; i++)
            {
                string text = RootNode.Children[i].Text;
                Vector2 at = position + XNMath.DirectionFromAngle(i * MathHelper.TwoPi / count) * Radius * open;
                Color colour = i == selected ? Color.Yellow : Color.White;
                float scale = i == selected ? 1f : 0.8f;

                batch.DrawString(font, text, at, colour * open, 0, font.MeasureString(text) / 2, scale, SpriteEffects.None, 0);
            }

            batch.End();
        }

        #endregion

        void Hide()
        {
            visible = false;

            if (HiddenDelegate != null)
                HiddenDelegate(this);
        }
    }

    /// <summary>A choice of an XNPieMenu: its text, what selecting it does, and its own choices.</summary>
    public class XNPieMenuNode
    {
        public string Text;
        public SimpleDelegate SelectedDelegate;
        public List<XNPieMenuNode> Children = new List<XNPieMenuNode>();

        public XNPieMenuNode(string text)
        {
            Text = text;
        }
    }
}
