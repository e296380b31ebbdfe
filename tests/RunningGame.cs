using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ChessGame = global::Chess.Chess;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ChessTests
{
	/// <summary>All the tests play in one game: more than a few GL contexts in one process crash Mesa's llvmpipe.</summary>
	[Xunit.CollectionDefinition("Chess")]
	public class ChessCollection : Xunit.ICollectionFixture<RunningGame> { }

	/// <summary>
	/// The real Chess game in its own window (under Xvfb), run on its own thread. Tests read and set
	/// its private state and call its private methods by reflection, on the game's thread between two
	/// frames, and give it input in the display with xdotool.
	/// </summary>
	public sealed class RunningGame : IDisposable
	{
		readonly ConcurrentQueue<Action> frameActions = new ConcurrentQueue<Action>();
		readonly StringWriter console = new StringWriter();
		readonly TextWriter standardOutput = Console.Out;
		readonly Thread thread;
		readonly Dictionary<FieldInfo, object> startValues = new Dictionary<FieldInfo, object>();
		ChessGame game;

		public RunningGame()
		{
			// Set before the game starts so that everything it prints goes into this writer;
			// Printed reads it on the game's thread so the read never overlaps a write.
			Console.SetOut(console);
			ManualResetEventSlim running = new ManualResetEventSlim();
			Exception failure = null;
			thread = new Thread(() =>
			{
				try
				{
					game = new ChessGame();
					game.Components.Add(new FramePump(game, frameActions, running));
					game.Run();
					game.Dispose();
				}
				catch (Exception e)
				{
					failure = e;
					running.Set();
				}
			});
			thread.Start();
			// running is set by the first frame, or by a failure, so a failed start is reported at
			// once and not after the full 60 seconds.
			if (!running.Wait(TimeSpan.FromSeconds(60)) || failure != null)
				throw new InvalidOperationException("The game did not start.", failure);

			// the game's own values as they are at the start, but for the board and models that Initialize makes
			foreach (FieldInfo field in typeof(ChessGame).GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
			{
				// Only value types and strings are copied, since their values can be put back
				// without sharing an object with a later game.
				if (field.FieldType.IsValueType || field.FieldType == typeof(string))
					startValues[field] = Do(g => field.GetValue(g));
			}

			// with no window manager, the keys go to the window under the pointer
			Point(Do(g => g.Window.ClientBounds.Center));
		}

		/// <summary>Starts a new game in the window, as the game starts one: from its start values and Initialize.</summary>
		public void NewGame() => Do(g =>
		{
			foreach (KeyValuePair<FieldInfo, object> start in startValues)
				start.Key.SetValue(g, start.Value);
			// These lists get new empty instances, because reference fields are not in the start
			// values.
			foreach (string list in new[] { "availableMoves", "Fights" })
				Field(list).SetValue(g, Activator.CreateInstance(Field(list).FieldType));
			// Cleared here so that Printed shows only what this game prints.
			console.GetStringBuilder().Clear();
			return Call<object>("Initialize");
		});

		/// <summary>Runs f on the game's thread between two frames.</summary>
		public T Do<T>(Func<ChessGame, T> f)
		{
			T result = default;
			Exception failure = null;
			ManualResetEventSlim done = new ManualResetEventSlim();
			frameActions.Enqueue(() =>
			{
				// Caught here so the game loop keeps running and the exception is thrown again on
				// the test's thread.
				try { result = f(game); }
				catch (Exception e) { failure = e; }
				done.Set();
			});
			if (!done.Wait(TimeSpan.FromSeconds(30)))
				throw new TimeoutException("The game stopped running frames.");
			if (failure != null)
				throw new InvalidOperationException("Failed on the game's thread.", failure);
			return result;
		}

		public T Get<T>(string field) => Do(g => (T)Field(field).GetValue(g));

		public void Set(string field, object value) => Do(g => { Field(field).SetValue(g, value); return 0; });

		/// <summary>Calls a private method of the game; on the game's thread, from within Do.</summary>
		public T Call<T>(string method, params object[] args) =>
			(T)typeof(ChessGame).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, args);

		static FieldInfo Field(string name) => typeof(ChessGame).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);

		/// <summary>What the game has printed so far.</summary>
		public string Printed => Do(g => console.ToString());

		public bool Until(Func<bool> condition, double seconds = 3)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.Elapsed.TotalSeconds > seconds)
					return false;
				Thread.Sleep(50);
			}
			return true;
		}

		/// <summary>Where a point of the world is drawn on the screen, by the game's own camera and viewport.</summary>
		public Point ScreenOf(Vector3 world) => Do(g =>
		{
			Vector3 projected = g.GraphicsDevice.Viewport.Project(world,
				(Matrix)Field("ProjectionMatrix").GetValue(g), (Matrix)Field("ViewMatrix").GetValue(g), Matrix.Identity);
			return new Point(g.Window.ClientBounds.X + (int)projected.X, g.Window.ClientBounds.Y + (int)projected.Y);
		});

		/// <summary>Moves the pointer to a point of the screen, and waits until the game sees it there.</summary>
		public void Point(Point screen)
		{
			// an absolute move alone is not seen by SDL under Xvfb: a relative nudge is
			Xdotool($"mousemove {screen.X} {screen.Y} mousemove_relative 1 0 mousemove_relative -- -1 0");
			// Mouse.GetState is relative to the window, so the window's location is added to get a
			// screen point.
			Until(() => Do(g => Mouse.GetState().Position + g.Window.ClientBounds.Location) == screen);
			// Waits one more frame, so a whole frame has run with the pointer there.
			Do(g => 0);
		}

		/// <summary>Clicks a point of the screen: the button stays down until a whole frame has seen it.</summary>
		public void Click(Point screen)
		{
			Point(screen);
			Xdotool("mousedown 1");
			Until(() => Do(g => Mouse.GetState().LeftButton == ButtonState.Pressed));
			Do(g => 0);
			Xdotool("mouseup 1");
			Until(() => Do(g => Mouse.GetState().LeftButton == ButtonState.Released));
			Do(g => 0);
		}

		public void Click(Vector3 world) => Click(ScreenOf(world));

		/// <summary>Holds a key down from the first frame that sees it, for a while.</summary>
		public void Press(Keys key, int milliseconds = 100)
		{
			KeyDown(key);
			Thread.Sleep(milliseconds);
			KeyUp(key);
		}

		public void KeyDown(Keys key)
		{
			Xdotool($"keydown {XdotoolName(key)}");
			Until(() => Do(g => Keyboard.GetState().IsKeyDown(key)));
		}

		public void KeyUp(Keys key)
		{
			Xdotool($"keyup {XdotoolName(key)}");
			Until(() => Do(g => Keyboard.GetState().IsKeyUp(key)));
		}

		/// <summary>
		/// Single-letter keys are lowercased for xdotool, for example Keys.A becomes "a"; longer
		/// names such as Escape stay as they are.
		/// </summary>
		static string XdotoolName(Keys key) => key.ToString().Length == 1 ? key.ToString().ToLower() : key.ToString();

		static void Xdotool(string arguments)
		{
			using (Process xdotool = Process.Start("xdotool", arguments))
				xdotool.WaitForExit();
		}

		public void Dispose()
		{
			// Exit is called on the game's thread; Run then returns, and the thread disposes the
			// game.
			Do(g => { g.Exit(); return 0; });
			thread.Join(TimeSpan.FromSeconds(30));
			Console.SetOut(standardOutput);
		}

		/// <summary>Runs the tests' actions on the game's thread, once a frame.</summary>
		sealed class FramePump : GameComponent
		{
			readonly ConcurrentQueue<Action> actions;
			readonly ManualResetEventSlim running;

			public FramePump(Game game, ConcurrentQueue<Action> actions, ManualResetEventSlim running) : base(game)
			{
				this.actions = actions;
				this.running = running;
			}

			public override void Update(GameTime gameTime)
			{
				// Set on every frame; only the first one matters, because it releases the
				// constructor.
				running.Set();
				// Runs everything queued so far, and also anything queued while this loop runs.
				while (actions.TryDequeue(out Action action))
					action();
			}
		}
	}
}
