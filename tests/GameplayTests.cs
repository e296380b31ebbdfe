/*
 * Plays the running game through the shared RunningGame fixture as a user would, clicking
 * projected board points and holding keys, then checks the game's private state and the boards it
 * prints to the console. The helpers turn board coordinates into world points and read the last
 * printed board as an 8 by 8 grid of names. They also count printed boards, so a test can wait for
 * a move to finish before checking it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Chess;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace ChessTests
{
	/// <summary>One test for each thing the game offers, played in a new game with the mouse and keys.</summary>
	[Collection("Chess")]
	public class GameplayTests
	{
		readonly RunningGame chess;

		public GameplayTests(RunningGame chess)
		{
			this.chess = chess;
			// All tests share one game window, so each starts by resetting it; without this, a
			// test would see the moves and turn left by the one before it.
			chess.NewGame();
		}

		// squares and chessmen stand at (I*20, 0, J*20): a chessman is clicked on its middle,
		// a square beside the chessman that may stand on it
		static Vector3 ChessmanAt(int I, int J) => new Vector3(I * 20, 10, J * 20);
		static Vector3 SquareAt(int I, int J) => new Vector3(I * 20 + 7, 0, J * 20);

		string[][] LastBoard()
		{
			// Only the text after the last start marker is parsed, so earlier boards are ignored;
			// the rows are the first eight lines holding a bar, and each cell is trimmed so an
			// empty square reads as "".
			string board = chess.Printed.Split("CHESSBOARD START").Last();
			return board.Split('\n').Where(line => line.Contains('|')).Take(8)
				.Select(line => line.Split('|').Take(8).Select(square => square.Trim()).ToArray()).ToArray();
		}

		/// <summary>
		/// Splitting on the marker gives one more piece than there are markers: the start board
		/// alone gives 2 pieces, so a count of 1.
		/// </summary>
		int BoardsPrinted() => chess.Printed.Split("CHESSBOARD END").Length - 1;

		string Message() => chess.Get<string>("lastMessage");

		ChessboardSquare[] Highlighted() => chess.Get<List<ChessboardSquare>>("availableMoves").ToArray();

		/// <summary>
		/// Looks the squares up in the game's current board; the order given must match the game's
		/// own listing, since Assert.Equal compares arrays element by element.
		/// </summary>
		ChessboardSquare[] Squares(params (int I, int J)[] squares)
		{
			ChessboardSquare[,] board = chess.Get<ChessboardSquare[,]>("Chessboard");
			return squares.Select(s => board[s.I, s.J]).ToArray();
		}

		// clicks a chessman and then a square, and waits for the board the move prints
		void Move((int I, int J) from, (int I, int J) to)
		{
			// The count is taken before clicking, so the wait ends only on a board printed after
			// this move; Until gives up after three seconds, which the move's animation must fit
			// in.
			int printed = BoardsPrinted();
			chess.Click(ChessmanAt(from.I, from.J));
			chess.Click(SquareAt(to.I, to.J));
			Assert.True(chess.Until(() => BoardsPrinted() > printed), "the move was not made");
		}

		[Fact]
		public void StartLoadsPickableModelsAndPrintsTheStartBoard()
		{
			foreach (string models in new[] { "Squares", "Pawns", "Knights", "Bishops", "Rooks", "Kings", "Queens" })
			{
				foreach (object item in chess.Get<System.Array>(models))
				{
					Model model = (Model)item.GetType().GetProperty("Model").GetValue(item);
					Dictionary<string, object> tag = Assert.IsType<Dictionary<string, object>>(model.Tag);
					Assert.NotEmpty((Vector3[])tag["Vertices"]);
					Assert.IsType<BoundingSphere>(tag["BoundingSphere"]);
				}
			}

			// the projection keeps the window's width over its height: the board is drawn square
			Matrix projection = chess.Get<Matrix>("ProjectionMatrix");
			// For a perspective matrix, M22 over M11 is the aspect ratio: 1024/768 is about 1.333,
			// checked to three decimals.
			Assert.Equal(1024f / 768, projection.M22 / projection.M11, 3);

			string[][] board = LastBoard();
			// Both back rows are the same, with the King in column 3 on both sides.
			string[] backRow = { "Rook", "Knight", "Bishop", "King", "Queen", "Bishop", "Knight", "Rook" };
			Assert.Equal(backRow, board[0]);
			Assert.All(new[] { board[1], board[6] }, row => Assert.All(row, square => Assert.Equal("Pawn", square)));
			Assert.All(board.Skip(2).Take(4), row => Assert.All(row, square => Assert.Equal("", square)));
			Assert.Equal(backRow, board[7]);
		}

		[Fact]
		public void CameraKeysTurnZoomAndReset()
		{
			Matrix view = chess.Get<Matrix>("ViewMatrix");

			chess.Press(Keys.Right);
			chess.Press(Keys.W);
			// Right turns the camera past its start angle of 180 and W raises the arc above -30,
			// the values that R restores below.
			Assert.True(chess.Get<float>("cameraRotation") > 180);
			Assert.True(chess.Get<float>("cameraArc") > -30);
			Assert.NotEqual(view, chess.Get<Matrix>("ViewMatrix"));

			// Starting 10 units from each bound, holding the key for 400 ms reaches it; the exact
			// results 1000 and 30 show the distance stops at those limits.
			chess.Set("cameraDistance", 990f);
			chess.Press(Keys.Z, 400);
			Assert.Equal(1000, chess.Get<float>("cameraDistance"));
			chess.Set("cameraDistance", 40f);
			chess.Press(Keys.X, 400);
			Assert.Equal(30, chess.Get<float>("cameraDistance"));

			chess.Press(Keys.R);
			Assert.Equal((-30f, 180f, 300f),
				(chess.Get<float>("cameraArc"), chess.Get<float>("cameraRotation"), chess.Get<float>("cameraDistance")));
		}

		[Fact]
		public void PointerNamesWhatIsUnderIt()
		{
			chess.Point(chess.ScreenOf(ChessmanAt(6, 3)));
			// Picking happens in the game's own frames, so the name is polled until it changes
			// rather than read once.
			Assert.True(chess.Until(() => chess.Get<string>("pickedModelName") == "White Pawn"));
			chess.Point(chess.ScreenOf(SquareAt(4, 3)));
			Assert.True(chess.Until(() => chess.Get<string>("pickedModelName") == "Square"));
		}

		[Fact]
		public void SelectingHighlightsLegalSquaresOfTheSideToPlay()
		{
			chess.Click(ChessmanAt(6, 3));
			Assert.Equal(Squares((5, 3), (4, 3)), Highlighted());

			chess.Click(ChessmanAt(1, 3));
			Assert.Equal("It's the other player's turn.", Message());

			// The corner piece at (7,0) is boxed in at the start, so the game refuses the
			// selection.
			chess.Click(ChessmanAt(7, 0));
			Assert.Equal("This pawn cannot move. Please select another one.", Message());
		}

		[Fact]
		public void MovingAnimatesThePiecePrintsTheBoardAndPassesTheTurn()
		{
			chess.Click(SquareAt(4, 3));
			Assert.Equal("Please select a pawn first.", Message());

			chess.Click(ChessmanAt(6, 3));
			chess.Click(SquareAt(3, 3));
			Assert.Equal("This move is not available.", Message());

			Stopwatch watch = Stopwatch.StartNew();
			chess.Click(SquareAt(4, 3));
			// Two boards: the start board printed by NewGame's Initialize and the one after this
			// move; the elapsed time holds the animation to between 0.5 and 2.5 seconds.
			Assert.True(chess.Until(() => BoardsPrinted() == 2));
			Assert.InRange(watch.Elapsed.TotalSeconds, 0.5, 2.5);
			// The moved pawn is kept at Pawns[1, 3] and must end within 5 units of (80, 0, 60),
			// the world point of square (4, 3).
			Assert.InRange(Vector3.Distance(new Vector3(80, 0, 60), chess.Get<Chessman[,]>("Pawns")[1, 3].WorldTransforms.Translation), 0, 5);
			string[][] board = LastBoard();
			Assert.Equal(("Pawn", ""), (board[4][3], board[6][3]));
			Assert.False(chess.Get<bool>("whitePlay"));
		}

		[Fact]
		public void CapturingTakesThePieceAndTakingAKingStartsANewBoard()
		{
			Move((6, 3), (4, 3));
			Move((1, 4), (3, 4));
			Move((4, 3), (3, 4));
			// The taken black pawn stays in the array but is moved to (1000, 1000, 1000), off the
			// board.
			Assert.Equal(new Vector3(1000), chess.Get<Chessman[,]>("Pawns")[0, 4].WorldTransforms.Translation);
			Assert.True(Squares((3, 4))[0].IsWhite);
			string[][] board = LastBoard();
			Assert.Equal(("Pawn", ""), (board[3][4], board[4][3]));

			// God mode lets a knight reach the black king
			chess.Press(Keys.G);
			chess.Click(ChessmanAt(7, 1));
			chess.Click(SquareAt(0, 3));
			// The start board and three moves make four boards; the fifth, printed after the
			// knight takes the king at (0, 3), already shows the start position.
			Assert.True(chess.Until(() => BoardsPrinted() == 5));
			board = LastBoard();
			Assert.Equal(("King", "Pawn", ""), (board[0][3], board[6][3], board[3][4]));
			// (140, 0, 20) is square (7, 1), the knight's start square, so the models are put back
			// as well as the board.
			Assert.Equal(new Vector3(140, 0, 20), chess.Get<Chessman[,]>("Knights")[1, 0].WorldTransforms.Translation);

			// the new game goes on from the start position, with nothing of the last move left and white to play
			Assert.Equal((false, 0, 0), (chess.Get<bool>("FightCase"), chess.Get<System.Collections.IList>("Fights").Count, Highlighted().Length));
			chess.Press(Keys.G);
			Move((6, 4), (4, 4));
			Assert.Equal("Pawn", LastBoard()[4][4]);
		}

		[Fact]
		public void PawnOnTheLastRowIsPromotedByTheChosenKey()
		{
			chess.Press(Keys.G);
			chess.Click(ChessmanAt(6, 0));
			// God mode lets the pawn go straight from (6, 0) onto the black rook at (0, 0), on the
			// last row.
			chess.Click(SquareAt(0, 0));
			Assert.StartsWith("Your pawn is about to be upgraded", Message());

			int printed = BoardsPrinted();
			chess.Press(Keys.F1);
			Assert.True(chess.Until(() => BoardsPrinted() > printed));
			Chessman promoted = chess.Get<Chessman[,]>("Pawns")[1, 0];
			Assert.Equal(Force.Queen, promoted.Force);
			// The content manager returns its cached instance for an asset it has already loaded,
			// so this is the very model the game swapped in.
			Assert.Same(chess.Do(g => g.Content.Load<Model>(@"Models\WhiteQueen")), promoted.Model);

			chess.Press(Keys.G);
			Move((1, 7), (2, 7));
			chess.Click(ChessmanAt(0, 0));
			// Each neighbour of the corner queen holds a black piece, so it may take any of them
			// and go no further.
			Assert.Equal(Squares((1, 1), (1, 0), (0, 1)), Highlighted());

			// the next pawn to reach the last row is promoted too
			chess.Press(Keys.G);
			chess.Click(ChessmanAt(6, 1));
			chess.Click(SquareAt(0, 1));
			Assert.StartsWith("Your pawn is about to be upgraded", Message());
		}

		[Fact]
		public void GKeyTogglesGodModeOncePerPress()
		{
			// held for several frames, a press turns it on once
			chess.KeyDown(Keys.G);
			// Six samples 60 ms apart span several frames while G stays down; a flip on every
			// frame would show false in some of them.
			bool[] whileHeld = Enumerable.Range(0, 6).Select(frame => { Thread.Sleep(60); return chess.Get<bool>("GodMode"); }).ToArray();
			chess.KeyUp(Keys.G);
			Assert.All(whileHeld, Assert.True);
			Assert.StartsWith("God Mode is on!", Message());

			// any chessman of either side, to any empty or enemy square
			chess.Click(ChessmanAt(0, 1));
			// 48 is the 32 empty squares plus the 16 white chessmen; squares of the knight's own
			// side, such as the rook at (0, 0), are left out.
			Assert.Equal(48, Highlighted().Length);
			Assert.DoesNotContain(Squares((0, 0))[0], Highlighted());

			chess.Press(Keys.G);
			Assert.False(chess.Get<bool>("GodMode"));
			Assert.Equal("God Mode is off. To turn it on again press G key.", Message());
		}

		[Fact]
		public void HelpIconShowsTheControls()
		{
			Rectangle window = chess.Do(g => g.Window.ClientBounds);
			int width = chess.Do(g => g.GraphicsDevice.Viewport.Width);
			// The help icon sits 17 pixels in from the viewport's top-right corner, offset by
			// where the window lies on the screen.
			chess.Click(new Point(window.X + width - 17, window.Y + 17));
			Assert.StartsWith("G key:       Turns on/off God Mode", Message());
			Assert.True(chess.Get<bool>("TheUserClicked"));
		}
	}
}
