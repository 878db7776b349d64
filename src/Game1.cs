/*
 * Runs a small platform-jumping game. Update reads keyboard and gamepad input, leaves the title
 * screen, toggles an instructions overlay, then moves a circle sideways, applies jumps and a
 * constant downward drift, and clamps it inside the left half of the window. Platf objects are
 * spawned above the circle until five exist, and touching one removes it, lifts the circle and
 * adds to the score. Game1 keeps pList and platCount in step, and landing on the bottom edge after
 * a jump clears the score and every platform. Draw paints the title screen or the play field, then
 * the instructions image on top when it is open.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace CyneRo
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        #region Variable Declaration

        /// <summary>
        /// Horizontal pixels moved per frame while an arrow key is held; it also scales the left
        /// thumbstick's X value, so a full tilt moves the same 10 pixels.
        /// </summary>
        private const float cirSpeed = 10.0f;
        /// <summary>
        /// Pixels added to the circle's Y every playing frame; there is no velocity, so the fall
        /// speed stays constant.
        /// </summary>
        private const float gravity = 2.0f;


        /// <summary>
        /// Points added for each platform touched in DoGameLogic.
        /// </summary>
        private const int regPt = 25;
        private const int spcPt = 100;

        private const int MAX_PLATF = 1;

        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;

        /// <summary>
        /// Score shown on screen; it goes back to 0 when the circle lands on the bottom edge after
        /// a jump.
        /// </summary>
        public int highscore = 0;
        /// <summary>
        /// Start, DoGameLogic and reset change this together with pList, and loops index pList up
        /// to it, so it must equal pList.Count.
        /// </summary>
        public int platCount = 0;
        private float timeSoFar = 0.0F;


        private SpriteFont gameFont;

        private Texture2D cirTexture;
        private Texture2D platTexture;
        private Texture2D mainTexture;
        private Texture2D animBgTexture;
        private Texture2D menuTexture;
        private Texture2D menu2Texture;

        /// <summary>
        /// Until Enter or Start is pressed, Update skips all movement and Draw shows only the title
        /// image.
        /// </summary>
        private bool pastMenu = false;
        private bool instMenu = false;

        private Vector2 cirPos;
        /// <summary>
        /// Centre of the circle texture, used in Draw so cirPos marks the circle's centre rather
        /// than its top-left corner.
        /// </summary>
        private Vector2 origin;

        /// <summary>
        /// Allows one jump until the circle next reaches the bottom edge, where CheckBounds clears
        /// it.
        /// </summary>
        private Boolean jumped = false;
        private List<Platf> pList = new List<Platf>();

        private AudioEngine audioEngine;
        private SoundBank soundBank;
        private WaveBank waveBank;

        private Cue EngineSound = null;

        /// <summary>
        /// Previous frame's keyboard state, compared with state to detect keys that went down this
        /// frame.
        /// </summary>
        private KeyboardState oldstate;
        KeyboardState state;

        #endregion

        #region Constructor and Setups

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            graphics.PreferredBackBufferWidth = 800;
            graphics.PreferredBackBufferHeight = 600;

        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(this.GraphicsDevice);

            Services.AddService(typeof(SpriteBatch), spriteBatch);

            cirTexture = Content.Load<Texture2D>("images\\circle"); // circle
            platTexture = Content.Load<Texture2D>("images\\platform"); //platforms
            mainTexture = Content.Load<Texture2D>("images\\main"); //bg
            menuTexture = Content.Load<Texture2D>("images\\Menu"); //bg
            menu2Texture = Content.Load<Texture2D>("images\\Instructions"); //bg
            gameFont = Content.Load<SpriteFont>("Font\\SpriteFont1");

            // XACT project files are loaded by path rather than through the content pipeline; the
            // sound bank supplies the "boom" cue played on platform hits.
            audioEngine = new AudioEngine(@"Content\Audio\audio.xgs");
            soundBank = new SoundBank(audioEngine, @"Content\Audio\Sound Bank.xsb");
            waveBank = new WaveBank(audioEngine, @"Content\Audio\Wave Bank.xwb");

            origin.X = cirTexture.Width / 2;
            origin.Y = cirTexture.Height / 2;

            // The circle starts a quarter of the way across at the very bottom; the first
            // CheckBounds call raises it by half the texture height.
            cirPos = new Vector2((base.Window.ClientBounds.Width / 4), (base.Window.ClientBounds.Height));

        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        #endregion
        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        #region Update
        protected override void Update(GameTime gameTime)
        {
            GamePadState gamePadState = GamePad.GetState(PlayerIndex.One);
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Escape))
                this.Exit();

            timeSoFar += (float)gameTime.ElapsedGameTime.TotalSeconds;



            state = Keyboard.GetState();

            if (gamePadState.Buttons.Start == ButtonState.Pressed || state.IsKeyDown(Keys.Enter))
            {
                // Enter counts only on the frame it goes down, while gamepad Start counts on every
                // frame it is held. Nothing in this class sets pastMenu back to false.
                if (state.IsKeyDown(Keys.Enter) && !oldstate.IsKeyDown(Keys.Enter))
                {
                    pastMenu = true;
                }
                if (gamePadState.IsButtonDown(Buttons.Start))
                {
                    pastMenu = true;
                }
            }
            if (gamePadState.Buttons.Back == ButtonState.Pressed || state.IsKeyDown(Keys.Space))
            {
                if (state.IsKeyDown(Keys.Space) && !oldstate.IsKeyDown(Keys.Space))
                {
                    instMenu = true;
                }
                if (gamePadState.IsButtonDown(Buttons.Back))
                {
                    instMenu = true;
                }
            }

            if (gamePadState.IsButtonDown(Buttons.B) || state.IsKeyDown(Keys.B))
            {
                instMenu = false;
            }

            if (pastMenu)
            {
                if (state.IsKeyDown(Keys.Left))
                {
                    cirPos.X -= cirSpeed;
                }
                if (state.IsKeyDown(Keys.Right))
                {
                    cirPos.X += cirSpeed;
                }

                // The keyboard jump fires only when A is down in both this frame and the previous
                // one, so a single-frame tap does nothing. The gamepad A button below needs no
                // previous state.
                if (state.IsKeyDown(Keys.A))
                {
                    if (oldstate.IsKeyDown(Keys.A))
                    {
                        if (jumped != true)
                            cirPos.Y -= 100;
                        jumped = true;
                    }
                }
                if (gamePadState.IsButtonDown(Buttons.A))
                {
                    if (jumped != true)
                        cirPos.Y -= 100;
                    jumped = true;
                }

                cirPos.X += gamePadState.ThumbSticks.Left.X * cirSpeed;

                // Order matters. Platforms are topped up at the circle's current height,
                // collisions may lift it, gravity then pulls it 2 pixels down, and CheckBounds
                // clamps last so the ground test sees the final position.
                Start();
                DoGameLogic();

                cirPos.Y += gravity;

                CheckBounds();
            }
            // This must run after every input check so the next frame's edge tests compare against
            // this frame.
            oldstate = state;
            base.Update(gameTime);
        }

        /// <summary>
        /// Keeps the circle's centre at least half its texture size from the left and top edges, no
        /// further right than the window's horizontal middle, and at least half its height above
        /// the bottom. Clamping Y exactly to the bottom limit is what makes the equality test true.
        /// Reaching that limit after a jump zeroes the score, clears jumped and removes all
        /// platforms; reaching it without a jump changes nothing.
        /// </summary>
        private void CheckBounds()
        {
            if (cirPos.X < (cirTexture.Width / 2))
                cirPos.X = cirTexture.Width / 2;
            if (cirPos.X > (base.Window.ClientBounds.Width / 2))
                cirPos.X = (base.Window.ClientBounds.Width / 2);
            if (cirPos.Y < (cirTexture.Height / 2))
                cirPos.Y = (cirTexture.Height / 2);
            if (cirPos.Y > (base.Window.ClientBounds.Height - (cirTexture.Height / 2)))
                cirPos.Y = (base.Window.ClientBounds.Height - (cirTexture.Height / 2));
            if (cirPos.Y == (base.Window.ClientBounds.Height - (cirTexture.Height / 2)))
            {
                if (jumped == true)
                {
                    highscore = 0;
                    jumped = false;
                    reset();
                }
            }
        }

        /// <summary>
        /// Adds at most one platform per call while fewer than five exist, so after removals the
        /// set refills over later frames. With the circle at Y 580, the first five are placed at
        /// 580, 530, 480, 430 and 380.
        /// </summary>
        private void Start()
        {
            if(platCount< 5)
            {
                pList.Add(new Platf(ref platTexture, cirPos, platCount, Window));
                platCount++;
            }
        }

        /// <summary>
        /// Shifts the hit box a quarter texture width left and a quarter height down from the
        /// centre, at full texture size. For a 40-pixel circle at (100, 300), it is the rectangle
        /// at (90, 310), sized 40 by 40.
        /// </summary>
        public Rectangle GetBounds()
        {
            return new Rectangle((int)cirPos.X - (cirTexture.Width / 4),
                (int)cirPos.Y + (cirTexture.Height / 4),
                cirTexture.Width, cirTexture.Height);
        }

        /// <summary>
        /// A hit lifts the circle 100 pixels, so the hit box is rebuilt for every platform and one
        /// frame can clear several stacked platforms.
        /// </summary>
        private void DoGameLogic()
        {
            bool intersects = false;
            for (int i = 0; i < platCount; i++)
            {
                Rectangle cirBounds = GetBounds();
                intersects = pList[i].checkCollision(cirBounds);
                if (intersects == true)
                {
                    cirPos.Y -= 100;
                    pList.Remove(pList[i]);
                    highscore += regPt;
                    soundBank.PlayCue("boom");
                    // Stepping both the count and i back keeps the loop on the item that slid into
                    // the removed slot and ends it at the new last index.
                    platCount--;
                    i--;
                }
            }
        }

        /// <summary>
        /// Removes entries from the front one at a time, stepping i back after each removal, so
        /// with every entry non-null both the list and platCount end at zero.
        /// </summary>
        public void reset()
        {
            for (int i = 0; i < platCount; i++)
            {
                if (pList[i] != null)
                {
                    pList.RemoveAt(i);
                    i--;
                    platCount--;
                }
            }
        }
        #endregion
        #region Draw
        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            this.GraphicsDevice.Clear(Color.CornflowerBlue);

            if (!pastMenu)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(menuTexture, new Vector2(0, 0), null, Color.White);
                spriteBatch.End();
            }
            else
            {
                spriteBatch.Begin();
                spriteBatch.Draw(mainTexture, new Vector2(0, 0), null, Color.LimeGreen);

                foreach (Platf platf in pList)
                {
                    // Platforms are drawn from their top-left corner, matching the rectangle that
                    // checkCollision tests.
                    spriteBatch.Draw(platTexture, platf.platPos, null,
                        Color.WhiteSmoke, 0, new Vector2(0, 0), 1.0f, SpriteEffects.None, 1.0f);
                }


                spriteBatch.Draw(cirTexture, cirPos, null,
                    Color.White, 0, origin, 1.0f, SpriteEffects.None, 1.0f);
                // The score sits two thirds across the window, inside the right half that
                // CheckBounds keeps the circle out of.
                spriteBatch.DrawString(gameFont, "High Score: " + highscore.ToString(),
                    new Vector2((2 * this.Window.ClientBounds.Width / 3), (this.Window.ClientBounds.Height / 3)), Color.White);
                spriteBatch.End();
            }
            // Drawn in its own batch after either screen so the instructions image covers whatever
            // is beneath it.
            if (instMenu)
            {

                spriteBatch.Begin();
                spriteBatch.Draw(menu2Texture, new Vector2(0, 0), null, Color.White);
                spriteBatch.End();
            }
            base.Draw(gameTime);
        }
        #endregion
    }

    /// <summary>
    /// Holds one platform's texture and its top-left position, which is chosen once at
    /// construction, and tests overlap with the circle's hit box.
    /// </summary>
    public class Platf
    {
        protected Texture2D texture;
        public Vector2 platPos;
        protected GameWindow Window;

        protected Random random;
        protected int platSpeed = 4;

        public Platf(ref Texture2D platTexture, Vector2 cirPos, int platCount, GameWindow window)
        {
            texture = platTexture;
            Window = window;

            platPos = new Vector2();

            random = new Random(this.GetHashCode());
           
            PutInStartPosition(cirPos, platCount);
        }


        /// <summary>
        /// X is a random value from 0 up to, but not including, half the window width minus the
        /// texture width, which keeps the whole platform in the left half. For an 800-wide window
        /// and a 100-wide texture, X falls in 0 to 299. Y is cirPos.Y minus 50 for each platform
        /// already counted.
        /// </summary>
        public void PutInStartPosition(Vector2 cirPos, int platCount)
        {
            this.platPos.X = random.Next(((Window.ClientBounds.Width)/2) - texture.Width);
            this.platPos.Y = cirPos.Y - (50 * platCount);
        }


        /// <summary>
        /// DoGameLogic passes the circle's rectangle from GetBounds; a true result there removes
        /// this platform.
        /// </summary>
        public bool checkCollision(Rectangle rect)
        {
            Rectangle platRect = new
                Rectangle((int)platPos.X, (int)platPos.Y,
                    texture.Width, texture.Height);

            return platRect.Intersects(rect);
        }

    }
}
