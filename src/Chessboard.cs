/*
 * Holds plain data for a 3D chess scene built on XNA. Chessman and Square each pair a Model with a
 * world matrix and a bone-transform array, and these are set only from outside. Force lists the
 * piece kinds. ChessboardSquare records whether a board cell is empty or holds a piece of a given
 * colour and kind.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Chess
{
    public class Chessman
    {
        private Force force;
        private Model model;
        private Matrix worldTransforms;
        /// <summary>
        /// The array is never allocated here, so it stays null until a caller assigns one.
        /// </summary>
        private Matrix[] absoluteBoneTransforms;

        public Force Force { get => force; set => force = value; }
        public Model Model { get => model; set => model = value; }
        public Matrix WorldTransforms { get => worldTransforms; set => worldTransforms = value; }
        public Matrix[] AbsoluteBoneTransforms { get => absoluteBoneTransforms; set => absoluteBoneTransforms = value; }
        /// <summary>
        /// Without an argument the piece defaults to Force.Pawn.
        /// </summary>
        public Chessman()
        {
            Force = Force.Pawn;
        }
        public Chessman(Force f)
        {
            Force = f;
        }

    }
    public class Square
    {
        private Model model;
        private Matrix worldTransforms;
        private Matrix[] absoluteBoneTransforms;

        public Model Model { get => model; set => model = value; }
        public Matrix WorldTransforms { get => worldTransforms; set => worldTransforms = value; }
        public Matrix[] AbsoluteBoneTransforms { get => absoluteBoneTransforms; set => absoluteBoneTransforms = value; }
    }


    public enum Force
    {
        Pawn,
        Knight,
        Bishop,
        Rook,
        Queen,
        King,
    }


    public class ChessboardSquare
    {
        /// <summary>
        /// Both nullable fields are null for an empty square, so colour and kind only have values
        /// while a piece is present.
        /// </summary>
        private bool? isWhite;
        private Force? force;

        /// <summary>
        /// The default constructor leaves these at 0, so they only mean something when IsEmpty is
        /// false.
        /// </summary>
        private int forceI;
        private int forceJ;
        private bool isEmpty;

        public bool? IsWhite { get => isWhite; set => isWhite = value; }
        public Force? Force { get => force; set => force = value; }
        public int ForceI { get => forceI; set => forceI = value; }
        public int ForceJ { get => forceJ; set => forceJ = value; }
        public bool IsEmpty { get => isEmpty; set => isEmpty = value; }

        public ChessboardSquare()
        {
            IsEmpty = true;
            IsWhite = null;
            Force = null;
        }

        public ChessboardSquare(bool b, Force f, int i, int j)
        {
            IsEmpty = false;
            IsWhite = b;
            Force = f;
            ForceI = i;
            ForceJ = j;
        }
    }
}
