using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using XN;

namespace Dungeon
{
    /// <summary>
    /// This screen is used to announce something to the player, e.g. 
    /// when someone levels up.
    /// </summary>
    public class MessageScreen : XNScreen
    {
        #region Declarations

        private string s1;
        private string s2;

        XNTextE text1;
        XNTextE text2;

        bool announce;

        TimeSpan time;

        float amount;
        float colourAmount;

        Vector2 p1;
        Vector2 p2;
        Vector2 p3;
        Vector2 p4;

        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        public MessageScreen()
        {      
            this.IsPopup = true;

            text1 = new XNTextE();
            text2 = new XNTextE();
        }
        

        /// <summary>
        /// Initialise (called at start).
        /// </summary>
        public override void Initialise()
        {
            p1 = new Vector2(-400.0f, ScreenManager.SafeArea.Center.Y - 50.0f);
            p2 = new Vector2(1680.0f, ScreenManager.SafeArea.Center.Y);
            p3 = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y - 50.0f);
            p4 = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y);
            text1.Initialise(s1, p1, 0.0f, Vector2.One, Color.White, XNTextAlignment.Centered);
            text2.Initialise(s2, p2, 0.0f, Vector2.One, Color.White, XNTextAlignment.Centered);

            announce = true;

            amount = 0.0f;
            colourAmount = 0.0f;
            time = TimeSpan.Zero;
        }


        /// <summary>
        /// Passing our variables in.
        /// </summary>
        public void Initialise(string s1, string s2)
        {
            this.s1 = s1;
            this.s2 = s2;
        }        


        /// <summary>
        /// Update.
        /// </summary>
        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, screenHasFocus, coveredByOtherScreen);    

            if (announce)
            {
                amount += 1.5f * (float)gameTime.ElapsedGameTime.TotalSeconds;
                text1.Position = Vector2.SmoothStep(p1, p3, amount);
                text2.Position = Vector2.SmoothStep(p2, p4, amount);

                if (amount >= 1.0f)
                    announce = false;
            }

            else
            {                
                time += gameTime.ElapsedGameTime;

                if (time.TotalSeconds >= 1.5f)
                {
                    Vector4 tempVec1 = text1.Colour.ToVector4();
                    Vector4 tempVec2 = text2.Colour.ToVector4();
                    tempVec1.W = MathHelper.Max(tempVec1.W - 5.0f * (float)gameTime.ElapsedGameTime.TotalSeconds, 0.0f);
                    tempVec2.W = MathHelper.Max(tempVec2.W - 5.0f * (float)gameTime.ElapsedGameTime.TotalSeconds, 0.0f);
                    text1.Colour = new Color(tempVec1);
                    text2.Colour = new Color(tempVec2);
                    text1.Position = new Vector2(text1.Position.X, text1.Position.Y - (100.0f * (float)gameTime.ElapsedGameTime.TotalSeconds));
                    text2.Position = new Vector2(text2.Position.X, text2.Position.Y + (100.0f * (float)gameTime.ElapsedGameTime.TotalSeconds));

                    if (text1.Colour.A == 0)
                    {
                        ExitScreen();
                    }
                }
            }
        }


        /// <summary>
        /// Draw.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null);
            text1.Draw(spriteBatch);
            text2.Draw(spriteBatch);
            spriteBatch.End();
        }

        #endregion
    }
}
