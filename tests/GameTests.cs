using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyneRo.Tests
{
    /// <summary>
    /// Each test runs a Game1 as Program.Main does and plays it by a script: a component, updated by
    /// Game1's base.Update, steps the script once a frame, and the script presses keys by SDL's event queue.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// Colours read at pixel (790, 10) of the back buffer while the menu or the instructions
        /// image is on screen.
        /// </summary>
        static readonly Color MenuScreen = new Color(0, 0, 128), InstructionsScreen = new Color(128, 0, 0);

        // SDL as MonoGame loaded it (bundled on x64, Debian's on Arm): the queue that the running game polls.
        static GameTests() => NativeLibrary.SetDllImportResolver(typeof(GameTests).Assembly, (name, assembly, path) =>
            (IntPtr)typeof(Game).Assembly.GetType("Sdl").GetField("NativeLibrary").GetValue(null));

        /// <summary>
        /// Resolved by the static constructor to the SDL that MonoGame loaded, so pushed events
        /// reach the game's own queue.
        /// </summary>
        [DllImport("SDL2")]
        static extern int SDL_PushEvent(byte[] sdlEvent);

        /// <summary>
        /// Added to Game1's components, so its Update runs inside Game1.Update's base.Update, after
        /// that frame's game logic.
        /// </summary>
        public class Player : DrawableGameComponent
        {
            readonly Game1 game;
            readonly IEnumerator<int> steps;
            int frames, wait;
            public int LastY, LastScore, LastPlatCount;
            public Color Pixel;

            public Player(Game1 game, Func<Game1, Player, IEnumerable<int>> script) : base(game)
            {
                this.game = game;
                steps = script(game, this).GetEnumerator();
            }

            // How far the ball rose over the last frame, less the 100 px of each bounce, against its fall of 2 px.
            public int Lift => LastY + 2 - game.GetBounds().Y - 100 * (game.highscore - LastScore) / 25;

            public override void Update(GameTime gameTime)
            {
                // A bound on frames, so a script that never ends fails instead of hanging the run.
                if (++frames > 1500)
                    throw new TimeoutException("the script did not end");
                // The script yields how many frames to wait before it resumes; when it ends, the
                // game exits and Run returns.
                if (--wait <= 0)
                {
                    if (steps.MoveNext()) wait = steps.Current;
                    else game.Exit();
                }
                // Recorded after the step, so the next frame's Lift and comparisons measure one
                // frame of change.
                LastY = game.GetBounds().Y;
                LastScore = game.highscore;
                LastPlatCount = game.platCount;
            }

            public override void Draw(GameTime gameTime)
            {
                var data = new Color[1];
                // Read here, after Game1 has drawn this frame and before it is presented.
                GraphicsDevice.GetBackBufferData(new Rectangle(790, 10, 1, 1), data, 0, 1);
                Pixel = data[0];
            }
        }

        // Each game is kept, not disposed nor finalized: disposing a Game quits SDL and MonoGame's audio,
        // and neither starts again in the same process.
        static readonly List<Game1> games = new List<Game1>();

        static void Play(Func<Game1, Player, IEnumerable<int>> script)
        {
            Game1 game = new Game1();
            games.Add(game);
            game.IsFixedTimeStep = false; // each tick one Update and one Draw, as fast as they go
            game.Components.Add(new Player(game, script));
            // Blocks until the script ends or Escape is pressed; a failed assertion in the script
            // throws out of Update and so out of Run.
            game.Run();
        }

        // A key event as the keyboard sends it: SDL key codes, lower case for letters.
        static void Key(Keys key, bool down)
        {
            var sdlEvent = new byte[56];
            // Arrow keys take SDL's own codes. Letters become lower case, so Keys.A, 65, is sent
            // as 97.
            int code = key == Keys.Left ? 0x40000050 : key == Keys.Right ? 0x4000004F : key >= Keys.A && key <= Keys.Z ? (int)key + 32 : (int)key;
            // The event type, chosen by down, marks a press or a release; the state byte repeats
            // it.
            BitConverter.GetBytes(down ? 0x300 : 0x301).CopyTo(sdlEvent, 0);
            sdlEvent[12] = (byte)(down ? 1 : 0);
            BitConverter.GetBytes(code).CopyTo(sdlEvent, 20);
            SDL_PushEvent(sdlEvent);
        }

        // Enter, then the ball sweeps left and then right until it bounces, which it must on the first platform.
        static IEnumerable<int> ToFirstBounce(Game1 g)
        {
            Key(Keys.Enter, true);
            Key(Keys.Left, true);
            for (int i = 0; g.highscore == 0; i++)
            {
                // 40 frames at 10 px sweep 400 px, the width of the left half, before turning
                // right.
                if (i == 40) { Key(Keys.Left, false); Key(Keys.Right, true); }
                yield return 1;
            }
            // Enter stays down for the whole sweep; only its first press counts, so holding it
            // changes nothing.
            Key(Keys.Enter, false);
            Key(Keys.Left, false);
            Key(Keys.Right, false);
        }

        [Fact]
        public void StartShowsTheMenuWithNoPlatforms() => Play(Start);

        static IEnumerable<int> Start(Game1 g, Player p)
        {
            // Five frames on the menu; platforms are added only once past it.
            yield return 5;
            Assert.Equal(MenuScreen, p.Pixel);
            Assert.Equal(0, g.platCount);
        }

        [Fact]
        public void SpaceShowsTheInstructionsAndBHidesThem() => Play(Instructions);

        static IEnumerable<int> Instructions(Game1 g, Player p)
        {
            Key(Keys.Space, true);
            yield return 3;
            Assert.Equal(InstructionsScreen, p.Pixel);
            Key(Keys.Space, false);
            Key(Keys.B, true);
            yield return 3;
            Assert.Equal(MenuScreen, p.Pixel);
        }

        [Fact]
        public void EnterPlaysAndTopsPlatformsUpToFive() => Play(Enter);

        static IEnumerable<int> Enter(Game1 g, Player p)
        {
            Key(Keys.Enter, true);
            int most = 0;
            // Start adds at most one platform per frame, so 30 frames are ample to reach the cap
            // of five.
            for (int i = 0; i < 30; i++)
            {
                yield return 1;
                most = Math.Max(most, g.platCount);
            }
            Assert.NotEqual(MenuScreen, p.Pixel);
            Assert.Equal(5, most);
        }

        [Fact]
        public void ArrowsMoveTheBallWithinTheLeftHalf() => Play(Move);

        static IEnumerable<int> Move(Game1 g, Player p)
        {
            Key(Keys.Enter, true);
            Key(Keys.Right, true);
            // From a quarter width, 30 frames at 10 px cover 300 px, past the clamp at half the
            // width. ball.X + Width / 4 recovers cirPos.X.
            yield return 30;
            Rectangle ball = g.GetBounds();
            Assert.Equal(g.Window.ClientBounds.Width / 2, ball.X + ball.Width / 4);
            Key(Keys.Right, false);
            Key(Keys.Left, true);
            // 45 frames, 450 px, reach the left clamp at half the texture width.
            yield return 45;
            ball = g.GetBounds();
            Assert.Equal(ball.Width / 2, ball.X + ball.Width / 4);
        }

        [Fact]
        public void HeldAJumpsOnceUntilLanding() => Play(Jump);

        static IEnumerable<int> Jump(Game1 g, Player p)
        {
            Key(Keys.Enter, true);
            do yield return 1;
            while (g.GetBounds().Y != p.LastY || g.highscore != p.LastScore);
            Key(Keys.A, true);
            // The keyboard jump comes on the second held frame, so two frames pass before Lift
            // shows the 100 px.
            yield return 2;
            Assert.Equal(100, p.Lift);
            Key(Keys.A, false);
            yield return 1;
            Key(Keys.A, true);
            // jumped is still set because the ball has not landed, so a new press lifts nothing.
            yield return 2;
            Assert.Equal(0, p.Lift);
        }

        [Fact]
        public void BouncingOffAPlatformScoresAndPlaysBoom() => Play(Bounce);

        static IEnumerable<int> Bounce(Game1 g, Player p)
        {
            foreach (int frames in ToFirstBounce(g))
                yield return frames;
            int bounces = g.highscore / 25; // the ball, 100 px up, may touch the next platform in the same frame
            Assert.Equal(25 * bounces, g.highscore);
            Assert.Equal(0, p.Lift);
            Assert.Equal(Math.Min(p.LastPlatCount + 1, 5) - bounces, g.platCount); // topped up, then the ones touched removed
            var soundBank = (SoundBank)typeof(Game1).GetField("soundBank", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g);
            // IsInUse holds while the "boom" cue plays.
            Assert.True(soundBank.IsInUse);

            // A platform other than the first in the list bounces the ball too: the rest are moved out of its reach.
            while (g.platCount < 5)
                yield return 1;
            var platforms = (List<Platf>)typeof(Game1).GetField("pList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g);
            Rectangle ball = g.GetBounds();
            foreach (Platf platf in platforms)
                platf.platPos.X = 700;
            Platf second = platforms[1];
            // Placed on the ball's bounds, so it is hit in the next DoGameLogic, at index 1.
            second.platPos = new Vector2(ball.X, ball.Y);
            int score = g.highscore;
            yield return 1;
            Assert.Equal(score + 25, g.highscore);
            Assert.DoesNotContain(second, platforms);
        }

        [Fact]
        public void LandingAfterAJumpStartsOver() => Play(Land);

        static IEnumerable<int> Land(Game1 g, Player p)
        {
            foreach (int frames in ToFirstBounce(g))
                yield return frames;
            Key(Keys.A, true);
            yield return 2;
            Key(Keys.A, false);
            // The ball falls back to the bottom; landing after the jump clears score and platforms
            // in the same frame.
            while (g.highscore != 0)
                yield return 1;
            Assert.Equal(0, g.platCount);
            while (g.platCount < 5)
                yield return 1;
        }

        [Fact]
        public void EscapeEndsRun() => Play(Quit);

        static IEnumerable<int> Quit(Game1 g, Player p)
        {
            Key(Keys.Enter, true);
            yield return 10;
            Key(Keys.Escape, true);
            // Exit ends Run before this wait is over, so reaching the line below means Escape was
            // ignored.
            yield return 30;
            Assert.Fail("Escape did not end Run()");
        }

        [Fact]
        public void PlatformsStackAboveTheBallAndCollideOnlyOnOverlap() => Play(Platforms);

        static IEnumerable<int> Platforms(Game1 g, Player p)
        {
            // A 100x20 texture with ball Y 575 and platCount 2 gives Y 475 and X below 400 - 100.
            var texture = new Texture2D(g.GraphicsDevice, 100, 20);
            var platf = new Platf(ref texture, new Vector2(200, 575), 2, g.Window);
            Assert.Equal(475, platf.platPos.Y);
            Assert.InRange(platf.platPos.X, 0, g.Window.ClientBounds.Width / 2 - texture.Width - 1);
            // Spans X+90 to X+140 and rows 490 to 539, overlapping the platform's last 10 px and
            // its rows 490 to 494.
            Assert.True(platf.checkCollision(new Rectangle((int)platf.platPos.X + 90, 490, 50, 50)));
            // Starts at X+100, the platform's right edge, so the two only touch.
            Assert.False(platf.checkCollision(new Rectangle((int)platf.platPos.X + 100, 475, 50, 50)));
            yield break;
        }
    }
}
