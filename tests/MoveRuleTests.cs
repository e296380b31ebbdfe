/*
 * Checks each of the game's private move rules on its own, by swapping in a hand-built board and
 * calling the rule by name on the game's thread.
 */
using System.Collections.Generic;
using System.Linq;
using Chess;
using Xunit;

namespace ChessTests
{
	/// <summary>The moves each chessman is given, on boards set up by hand.</summary>
	[Collection("Chess")]
	public class MoveRuleTests
	{
		readonly RunningGame chess;

		public MoveRuleTests(RunningGame chess)
		{
			this.chess = chess;
			chess.NewGame();
		}

		// the squares that the game's rule for a chessman at (I, J) gives, on a board with only it and the others
		(int, int)[] Moves(string rule, (int I, int J, bool isWhite) chessman, params (int I, int J, bool isWhite)[] others)
		{
			ChessboardSquare[,] board = new ChessboardSquare[8, 8];
			for (int I = 0; I < 8; I++)
				for (int J = 0; J < 8; J++)
					board[I, J] = new ChessboardSquare();
			// Every piece, the tested one too, is stored as a pawn; the rule called by name is
			// what gives the moves.
			foreach ((int I, int J, bool isWhite) in others.Append(chessman))
				board[I, J] = new ChessboardSquare(isWhite, Force.Pawn, 0, 0);
			chess.Set("Chessboard", board);

			List<ChessboardSquare> moves = chess.Do(g => chess.Call<List<ChessboardSquare>>(rule, chessman.I, chessman.J, chessman.isWhite));
			// The result comes back as coordinates in row-major order, whatever order the rule
			// lists them in, so the expected arrays are written sorted.
			return (from I in Enumerable.Range(0, 8) from J in Enumerable.Range(0, 8)
					where moves.Contains(board[I, J]) select (I, J)).ToArray();
		}

		[Fact]
		public void RookBishopAndQueenStopAtTheirOwnSideAtTheFirstEnemyAndAtTheEdges()
		{
			(int, int, bool)[] others = { (4, 6, true), (6, 6, true), (2, 4, false), (2, 2, false) };
			(int, int)[] rook = { (2, 4), (3, 4), (4, 0), (4, 1), (4, 2), (4, 3), (4, 5), (5, 4), (6, 4), (7, 4) };
			(int, int)[] bishop = { (1, 7), (2, 2), (2, 6), (3, 3), (3, 5), (5, 3), (5, 5), (6, 2), (7, 1) };

			// From (4, 4), the rook stops on the black piece at (2, 4) and takes it, and stops
			// short of the white one at (4, 6).
			Assert.Equal(rook, Moves("RooksMoves", (4, 4, true), others));
			Assert.Equal(bishop, Moves("BishopsMoves", (4, 4, true), others));
			Assert.Equal(rook.Union(bishop).OrderBy(s => s), Moves("QueensMoves", (4, 4, true), others));
		}

		[Fact]
		public void KnightJumpsInAnLOverOthersOntoEmptyOrEnemySquares()
		{
			// Of the knight's three targets, (1, 3) holds its own side and is left out, while (2,
			// 2) holds a white piece to take.
			Assert.Equal(new[] { (2, 0), (2, 2) }, Moves("KnightsMoves", (0, 1, false), (0, 2, false), (1, 1, false), (1, 3, false), (2, 2, true)));
		}

		[Fact]
		public void KingStepsToItsNeighboursButOntoItsOwnSide()
		{
			Assert.Equal(new[] { (0, 5), (1, 3), (1, 4), (1, 5) }, Moves("KingsMoves", (0, 4, false), (0, 3, false), (1, 4, true)));
		}

		[Fact]
		public void PawnStepsForwardTwiceOnlyFromItsRowAndTakesOnlyDiagonally()
		{
			Assert.Equal(new[] { (4, 3), (5, 3) }, Moves("PawnMoves", (6, 3, true)));
			// One row off its start row, the pawn gets a single step.
			Assert.Equal(new[] { (4, 3) }, Moves("PawnMoves", (5, 3, true)));
			Assert.Equal(new[] { (5, 3) }, Moves("PawnMoves", (6, 3, true), (4, 3, false)));
			Assert.Empty(Moves("PawnMoves", (6, 3, true), (5, 3, false)));
			// The black piece at (5, 2) can be taken diagonally; the white one at (5, 4) cannot.
			Assert.Equal(new[] { (4, 3), (5, 2), (5, 3) }, Moves("PawnMoves", (6, 3, true), (5, 2, false), (5, 4, true)));
			Assert.Equal(new[] { (2, 3), (2, 4), (3, 3) }, Moves("PawnMoves", (1, 3, false), (2, 4, true), (2, 2, false)));
		}
	}
}
