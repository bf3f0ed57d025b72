/*
 * Runs the trapdoor minigame on a 9 by 5 board, where the player moves tile to tile putting out
 * fires while one to three enemies wander at random and speed up. Construction loads one player,
 * three enemies and 37 fires once, and Initialise(difficulty) resets them for each game. The board
 * layout lives in static arrays that the nested classes read directly. Update steps through a
 * slam, a countdown, play and a finish, HandleCollisions decides loss, fire counting and the
 * ability pickup, and Draw renders everything through a camera with an optional shake.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XN;

namespace Dungeon
{
    class TrapdoorGameScreen : XNScreen
    {
        TrapdoorPlayer player;
        List<TrapdoorEnemy> enemies;
        List<TrapdoorFire> fires;

        Texture2D tileTexture;
        Texture2D wallTexture;

        XNCamera2D camera;

        /// <summary>
        /// Static so the nested player and enemy classes, which hold no reference to the screen,
        /// can read the layout. It is indexed [column, row], with 1 for an open tile and 0 for a
        /// wall.
        /// </summary>
        protected static int[,] grid;
        /// <summary>
        /// Tile sprites matching grid; their positions are the world points every mover lerps
        /// between.
        /// </summary>
        protected static XNSprite[,] tiles;

        XNTextE countdownText;
        XNTextE firesRemainingText;
        XNTextE remainingText;
        XNTextE getText;

        TimeSpan startTime;
        TimeSpan countDownTime;

        /// <summary>
        /// Counts the player's extinguishes still needed. It starts at the number of open tiles and
        /// drops once per fire the player puts out, so a fire that relights counts again.
        /// </summary>
        int remaining;

        /// <summary>
        /// The phases run starting, then countdown, then play (no flag set), then finished. Success
        /// marks that the count has reached zero and the ability is waiting.
        /// </summary>
        bool starting;
        bool countdown;
        bool success;
        bool finished;

        SplashScreen splash;
        Texture2D failedTexture;

        Texture2D[] abilityTextures;
        XNSprite ability;
        int difficulty;

        SoundEffect countdownSound;
        SoundEffect extinguishSound;
        SoundEffect slamSound;

        /// <summary>
        /// While shake is set, Draw jitters the view by up to shakeAmount pixels on each axis until
        /// shakeTime runs out. startShake fires the slam shake once per game.
        /// </summary>
        bool shake;
        TimeSpan shakeTime;
        float shakeAmount;
        bool startShake;

        XNParticleSystem particles;

        public TrapdoorGameScreen(ContentManager content)
        {
            IsPopup = true;
            LoadContent(content);
        }

        void LoadContent(ContentManager content)
        {
            // These are reassigned for each screen instance, so the most recently constructed
            // screen owns the shared board.
            grid = new int[9, 5];
            tiles = new XNSprite[9, 5];

            for (int i = 0; i < 9; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    tiles[i, j] = new XNSprite();
                }
            }

            tileTexture = content.Load<Texture2D>("Trapdoor/tile");
            wallTexture = content.Load<Texture2D>("Trapdoor/wall");

            player = new TrapdoorPlayer(content);

            enemies = new List<TrapdoorEnemy>(3);
            for (int i = 0; i < 3; i++)
            {
                enemies.Add(new TrapdoorEnemy(content));
            }

            // One pooled fire per open tile: 45 tiles minus the 8 walls.
            fires = new List<TrapdoorFire>(37);
            for (int i = 0; i < 37; i++)
            {
                fires.Add(new TrapdoorFire(content));
            }

            camera = new XNCamera2D();
            camera.Zoom = 1;

            splash = new SplashScreen();
            failedTexture = content.Load<Texture2D>("Splash/failed");

            abilityTextures = new Texture2D[3];
            abilityTextures[0] = content.Load<Texture2D>("HUD/ability4");
            abilityTextures[1] = content.Load<Texture2D>("HUD/ability8");
            abilityTextures[2] = content.Load<Texture2D>("HUD/ability9");
            ability = new XNSprite();

            SpriteFont font = content.Load<SpriteFont>("Fonts/PixelSpriteFont");
            countdownText = new XNTextE(font, "", GlobalVariables.ScreenCentre, 0, new Vector2(5), Color.White, XNTextAlignment.Centered);
            firesRemainingText = new XNTextE(" Fires Remaining", new Vector2(700, 75), new Vector2(1), Color.White, XNTextAlignment.Centered);
            remainingText = new XNTextE("", new Vector2(450, 75), new Vector2(2), Color.Orange, XNTextAlignment.Centered);
            getText = new XNTextE("Get the ability!", new Vector2(GlobalVariables.ScreenCentre.X, 75), new Vector2(1.5f), Color.White, XNTextAlignment.Centered);

            countdownSound = content.Load<SoundEffect>("Sounds/countdown");
            extinguishSound = content.Load<SoundEffect>("Sounds/fire");
            slamSound = content.Load<SoundEffect>("Sounds/slam");

            particles = new ParticleTrapdoorBlood(content.Load<Texture2D>("Particles/trail"), 1);
        }

        /// <summary>
        /// Starts a new game on the 9 x 5 board: a wall on every odd tile of every odd row, a fire on each
        /// of the other 37 tiles, the player in the middle and one enemy per difficulty level in the corners.
        /// </summary>
        public void Initialise(int difficulty)
        {
            this.difficulty = difficulty;

            const float tileSize = 120;

            for (int x = 0; x < 9; x++)
            {
                for (int y = 0; y < 5; y++)
                {
                    // Walls sit where both column and row are odd, such as (1,1), (3,3) and (7,1).
                    grid[x, y] = (x % 2 == 1 && y % 2 == 1) ? 0 : 1;

                    tiles[x, y].Initialise(grid[x, y] == 1 ? tileTexture : wallTexture);
                    // Scales each sprite to span 120 pixels, whatever its texture width.
                    tiles[x, y].Scale = new Vector2(tileSize / tiles[x, y].Width);
                    // Centres the board on the screen's X and on Y 400. Column 0 sits 480 pixels
                    // left of centre, row 0 at Y 160 and row 4 at Y 640.
                    tiles[x, y].Position = new Vector2(GlobalVariables.ScreenCentre.X + (x - 4) * tileSize, 400 + (y - 2) * tileSize);
                }
            }

            camera.Position = GlobalVariables.ScreenCentre;

            player.Initialise(new Point(4, 2));

            Point[] corners = { new Point(0, 0), new Point(8, 4), new Point(8, 0) };
            // Difficulty sets how many enemies are live and also indexes abilityTextures below, so
            // it must be 1 to 3. Enemies beyond it are skipped in every loop.
            for (int i = 0; i < difficulty; i++)
            {
                enemies[i].Initialise(corners[i]);
            }

            int n = 0;
            for (int x = 0; x < 9; x++)
            {
                for (int y = 0; y < 5; y++)
                {
                    if (grid[x, y] == 1)
                    {
                        fires[n].Position = tiles[x, y].Position;
                        // A random start phase keeps the fires from pulsing in step.
                        fires[n].Reset(XNMath.RandomBetween(0, 1));
                        n++;
                    }
                }
            }
            // Lets extinguished fires relight; HandleCollisions turns this off once the count
            // reaches zero.
            TrapdoorFire.Respawn = true;

            remaining = n;
            remainingText.Text = remaining.ToString();
            countdownText.Text = "3";

            ability.Initialise(abilityTextures[difficulty - 1]);
            // The ability sits on the centre tile, where the player starts, and is drawn and
            // collectable only after success.
            ability.Position = tiles[4, 2].Position;
            ability.Colour = Color.White;
            getText.Colour = Color.White;

            particles.Clear();

            startTime = TimeSpan.Zero;
            // The 3 second countdown starts after the 1 second slam phase.
            countDownTime = TimeSpan.FromSeconds(3);

            starting = true;
            startShake = true;
            countdown = false;
            success = false;
            finished = false;
            shake = false;
        }

        /// <summary>
        /// The board slams in, a 3 second countdown runs, then the player puts out fires while the enemies
        /// chase; a second after the game is won or lost (and the failed splash is closed) the screen exits.
        /// The game stands still while the pause menu or the splash is over it.
        /// </summary>
        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            // coveredByOtherScreen is always passed as false. The game's halt while other screens
            // are over it comes from the IsActive check below.
            base.Update(gameTime, screenHasFocus, false);

            TimeSpan elapsed = gameTime.ElapsedGameTime;

            // The shake timer and particles update before the IsActive check, so the slam shake
            // and the loss burst still play out while the failed splash is up.
            if (shake)
            {
                shakeTime -= elapsed;
                if (shakeTime.TotalSeconds <= 0)
                {
                    shake = false;
                }
            }

            particles.Update(elapsed);

            if (!IsActive)
            {
                return;
            }

            // Fires pulse and count down to relight in every active phase, including the slam and
            // the countdown.
            foreach (TrapdoorFire fire in fires)
            {
                fire.Update(elapsed);
            }

            if (starting)
            {
                // Runs on the first active frame of a game only: a slam sound plus a 0.3 second,
                // 10 pixel shake.
                if (startShake)
                {
                    slamSound.Play();
                    shake = true;
                    shakeTime = TimeSpan.FromSeconds(0.3);
                    shakeAmount = 10;
                    startShake = false;
                }

                startTime += elapsed;
                if (startTime.TotalSeconds >= 1)
                {
                    starting = false;
                    countdown = true;
                    countdownSound.Play();
                }
            }
            else if (countdown)
            {
                // A second boundary is detected by comparing the whole second before and after the
                // subtraction. Going from 2.01 to 1.99 seconds changes the ceiling from 3 to 2, so
                // the text shows 2 and the beep plays. The 3 and its beep were set when the
                // countdown began.
                int second = (int)Math.Ceiling(countDownTime.TotalSeconds);
                countDownTime -= elapsed;

                // At zero the countdown ends with no further beep, and play begins on the next
                // frame.
                if (countDownTime.TotalSeconds <= 0)
                {
                    countdown = false;
                }
                else if ((int)Math.Ceiling(countDownTime.TotalSeconds) != second)
                {
                    countdownText.Text = ((int)Math.Ceiling(countDownTime.TotalSeconds)).ToString();
                    countdownSound.Play();
                }
            }
            else if (finished)
            {
                // startTime is reused here as the exit delay; it is reset to zero on the frame
                // finished becomes true.
                startTime += elapsed;
                if (startTime.TotalSeconds >= 1)
                {
                    ExitScreen();
                }
            }
            else
            {
                // The player and enemies move before collisions are checked, so the check sees
                // this frame's positions.
                player.Update(elapsed);

                for (int i = 0; i < difficulty; i++)
                {
                    enemies[i].Update(elapsed);
                }

                HandleCollisions();

                if (finished)
                {
                    startTime = TimeSpan.Zero;
                }
            }
        }

        /// <summary>
        /// An enemy touch ends the game and returns before any fire is handled that frame.
        /// Otherwise fires within 30 pixels go out, by an enemy without scoring and by the player
        /// with scoring. After the last scored fire, the player must reach the ability.
        /// </summary>
        void HandleCollisions()
        {
                for (int i = 0; i < difficulty; i++)
                {
                    TrapdoorEnemy enemy = enemies[i];
                    // The player's circle has radius 20 around its position; the enemy's circle
                    // comes from BoundingCircle.
                    if (XNMath.CirclesIntersect(player.CollisionCircle, enemy.BoundingCircle()))
                    {
                        enemy.Kill();

                        splash.Initialise(failedTexture, true);
                        ScreenManager.AddScreen(splash, ControllingPlayer);
                        finished = true;
                        particles.Add(player.Position, 0, MathHelper.TwoPi);
                        // Rumbles the controlling pad for 100 ms at full strength.
                        // ControllingPlayer must have a value here.
                        XNInput.Rumble(ControllingPlayer.Value, TimeSpan.FromMilliseconds(100), 1);
                        return;
                    }

                    foreach (TrapdoorFire fire in fires)
                    {
                        if (fire.Active)
                        {
                            // 30 pixels is a quarter of the 120 pixel tile spacing, so a mover
                            // reaches only the fire on the tile it is crossing. Fires put out by
                            // enemies relight after 3 seconds while Respawn is set.
                            if (Vector2.Distance(enemy.Position, fire.Position) < 30)
                            {
                                fire.Extinguish(false);
                            }
                        }
                    }
                }

            foreach (TrapdoorFire fire in fires)
            {
                if (fire.Active)
                {
                    if (Vector2.Distance(player.Position, fire.Position) < 30)
                    {
                        fire.Extinguish(true);
                        extinguishSound.Play(0.6f, 0f, 0f);

                        // Fires still lit when the count reaches zero can still be put out, and
                        // this guard keeps the count at zero instead of letting it go negative.
                        if (remaining > 0)
                        {
                            remaining -= 1;
                            if (remaining == 0)
                            {
                                success = true;
                                // Stops extinguished fires from relighting once the target is met;
                                // fires still burning stay lit.
                                TrapdoorFire.Respawn = false;
                            }
                            remainingText.Text = remaining.ToString();
                        }
                    }
                }
            }

            if (success)
            {
                // Touching the ability grants the pickup matching the difficulty and finishes the
                // game, which Update exits one second later.
                if (Vector2.Distance(player.Position, ability.Position) < 30)
                {
                    ability.Colour = Color.Transparent;
                    getText.Colour = Color.Transparent;
                    switch (difficulty)
                    {
                        case 1:
                            Player.PlayerOne.Collect(PickupType.Slash);
                            break;

                        case 2:
                            Player.PlayerOne.Collect(PickupType.Knives);
                            break;

                        case 3:
                            Player.PlayerOne.Collect(PickupType.Voodoo);
                            break;
                    }
                    finished = true;
                }
            }
        }

        public override void HandleInput(XNInput input)
        {
            // The stick and d-pad are read on every call, even before play. The chosen direction
            // is only stored and is acted on once play updates the player.
            player.HandleInput(input);

            PlayerIndex playerIndex;
            // Only player one's Start opens the pause menu, which is opened for the pad that
            // pressed it.
            if (input.IsNewButtonPress(Buttons.Start, Player.PlayerOne.PlayerIndex, out playerIndex))
            {
                ScreenManager.AddScreen(new PauseMenuScreen(), playerIndex);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Darkens the screens behind by the transition alpha, capped at 175.
            ScreenManager.FadeBackBufferToBlack((int)MathHelper.Min(TransitionAlpha, 175));

            SpriteBatch batch = ScreenManager.SpriteBatch;

            if (shake)
            {
                // A fresh offset between -shakeAmount and +shakeAmount is drawn each frame on X
                // and Y. It is applied after the camera transform, so the whole board jitters.
                Matrix shakeMatrix = Matrix.CreateTranslation(new Vector3(
                    (float)(XNMath.Random.NextDouble() * shakeAmount * 2 - shakeAmount),
                    (float)(XNMath.Random.NextDouble() * shakeAmount * 2 - shakeAmount),
                    0));

                batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone,
                    null, camera.GetTransformation(ScreenManager.GraphicsDevice) * shakeMatrix);
            }
            else
            {
                batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone,
                    null, camera.GetTransformation(ScreenManager.GraphicsDevice));
            }

            // With immediate sorting, draw order sets the layering: tiles, fires, ability,
            // enemies, player, HUD text, then the loss particles on top.
            for (int x = 0; x < 9; x++)
            {
                for (int y = 0; y < 5; y++)
                {
                    tiles[x, y].Draw(batch);
                }
            }

            foreach (TrapdoorFire fire in fires)
            {
                fire.Draw(gameTime.ElapsedGameTime, batch);
            }

            if (success)
            {
                ability.Draw(batch);
            }

            for (int i = 0; i < difficulty; i++)
            {
                enemies[i].Draw(gameTime.ElapsedGameTime, batch);
            }

            player.Draw(batch);

            // Only one HUD line shows at a time. The countdown number comes first, then the
            // ability prompt after success; otherwise the fire counter shows once the slam second
            // is over.
            if (countdown)
            {
                countdownText.Draw(batch);
            }
            else if (success)
            {
                getText.Draw(batch);
            }
            else if (!starting)
            {
                firesRemainingText.Draw(batch);
                remainingText.Draw(batch);
            }

            particles.Draw(batch);

            batch.End();
        }

        /// <summary>
        /// Moves the player one tile at a time, gliding between tile centres in the last direction
        /// the pad gave.
        /// </summary>
        class TrapdoorPlayer : XNSprite
        {
            Texture2D[] textures;

            Point gridPoint;
            Point lastGridPoint;

            Vector2 gridPosition;
            Vector2 destination;

            Point direction;
            Point previousDirection;

            float moveAmount;

            XNParticleSystem trail;

            public TrapdoorPlayer(ContentManager content)
            {
                textures = new Texture2D[4];
                for (int i = 0; i < 4; i++)
                {
                    textures[i] = content.Load<Texture2D>("Player/chestfront" + i);
                }

                trail = new ParticleTrapdoorTrail(content.Load<Texture2D>("Particles/trail"), 50);
            }

            public void Initialise(Point gridStart)
            {
                // The main player's chest upgrade level indexes the four loaded textures.
                base.Initialise(textures[(int)Player.PlayerOne.Chest.UpgradeLevel]);

                Position = tiles[gridStart.X, gridStart.Y].Position;
                Scale = new Vector2(3);

                // With gridPosition and destination both on the start tile and moveAmount at 0,
                // the player holds still for a third of a second before its first step.
                gridPosition = Position;
                lastGridPoint = new Point(-1, -1);
                gridPoint = gridStart;
                destination = Position;
                moveAmount = 0;

                trail.Clear();
            }

            public void HandleInput(XNInput input)
            {
                // Left is checked first, then right, up and down, so a diagonal resolves to its
                // horizontal part. Stick Y up maps to row -1 because rows grow down the screen.
                // With no input the last direction stays set, so the player keeps moving.
                GamePadState gamepad = input.CurrentGamePadStates[(int)Player.PlayerOne.PlayerIndex];

                if (gamepad.ThumbSticks.Left.X < -0.5f ||
                    gamepad.DPad.Left == ButtonState.Pressed)
                {
                    direction = new Point(-1, 0);
                }
                else if (gamepad.ThumbSticks.Left.X > 0.5f ||
                    gamepad.DPad.Right == ButtonState.Pressed)
                {
                    direction = new Point(1, 0);
                }
                else if (gamepad.ThumbSticks.Left.Y > 0.5f ||
                    gamepad.DPad.Up == ButtonState.Pressed)
                {
                    direction = new Point(0, -1);
                }
                else if (gamepad.ThumbSticks.Left.Y < -0.5f ||
                    gamepad.DPad.Down == ButtonState.Pressed)
                {
                    direction = new Point(0, 1);
                }
            }

            public void Update(TimeSpan elapsed)
            {
                // At 3 per second each tile takes a third of a second. While the player is
                // blocked, moveAmount keeps growing past 1, so a move starts on the first update
                // after a valid direction appears.
                moveAmount += 3 * (float)elapsed.TotalSeconds;
                Position = Vector2.Lerp(gridPosition, destination, moveAmount);

                if (moveAmount >= 1)
                {
                    // The next glide starts from the tile just reached. When standing still,
                    // gridPosition equals destination, so the position holds.
                    gridPosition = tiles[gridPoint.X, gridPoint.Y].Position;
                    Point nextPoint = new Point(gridPoint.X + direction.X, gridPoint.Y + direction.Y);

                    // A step off the board stops the player. A wall in the chosen direction falls
                    // back to the last direction taken. For example, moving right along row 0
                    // while pressing down at (1,0) meets the wall at (1,1), so the player
                    // continues to (2,0) and turns down there.
                    if (nextPoint.X >= 0 && nextPoint.X < 9 && nextPoint.Y >= 0 && nextPoint.Y < 5)
                    {
                        if (grid[nextPoint.X, nextPoint.Y] == 1)
                        {
                            // Only a move in the chosen direction updates previousDirection, so
                            // the fallback is always the last direction actually taken.
                            previousDirection = direction;

                            gridPoint = nextPoint;
                            lastGridPoint = nextPoint;
                            destination = tiles[gridPoint.X, gridPoint.Y].Position;
                            moveAmount = 0;
                        }
                        else
                        {
                            nextPoint = new Point(gridPoint.X + previousDirection.X, gridPoint.Y + previousDirection.Y);
                            if (nextPoint.X >= 0 && nextPoint.X < 9 && nextPoint.Y >= 0 && nextPoint.Y < 5)
                            {
                                if (grid[nextPoint.X, nextPoint.Y] == 1)
                                {
                                    gridPoint = nextPoint;
                                    lastGridPoint = nextPoint;
                                    destination = tiles[gridPoint.X, gridPoint.Y].Position;
                                    moveAmount = 0;
                                }
                            }
                        }
                    }
                }

                // Adds a trail particle every frame, navy fading to white.
                trail.Add(Position, Color.Navy, Color.White);
                trail.Update(elapsed);
            }

            public override void Draw(SpriteBatch batch)
            {
                trail.Draw(batch);
                base.Draw(batch);
            }

            public Circle CollisionCircle
            {
                get
                {
                    return new Circle(Position, 20);
                }
            }
        }

        /// <summary>
        /// Wanders the open tiles at random without turning straight back, speeding up the longer a
        /// game lasts.
        /// </summary>
        class TrapdoorEnemy : XNAnimatedSprite
        {
            public bool Dead;

            Point gridPoint;
            Point lastGridPoint;

            Vector2 gridPosition;
            Vector2 destination;

            /// <summary>
            /// Reused at each step to hold the candidate tiles.
            /// </summary>
            List<Point> free;

            float moveAmount;
            float speed;

            XNParticleSystem trail;

            public TrapdoorEnemy(ContentManager content)
            {
                CurrentAnimation.Initialise(content.Load<Texture2D>("Trapdoor/enemy"), new Vector2(46, 40),
                    "idle", 0.1f, XNAnimationFrameDirection.RIGHT, true);
                Scale = new Vector2(1.2f);

                trail = new ParticleTrapdoorTrail(content.Load<Texture2D>("Particles/trail"), 50);
                free = new List<Point>(4);
            }

            public void Initialise(Point gridStart)
            {
                Position = tiles[gridStart.X, gridStart.Y].Position;
                Scale = new Vector2(3);

                gridPosition = Position;
                lastGridPoint = new Point(-1, -1);
                gridPoint = gridStart;
                // The first target is chosen immediately while lastGridPoint is -1,-1, so any open
                // neighbour of the corner can be picked.
                gridPoint = NextGridPoint();
                destination = tiles[gridPoint.X, gridPoint.Y].Position;
                moveAmount = 0;
                // Starts at half a tile per second, which is two seconds per tile.
                speed = 0.5f;
                Dead = false;

                trail.Clear();
            }

            public void Update(TimeSpan elapsed)
            {
                moveAmount += speed * (float)elapsed.TotalSeconds;
                Position = Vector2.Lerp(gridPosition, destination, moveAmount);

                if (moveAmount >= 1)
                {
                    // lastGridPoint is updated only after NextGridPoint runs, so the exclusion
                    // uses the tile the enemy left to reach the current one. On the first arrival
                    // it is still -1,-1, and the enemy may turn back toward its corner.
                    Point lastPoint = gridPoint;
                    gridPosition = tiles[gridPoint.X, gridPoint.Y].Position;
                    gridPoint = NextGridPoint();
                    lastGridPoint = lastPoint;
                    destination = tiles[gridPoint.X, gridPoint.Y].Position;
                    moveAmount = 0f;
                }

                // Raising the origin's Y by 3 texture pixels on frames 0 and 1 draws the sprite
                // higher on those frames, which makes it bob.
                if (AnimationController.FrameIndex == 0 || AnimationController.FrameIndex == 1)
                {
                    CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X, CurrentAnimation.Texture.Height / 2 + 3);
                }
                else
                {
                    CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X, CurrentAnimation.Texture.Height / 2);
                }

                // Speed grows by 0.05 tiles per second every second, capped at 3, so starting from
                // 0.5 it hits the cap after 50 seconds.
                speed = MathHelper.Min(speed + (0.05f * (float)elapsed.TotalSeconds), 3);

                trail.Add(Position, Color.Red, Color.White);
                trail.Update(elapsed);
            }

            /// <summary>
            /// Gathers the open neighbours above, below, left and right that lie on the board and
            /// are not lastGridPoint, then picks one uniformly. Every open tile on this board has
            /// at least two open neighbours, so excluding one still leaves a choice.
            /// </summary>
            private Point NextGridPoint()
            {
                Point to = new Point();
                free.Clear();
                if (gridPoint.Y - 1 >= 0)
                {
                    if (grid[gridPoint.X, gridPoint.Y - 1] == 1)
                    {
                        to.X = gridPoint.X;
                        to.Y = gridPoint.Y - 1;
                        if (to != lastGridPoint)
                        {
                            free.Add(to);
                        }
                    }
                }

                if (gridPoint.Y + 1 <= 4)
                {
                    if (grid[gridPoint.X, gridPoint.Y + 1] == 1)
                    {
                        to.X = gridPoint.X;
                        to.Y = gridPoint.Y + 1;
                        if (to != lastGridPoint)
                        {
                            free.Add(to);
                        }
                    }
                }

                if (gridPoint.X - 1 >= 0)
                {
                    if (grid[gridPoint.X - 1, gridPoint.Y] == 1)
                    {
                        to.X = gridPoint.X - 1;
                        to.Y = gridPoint.Y;
                        if (to != lastGridPoint)
                        {
                            free.Add(to);
                        }
                    }
                }

                if (gridPoint.X + 1 <= 8)
                {
                    if (grid[gridPoint.X + 1, gridPoint.Y] == 1)
                    {
                        to.X = gridPoint.X + 1;
                        to.Y = gridPoint.Y;
                        if (to != lastGridPoint)
                        {
                            free.Add(to);
                        }
                    }
                }

                to = free[XNMath.Random.Next(free.Count)];
                return to;
            }

            public void Kill()
            {
                Dead = true;
            }

            public override void Draw(TimeSpan elapsed, SpriteBatch batch)
            {
                trail.Draw(batch);
                base.Draw(elapsed, batch);
            }
        }

        /// <summary>
        /// A pooled fire that pulses in size, bursts into particles when put out, and relights
        /// after 3 seconds while the shared Respawn flag is set.
        /// </summary>
        class TrapdoorFire : XNAnimatedSprite
        {
            float pulsateDirection;
            float pulsateAmount;

            XNParticleSystem particles;

            public bool Active;
            TimeSpan respawnTime;
            /// <summary>
            /// Shared by every fire; the screen sets it for each game and clears it on success.
            /// </summary>
            public static bool Respawn;

            public TrapdoorFire(ContentManager content)
            {
                CurrentAnimation.Initialise(content.Load<Texture2D>("Area/fire"), new Vector2(9, 14),
                        "idle", XNMath.RandomBetween(0.1f, 0.2f), XNAnimationFrameDirection.RIGHT, true);

                particles = new ParticleTrapdoorBlood(content.Load<Texture2D>("Particles/trail"), 1);
            }

            public void Reset(float pulseStart)
            {
                pulsateDirection = 1;
                pulsateAmount = pulseStart;
                // Uses a linear scale from 4 to 5 until the first Update switches to the smoothed
                // curve.
                Scale = new Vector2(4 + pulsateAmount);
                particles.Clear();
                Active = true;
                respawnTime = TimeSpan.Zero;
            }

            public void Update(TimeSpan elapsed)
            {
                if (!Active && Respawn)
                {
                    respawnTime += elapsed;
                    if (respawnTime.TotalSeconds >= 3)
                    {
                        Active = true;
                        respawnTime = TimeSpan.Zero;
                    }
                }

                // pulsateAmount bounces between 0 and 1 at 2 per second, half a second each way.
                // SmoothStep turns it into a scale from 4 to 5 that eases at both ends.
                pulsateAmount += pulsateDirection * 2 * (float)elapsed.TotalSeconds;
                if (pulsateAmount <= 0)
                {
                    pulsateAmount = 0;
                    pulsateDirection = 1;
                }
                else if (pulsateAmount >= 1)
                {
                    pulsateAmount = 1;
                    pulsateDirection = -1;
                }

                Scale = new Vector2(MathHelper.SmoothStep(4, 5, pulsateAmount));

                particles.Update(elapsed);
            }

            /// <summary>
            /// A player's extinguish bursts yellow to red; an enemy's bursts black.
            /// </summary>
            public void Extinguish(bool byPlayer)
            {
                Active = false;
                if (byPlayer)
                {
                    particles.Add(Position, Color.Yellow, Color.Red, 0, MathHelper.TwoPi, 1, 2);
                    return;
                }

                particles.Add(Position, Color.Black, Color.Black, 0, MathHelper.TwoPi, 1, 2);
            }

            public override void Draw(TimeSpan elapsed, SpriteBatch batch)
            {
                if (Active)
                {
                    base.Draw(elapsed, batch);
                }

                // Particles are drawn even when the fire is out, so the extinguish burst stays
                // visible.
                particles.Draw(batch);
            }
        }
    }
}
