/*
 * A title sequence that types five lines onto a black screen one character at a time with a typing
 * sound, waits a second after each line, then loads the press-start menu. Update advances a line
 * index and a character count over the strings array. HandleInput only sets a skip flag that
 * Update reads. After the second line, a red correction is overlaid on the rewritten second line.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using EasyStorage;

using XN;

namespace Dungeon
{
    /// <summary>
    /// The intro screen
    /// </summary>
    class IntroScreen : XNScreen
    {
        #region Fields and Properties

        ContentManager content;

        Texture2D background;
        XNTextE[] text;
        XNTextE correction;
        bool drawCorrection;

        /// <summary>
        /// Text still to be typed. line indexes both this and text, and length is how many
        /// characters of the current line are shown.
        /// </summary>
        string[] strings;
        int line;
        TimeSpan newCharTime;
        int length;

        /// <summary>
        /// Once set it stays set, so the rest of the intro types one character per update without
        /// sound.
        /// </summary>
        bool skip;

        SoundEffect typeSound;

        #endregion

        public IntroScreen()
        {
            TransitionOnTime=TimeSpan.FromSeconds(0.2f);
            TransitionOffTime=TimeSpan.FromSeconds(0.2f);
        }

        public override void Initialise()
        {
            base.Initialise();
        }

        public override void LoadContent()
        {
            content=ScreenManager.Game.Content;

            background=content.Load<Texture2D>("blank");
            text=new XNTextE[5];
            strings=new string[5];

            for(int i=0; i<5; i++)
            {
                text[i]=new XNTextE("");
                // Lines are stacked 80 pixels apart starting at y = 200, at the horizontal centre
                // of the viewport.
                text[i].Position=new Vector2(ScreenManager.GraphicsDevice.Viewport.Width/2, 200+i*80);
            }

            strings[0]="WELCOME TO THE DUNGEON";
            strings[1]="THOSE LUCKY FEW THAT ARE CHOSEN";
            strings[2]="FACE GREAT RICHES";
            strings[3]="AND GREAT PERILS";
            strings[4]="GOOD LUCK!";

            correction=new XNTextE("UN");
            correction.Position=new Vector2(text[1].Position.X-240, text[1].Position.Y);

            typeSound=content.Load<SoundEffect>("Sounds/type");

            base.LoadContent();
        }

        public override void HandleInput(XNInput input)
        {
            PlayerIndex index;

            if(input.IsNewButtonPress(Buttons.A, ControllingPlayer, out index) || input.IsNewButtonPress(Buttons.Start, ControllingPlayer, out index))
            {
                // Skipping is only allowed once the first line has finished.
                if(line>0) skip=true;
            }
        }

        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            // The real covered flag is ignored and false is passed on to the base update.
            base.Update(gameTime, screenHasFocus, false);

            if(ScreenState==XNScreenState.Active)
            {
                //write
                newCharTime+=gameTime.ElapsedGameTime;

                if(length==strings[line].Length)
                {
                    // Because && binds tighter than ||, a finished line advances after one second,
                    // or at once when skipping on any line but the last, so GOOD LUCK! always
                    // stays up for a full second.
                    if(newCharTime.TotalSeconds>=1.0f || skip && line<4)
                    {
                        line++;
                        length=0;

                        // When the second line is done, it is rewritten with extra spaces and the
                        // red correction starts being drawn beside it.
                        if(line==2)
                        {
                            drawCorrection=true;
                            text[1].Text="THOSE    LUCKY FEW THAT ARE CHOSEN";
                        }

                        if(line==5)
                        {
                            // Restores full music volume and resets the game's elapsed time before
                            // handing over to the loading screen.
                            XNMusic.Instance.Volume=1.0f;
                            ScreenManager.Game.ResetElapsedTime();

                            LoadingScreen.Load(ScreenManager, null, new PressStartMenuScreen());
                        }
                    }
                }

                else
                {
                    // Types one character every 50 ms, or one per update when skipping.
                    // newCharTime resets after each character, so the one-second wait at the end
                    // of a line counts from its last character.
                    if(newCharTime.Milliseconds>=50 || skip)
                    {
                        length++;
                        text[line].Text=strings[line].Substring(0, length);
                        newCharTime=TimeSpan.Zero;

                        if(!skip) typeSound.Play(0.5f, -0.5f, 0.0f);
                    }
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch batch=ScreenManager.SpriteBatch;
            Viewport view=ScreenManager.GraphicsDevice.Viewport;
            Rectangle full=new Rectangle(0, 0, view.Width, view.Height);

            byte fade=TransitionAlpha;
            // Clamping to the range 0 to 0 makes this always 0, so the background is drawn black.
            byte colour=(byte)MathHelper.Clamp(fade, 0, 0);

            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
            batch.Draw(background, full, new Color(colour, colour, colour));

            if(drawCorrection)
            {
                // The correction fades with the transition in red, while the lines fade from black
                // to white.
                correction.Colour=new Color((int)TransitionAlpha, 0, 0, TransitionAlpha);
                correction.Draw(batch);
            }

            for(int i=0; i<5; i++)
            {
                text[i].Colour=new Color(fade, fade, fade);
                text[i].Draw(batch);
            }

            batch.End();
        }
    }
}
