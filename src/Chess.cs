using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Chess
{
	public class Chess : Game
	{

		#region Constants

		const float CameraRotateSpeed = 0.1f;
		const float CameraZoomSpeed = 0.1f;
		const float CameraMaxDistance = 1000;
		const float CameraMinDistance = 30;
		const float CameraDefaultArc = -30;
		const float CameraDefaultRotation = 180;
		const float CameraDefaultDistance = 300;
		#endregion

		/// <summary>
		/// Board row and column of an enemy-occupied square that IsValid accepted as a move.
		/// </summary>
		private struct Fight {
			public int I { get; set; }
			public int J { get; set; }
		}

		#region Fields

		GraphicsDeviceManager graphics;
		Matrix ViewMatrix,
			   ProjectionMatrix;
		SpriteBatch spriteBatch;
		SpriteFont spriteFont;
		KeyboardState CurrentKeyboardState;
		MouseState CurrentMouseState;
		string pickedModelName;
		/// <summary>
		/// Squares holds the 64 render models. Chessboard below is the logical occupancy used for
		/// the move rules.
		/// </summary>
		Square[,] Squares;
		/// <summary>
		/// Chessman arrays are indexed [colour, number], with colour 0 black and 1 white.
		/// </summary>
		Chessman[,] Pawns,
			 Knights,
			 Bishops,
			 Rooks,
			 Kings,
			 Queens;
		/// <summary>
		/// Result of the last pick: the kind of chessman under the cursor, or null when a square
		/// was nearest. For chessmen SelectedI and SelectedJ are array indices. For squares they
		/// are the board row and column.
		/// </summary>
		Force? SelectedForce;
		int SelectedI,
			SelectedJ;
		Vector3 CurrentPosition,
			DestinationPosition;

		/// <summary>
		/// Kind and array indices of the chessman being moved, kept through the animation.
		/// </summary>
		Force? ForceToMove;
		int? ItoMove;
		int? JtoMove;

		/// <summary>
		/// Game time in seconds at which the current move's animation began.
		/// </summary>
		float MoveStartTime;

		ChessboardSquare[,] Chessboard;
		bool FightCase = false;
		List<Fight> Fights = new List<Fight>();
		#endregion

		#region Flags

		// flag for the picking
		bool mousePointsSomething      = false,
			 aChessmanIsSelected,
			 aSquareIsSelected;

		List<ChessboardSquare> availableMoves = new List<ChessboardSquare>();

		string lastMessage = "";

		bool whitePlay = true,
			 TheUserClicked = false,
			 PawnShouldBeUpgraded = false;					// we need a flag to know that the pawn should be upgraded
		/// <summary>
		/// Force.Pawn here means no promotion kind has been chosen.
		/// </summary>
		Force PawnNewForce = Force.Pawn;
		bool NotaPawn = false;
		bool GodMode = false;

		#endregion

		#region camera settings

		float cameraArc = CameraDefaultArc;
		float cameraRotation = CameraDefaultRotation;
		float cameraDistance = CameraDefaultDistance;

		#endregion

		/// <summary>
		/// Represents the my Chess game instance, The Supernatural Chess ^_^
		/// </summary>
		public Chess()
		{
			graphics = new GraphicsDeviceManager(this);

			graphics.PreferMultiSampling = true;
			// Requests four samples per pixel when the device is created.
			graphics.PreparingDeviceSettings += (sender, e) => e.GraphicsDeviceInformation.PresentationParameters.MultiSampleCount = 4;
			graphics.PreferredBackBufferWidth = 1024;
			graphics.PreferredBackBufferHeight = 768;

			Content.RootDirectory = "Content";


		}

		/// <summary>
		/// Allows the game to perform any initialization it needs to before starting to run.
		/// This is where it can query for any required services and load any non-graphic
		/// related content.  Calling base.Initialize will enumerate through any components
		/// and initialize them as well.
		/// </summary>
		protected override void Initialize()
		{
			// Create a new camera object
			CreateCamera();

			// Create chessboard
			Chessboard = new ChessboardSquare[8, 8];
			// Every cell must exist before ModelsWorldTransforms, which overwrites only the
			// starting squares, and before move generation reads IsEmpty.
			for (int I = 0; I < 8; I++)					// for each I
				for (int J = 0; J < 8; J++)				// and for each J
					Chessboard[I, J] = new ChessboardSquare();			// create a new empty square
																        // usefull for the previous check in UpdatePicking(), when calculating the RayIntersect()
			ModelsWorldTransforms();
			PrintChessboard();

			// base.Initialize also triggers LoadContent, which gives the newly created Squares and
			// chessmen their models. A restart through Initialize relies on this.
			base.Initialize();
		}

        /// <summary>
        /// Builds the render grid (Squares, 20 units apart in X and Z) and the 32 chessmen, and
        /// marks each starting square in Chessboard. Chessboard must already hold 64 empty squares,
        /// because only occupied squares are written here.
        /// </summary>
        private void ModelsWorldTransforms() {
            Squares = new Square[8, 8];
            for (int I = 0; I < 8; I++) {
                for (int J = 0; J < 8; J++) {
                    Squares[I, J] = new Square();
                    Squares[I, J].WorldTransforms = Matrix.CreateTranslation(I * 20, 0, J * 20);
                }
            }

            Pawns = new Chessman[2, 8];
            Knights = new Chessman[2, 2];
            Bishops = new Chessman[2, 2];
            Rooks = new Chessman[2, 2];
            Kings = new Chessman[2, 1];
            Queens = new Chessman[2, 1];

            for (int I = 0; I < 2; I++) {
                for (int J = 0; J < 8; J++) {
                    Pawns[I, J] = new Chessman();
                    if (I == 0) {
                        // Black pawns stand on row 1 (x = 20) and white pawns on row 6 (x = 120).
                        // PawnMoves relies on these starting rows for the double step.
                        Pawns[0, J].WorldTransforms = Matrix.CreateTranslation(20, 0, J * 20);
                    }
                    else if (I == 1) {
                        Pawns[1, J].WorldTransforms = Matrix.CreateTranslation(120, 0, J * 20);
                    }
                    Vector3 translation = Pawns[I, J].WorldTransforms.Translation;
                    // Arguments are colour (I: 0 black, 1 white), kind, and the chessman's own
                    // array indices, which a capture later reads back to find the model to move
                    // away. The board index comes from the world position: pawn I = 1, J = 3 sits
                    // at (120, 0, 60), so Chessboard[6, 3].
                    Chessboard[(int)translation.X / 20, (int)translation.Z / 20] = new ChessboardSquare(Convert.ToBoolean(I), Force.Pawn, I, J);
                }

                for (int J = 0; J < 2; J++) {
                    Knights[I, J] = new Chessman(Force.Knight);
                    Bishops[I, J] = new Chessman(Force.Bishop);
                    Rooks[I, J] = new Chessman(Force.Rook);

                    // Back ranks are row 0 (black) and row 7 (white), x = I * 140. Knights land in
                    // columns 1 and 6 (z = 20 or 120), bishops in 2 and 5 (z = 40 or 100), rooks
                    // in 0 and 7 (z = 0 or 140).
                    Knights[I, J].WorldTransforms = Matrix.CreateTranslation(I * 140, 0, 20 + J * 100);
                    Vector3 translation = Knights[I, J].WorldTransforms.Translation;
                    Chessboard[(int)translation.X / 20, (int)translation.Z / 20] = new ChessboardSquare(Convert.ToBoolean(I), Force.Knight, I, J);
                    Bishops[I, J].WorldTransforms = Matrix.CreateTranslation(I * 140, 0, 40 + J * 60);
                    translation = Bishops[I, J].WorldTransforms.Translation;
                    Chessboard[(int)translation.X / 20, (int)translation.Z / 20] = new ChessboardSquare(Convert.ToBoolean(I), Force.Bishop, I, J);
                    Rooks[I, J].WorldTransforms   = Matrix.CreateTranslation(I * 140, 0,      J * 140);
                    translation = Rooks[I, J].WorldTransforms.Translation;
                    Chessboard[(int)translation.X / 20, (int)translation.Z / 20] = new ChessboardSquare(Convert.ToBoolean(I), Force.Rook, I, J);
                }

                Kings[I, 0] = new Chessman(Force.King);
                Queens[I, 0] = new Chessman(Force.Queen);

                // King in column 3 (z = 60) and queen in column 4 (z = 80) for both colours.
                Kings[I, 0].WorldTransforms = Matrix.CreateTranslation(I * 140, 0, 60);
                Vector3 translationOfKing = Kings[I, 0].WorldTransforms.Translation;
                Chessboard[(int)translationOfKing.X / 20, (int)translationOfKing.Z / 20] = new ChessboardSquare(Convert.ToBoolean(I), Force.King, I, 0);
                Queens[I, 0].WorldTransforms = Matrix.CreateTranslation(I * 140, 0, 80);
                Vector3 translationOfQueen = Queens[I, 0].WorldTransforms.Translation;
                Chessboard[(int)translationOfQueen.X / 20, (int)translationOfQueen.Z / 20] = new ChessboardSquare(Convert.ToBoolean(I), Force.Queen, I, 0);
            }
        }

        private void CreateCamera()
		{
			// Aspect from the current viewport, 1024 / 768 ≈ 1.33 once the preferred size applies.
			float aspectRatio = (float)graphics.GraphicsDevice.Viewport.Width /
							graphics.GraphicsDevice.Viewport.Height;

			// notice the low near clipping plane distance
			ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 0.01f, 10000.0f);

			// Initial view only. UpdateCamera rebuilds ViewMatrix from the orbit settings on
			// frames where input is processed.
			ViewMatrix = Matrix.CreateLookAt(new Vector3(80, 80, 400), new Vector3(70, 0, 80), Vector3.Up);
		}


		private void PrintChessboard()
		{
			Console.WriteLine("----------<<<<<<<<<<< CHESSBOARD START >>>>>>>>>>>>>-------------\n\n");
			for (int I = 0; I < 8; I++)						// for each I
			{
				for (int J = 0; J < 8; J++)					// and each J
				{
					Console.Write(Chessboard[I, J].Force.ToString() + "\t\t |");
				}
				Console.WriteLine("");
			}
			Console.WriteLine("\n------------<<<<<<<<<<< CHESSBOARD END >>>>>>>>>>>>>---------------");

		}

		/// <summary>
		/// LoadContent will be called once per game and is the place to load
		/// all of your content.
		/// </summary>
		protected override void LoadContent()
		{
			spriteBatch = new SpriteBatch(GraphicsDevice);

			LoadModels();

			spriteFont = Content.Load<SpriteFont>("Arial 14");
		}

		private void LoadModels()
		{
			// Squares
			for (int I = 0; I < 8; I++)
			{
				for (int J = 0; J < 8; J++)
				{
					// Square colour follows the parity of I + J: (0,0) and (1,1) get the black
					// model, while (0,1) and (1,0) get the white one.
					if (I % 2 == 0)											// if I is even, next line will be white
					{
						if (J % 2 == 0)
							Squares[I, J].Model = Content.Load<Model>(@"Models\BlackSquare");
						else if (J % 2 == 1)
							Squares[I, J].Model = Content.Load<Model>(@"Models\WhiteSquare");
					}
					else if (I % 2 == 1)									// if I is odd, next line will be black
					{
						if (J % 2 == 1)
							Squares[I, J].Model = Content.Load<Model>(@"Models\BlackSquare");
						else if (J % 2 == 0)
							Squares[I, J].Model = Content.Load<Model>(@"Models\WhiteSquare");
					}
					// Bone transforms are copied once here. The draw methods combine them with
					// each mesh's world transform.
					Squares[I, J].AbsoluteBoneTransforms = new Matrix[Squares[I, J].Model.Bones.Count];
					Squares[I, J].Model.CopyAbsoluteBoneTransformsTo(Squares[I, J].AbsoluteBoneTransforms);
				}
			}

			// Pawns
			for (int I = 0; I < 2; I++)
			{
				for (int J = 0; J < 8; J++)
				{
					if (I == 0)									// first 8 are black
						Pawns[I, J].Model = Content.Load<Model>(@"Models\BlackPawn");
					else if (I == 1)							// second 8 are white
						Pawns[I, J].Model = Content.Load<Model>(@"Models\WhitePawn");
					Pawns[I, J].AbsoluteBoneTransforms = new Matrix[Pawns[I, J].Model.Bones.Count];
					Pawns[I, J].Model.CopyAbsoluteBoneTransformsTo(Pawns[I, J].AbsoluteBoneTransforms);
				}

				for (int J = 0; J < 2; J++)
				{
					if (I == 0)
					{
						Knights[I, J].Model = Content.Load<Model>(@"Models\BlackKnight");
						Bishops[I, J].Model = Content.Load<Model>(@"Models\BlackBishop");
						Rooks[I, J].Model = Content.Load<Model>(@"Models\BlackRook");
					}
					else if (I == 1)
					{
						Knights[I, J].Model = Content.Load<Model>(@"Models\WhiteKnight");
						Bishops[I, J].Model = Content.Load<Model>(@"Models\WhiteBishop");
						Rooks[I, J].Model = Content.Load<Model>(@"Models\WhiteRook");
					}

					Knights[I, J].AbsoluteBoneTransforms = new Matrix[Knights[I, J].Model.Bones.Count];
					Knights[I, J].Model.CopyAbsoluteBoneTransformsTo(Knights[I, J].AbsoluteBoneTransforms);
					Bishops[I, J].AbsoluteBoneTransforms = new Matrix[Bishops[I, J].Model.Bones.Count];
					Bishops[I, J].Model.CopyAbsoluteBoneTransformsTo(Bishops[I, J].AbsoluteBoneTransforms);
					Rooks[I, J].AbsoluteBoneTransforms = new Matrix[Rooks[I, J].Model.Bones.Count];
					Rooks[I, J].Model.CopyAbsoluteBoneTransformsTo(Rooks[I, J].AbsoluteBoneTransforms);
				}

				if (I == 0)
				{
					Kings[I, 0].Model = Content.Load<Model>(@"Models\BlackKing");
					Queens[I, 0].Model = Content.Load<Model>(@"Models\BlackQueen");
				}
				else if (I == 1)
				{
					Kings[I, 0].Model = Content.Load<Model>(@"Models\WhiteKing");
					Queens[I, 0].Model = Content.Load<Model>(@"Models\WhiteQueen");
				}
				Kings[I, 0].AbsoluteBoneTransforms = new Matrix[Kings[I, 0].Model.Bones.Count];
				Kings[I, 0].Model.CopyAbsoluteBoneTransformsTo(Kings[I, 0].AbsoluteBoneTransforms);
				Queens[I, 0].AbsoluteBoneTransforms = new Matrix[Queens[I, 0].Model.Bones.Count];
				Queens[I, 0].Model.CopyAbsoluteBoneTransformsTo(Queens[I, 0].AbsoluteBoneTransforms);
			}
		}


		/// <summary>
		/// This is called when the game should draw itself.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Draw(GameTime gameTime)
		{
			GraphicsDevice.Clear(Color.Black);

			// Sprites first, models over them, then the cursor label last so the models do not
			// hide it.
			DrawMessage(gameTime);
			DrawModels();
			DrawText();

			IsMouseVisible = true;
			base.Draw(gameTime);
		}


		private void DrawModels()
		{
			// SpriteBatch in DrawMessage leaves its own blend and depth states on the device.
			// Without restoring opaque blending and the default depth buffer, the models would
			// draw without depth testing.
			GraphicsDevice.BlendState = BlendState.Opaque;
			GraphicsDevice.DepthStencilState = DepthStencilState.Default;

			// Squares
			for (int I = 0; I < 8; I++)
			{
				for (int J = 0; J < 8; J++)
				{
					if (availableMoves.Count > 0 && availableMoves.Contains(Chessboard[I,J]))
					{
						DrawAvailableSquare(Squares[I, J].Model, Squares[I, J].WorldTransforms, Squares[I, J].AbsoluteBoneTransforms);
					}
					else
					{
						DrawModel(Squares[I, J].Model, Squares[I, J].WorldTransforms, Squares[I, J].AbsoluteBoneTransforms);
					}
					
				}
			}

			// Pawns
			for (int I = 0; I < 2; I++)
			{
				for (int J = 0; J < 8; J++)
				{
					DrawModel(Pawns[I, J].Model, Pawns[I, J].WorldTransforms, Pawns[I, J].AbsoluteBoneTransforms);
				}

				for (int J = 0; J < 2; J++)
				{
					DrawModel(Knights[I, J].Model, Knights[I, J].WorldTransforms, Knights[I, J].AbsoluteBoneTransforms);
					DrawModel(Bishops[I, J].Model, Bishops[I, J].WorldTransforms, Bishops[I, J].AbsoluteBoneTransforms);
					DrawModel(Rooks[I, J].Model, Rooks[I, J].WorldTransforms, Rooks[I, J].AbsoluteBoneTransforms);
				}

				DrawModel(Kings[I, 0].Model, Kings[I, 0].WorldTransforms, Kings[I, 0].AbsoluteBoneTransforms);
				DrawModel(Queens[I, 0].Model, Queens[I, 0].WorldTransforms, Queens[I, 0].AbsoluteBoneTransforms);
			}
		}

		private void DrawAvailableSquare(Model model, Matrix worldTransform, Matrix[] absoluteBoneTransforms)
		{
			foreach (ModelMesh mesh in model.Meshes)
			{
				foreach (BasicEffect effect in mesh.Effects)
				{
					effect.EnableDefaultLighting();
					effect.PreferPerPixelLighting = true;
					// Fog is the highlight for a square in availableMoves. It stays set on the
					// shared effect until DrawModel clears it.
					effect.FogEnabled = true;
					effect.FogColor = new Vector3(50, 50, 0);
					effect.World = absoluteBoneTransforms[mesh.ParentBone.Index] * worldTransform;
					effect.Projection = ProjectionMatrix;
					effect.View = ViewMatrix;
				}

				mesh.Draw();
			}
		}

		private void DrawMessage(GameTime time)
		{
			spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
			// ContentManager caches loaded assets, so loading the textures every frame returns the
			// same instance instead of reading the file again.
			spriteBatch.Draw(Content.Load<Texture2D>("bg"), Vector2.Zero, Color.White);

			// Icon 34 px from the right edge and 5 px down. HelpButton tests the same 34 × 34
			// corner.
			spriteBatch.Draw(Content.Load<Texture2D>("HelpIcon"), new Vector2(graphics.GraphicsDevice.Viewport.Width - 34, 5), Color.White);

			string welcome;
			// The welcome shows for the first 30 seconds unless the user clicks first. After that
			// lastMessage is shown.
			if (time.TotalGameTime.TotalSeconds < 30 && !TheUserClicked)
			{
				welcome = "Welcome to Supernatural 3d Chess!\nFirst select a pawn and then the square you want to move it to, even if it's occupied by another pawn.\n" +
					"To move the camera around use the arrows & to zoom-in/out use the Z and X keys respectively.\nDuring the game, notification messages will appear here. Enjoy!";
			}
			else
				welcome = lastMessage;
			

			spriteBatch.DrawString(spriteFont, welcome, new Vector2(5, 5), Color.Black);
			spriteBatch.End();
		}

		private void DrawText()
		{
			Vector2 textShift = new Vector2(1, 1);

			spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

			// the model under the cursor if there is one
			if (pickedModelName != null)
			{
				Vector2 textPosition = new Vector2(CurrentMouseState.X,
												   CurrentMouseState.Y);
				// The label is centred 32 px below the cursor. The black copy drawn 1 px
				// down-right first acts as a shadow.
				textPosition.Y += 32;
				textPosition -= spriteFont.MeasureString(pickedModelName) / 2;
				spriteBatch.DrawString(spriteFont, pickedModelName,
										textPosition + textShift, Color.Black);
				spriteBatch.DrawString(spriteFont, pickedModelName,
										textPosition, Color.White);
			}
			spriteBatch.End();
		}

		private void DrawModel(Model model, Matrix worldTransform, Matrix[] absoluteBoneTransforms)
		{
			foreach (ModelMesh mesh in model.Meshes)
			{
				foreach (BasicEffect effect in mesh.Effects)
				{
					effect.EnableDefaultLighting();
					effect.PreferPerPixelLighting = true;
					// All squares of one colour share a single loaded Model and therefore its
					// effects. The fog that DrawAvailableSquare turns on must be turned off here,
					// or the highlight would carry over to other squares.
					effect.FogEnabled = false;
					effect.World = absoluteBoneTransforms[mesh.ParentBone.Index] * worldTransform;
					effect.Projection = ProjectionMatrix;
					effect.View = ViewMatrix;
				}

				mesh.Draw();
			}
		}

		/// <summary>
		/// Allows the game to run logic such as updating the world,
		/// checking for collisions, gathering input, and playing audio.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Update(GameTime gameTime)
		{
			HelpButton();

			KeyboardState LastKeyboardState = CurrentKeyboardState;
			CurrentKeyboardState = Keyboard.GetState();
			
			// Compares with the previous frame's state, so holding G toggles once, not every
			// frame.
			if (CurrentKeyboardState.IsKeyDown(Keys.G) && LastKeyboardState.IsKeyUp(Keys.G))	// once per press, when G goes down
            {
				GodMode = !GodMode;
				if (GodMode)
                {
					lastMessage = "God Mode is on!As shown with the highlighted available moves, you can move any chessman in any empty square on chessboard.\nAlso you can remove a pawn by beating it with an enemy's chessman.";
				}
				else if (!GodMode)
                {
					lastMessage = "God Mode is off. To turn it on again press G key.";
				}
			}

				// MakeMove runs before Animate in the same frame, so a move started by a click
				// begins animating at once.
				MakeMove(gameTime);
			
			Animate(gameTime);

			base.Update(gameTime);

		}

		private void HelpButton()
        {
			CurrentMouseState = Mouse.GetState();

            // Only the pressed state is tested, so the help text is set on every frame the button
            // is held in the corner.
            if (CurrentMouseState.X > graphics.GraphicsDevice.Viewport.Width - 34 && CurrentMouseState.X < graphics.GraphicsDevice.Viewport.Width && CurrentMouseState.Y > 0 && CurrentMouseState.Y < 34 && CurrentMouseState.LeftButton == ButtonState.Pressed)
            {
				TheUserClicked = true;								// the help replaces the welcome text
				lastMessage = "G key:       Turns on/off God Mode\nArrows:      Controls the angle of the camera\nZ, X keys:   Control the zoom of the camera\nGamePlay:    First select a pawn and then the square you want to move it on.";
			}
		}
		
		private void MakeMove(GameTime gameTime)
		{
			// Input and selection run only while no move is animating. Animate clears both flags
			// when the move ends.
			if (!(aChessmanIsSelected && aSquareIsSelected))	// the game cannnot make moves unless we have a chessman and then a square
			{
				CurrentKeyboardState = Keyboard.GetState();
				// Promotion waits here across frames until F1 to F4 is pressed. While
				// PawnShouldBeUpgraded is set, clicks below are ignored.
				if (PawnShouldBeUpgraded && PawnNewForce == Force.Pawn)
				{
					lastMessage = "Your pawn is about to be upgraded to a force. Select:\nF1 for Queen, \nF2 for Rook, \nF3 for Bishop or\nF4 for Knight.";
					if (CurrentKeyboardState.IsKeyDown(Keys.F1))
					{
						PawnNewForce = Force.Queen;
						PawnShouldBeUpgraded = false;
					}
					else if (CurrentKeyboardState.IsKeyDown(Keys.F2))
					{
						PawnNewForce = Force.Rook;
						PawnShouldBeUpgraded = false;
					}
					else if (CurrentKeyboardState.IsKeyDown(Keys.F3))
					{
						PawnNewForce = Force.Bishop;
						PawnShouldBeUpgraded = false;
					}
					else if (CurrentKeyboardState.IsKeyDown(Keys.F4))
					{
						PawnNewForce = Force.Knight;
						PawnShouldBeUpgraded = false;
					}
				}

				UpdateCamera(gameTime);
				UpdatePicking();

				

				CurrentMouseState = Mouse.GetState();
				#region Move Selection

				// mousePointsSomething comes from UpdatePicking and is true when the cursor ray
				// hits any model's bounding sphere.
				if (CurrentMouseState.LeftButton == ButtonState.Pressed && mousePointsSomething && !PawnShouldBeUpgraded)
				{
					TheUserClicked = true;

					// After UpdatePicking, a non-null SelectedForce means the nearest hit was a
					// chessman (the source), and null means a square (the destination).
					if (SelectedForce != null)				// get the new source	
					{
						// For chessmen SelectedI is the colour index: 0 black, 1 white.
						if (whitePlay == Convert.ToBoolean(SelectedI) || GodMode)		// but is it whites turn?
						{
							bool isWhite = Convert.ToBoolean(SelectedI);			// 0 = black, 1 = white, update the available moves here
							switch (SelectedForce)
							{
								case Force.Pawn:
									CurrentPosition = Pawns[SelectedI, SelectedJ].WorldTransforms.Translation;		// get current position
									switch (SelectedForce)
									{
										case Force.Pawn:
											CurrentPosition = Pawns[SelectedI, SelectedJ].WorldTransforms.Translation;		// get current position
											// A promoted pawn stays in Pawns with a changed Force.
											// NotaPawn keeps it from being offered promotion
											// again.
											NotaPawn = false;																// a new selection, a new check
											if (Pawns[SelectedI, SelectedJ].Force != Force.Pawn)							// if it's not a pawn 
												NotaPawn = true;															// then you've got the wrong type
											ForceToMove = Force.Pawn;
											break;
										case Force.Knight:
											CurrentPosition = Knights[SelectedI, SelectedJ].WorldTransforms.Translation;
											ForceToMove = Force.Knight;
											break;
										case Force.Bishop:
											CurrentPosition = Bishops[SelectedI, SelectedJ].WorldTransforms.Translation;
											ForceToMove = Force.Bishop;
											break;
										case Force.Rook:
											CurrentPosition = Rooks[SelectedI, SelectedJ].WorldTransforms.Translation;
											ForceToMove = Force.Rook;
											break;
										case Force.Queen:
											CurrentPosition = Queens[SelectedI, SelectedJ].WorldTransforms.Translation;
											ForceToMove = Force.Queen;
											break;
										case Force.King:
											CurrentPosition = Kings[SelectedI, SelectedJ].WorldTransforms.Translation;
											ForceToMove = Force.King;
											break;
									}
									break;
								case Force.Knight:
									CurrentPosition = Knights[SelectedI, SelectedJ].WorldTransforms.Translation;
									ForceToMove = Force.Knight;
									break;
								case Force.Bishop:
									CurrentPosition = Bishops[SelectedI, SelectedJ].WorldTransforms.Translation;
									ForceToMove = Force.Bishop;
									break;
								case Force.Rook:
									CurrentPosition = Rooks[SelectedI, SelectedJ].WorldTransforms.Translation;
									ForceToMove = Force.Rook;
									break;
								case Force.Queen:
									CurrentPosition = Queens[SelectedI, SelectedJ].WorldTransforms.Translation;
									ForceToMove = Force.Queen;
									break;
								case Force.King:
									CurrentPosition = Kings[SelectedI, SelectedJ].WorldTransforms.Translation;
									ForceToMove = Force.King;
									break;
							}
							// Must be set before GetAvailableMoves, which reads Pawns[ItoMove,
							// JtoMove] to find a promoted pawn's kind.
							ItoMove = SelectedI;												// this must be updated so we can know which chessman to move
							JtoMove = SelectedJ;

							availableMoves = GetAvailableMoves(SelectedForce.Value, CurrentPosition, isWhite);
							// An empty list leaves aChessmanIsSelected unchanged, so any earlier
							// selection stays active.
							if (availableMoves.Count == 0)												// then there are no available moves to make so we'll select another chessman
							{
								lastMessage = "This pawn cannot move. Please select another one.";
							}
							else
								aChessmanIsSelected = true;
						}
						else
						{
							lastMessage = "It's the other player's turn.";
						}
					}
					else if (SelectedForce == null && PawnNewForce == Force.Pawn)   // get the destination square
					{
                        if (!aChessmanIsSelected)                                                                  // if no pawn is selected already
                        {
                            lastMessage = "Please select a pawn first.";                                           // then tell the player to select one
                        }
                        else
                        {
							// For squares, SelectedI and SelectedJ are the board row and column.
							ChessboardSquare destination = Chessboard[SelectedI, SelectedJ];				                    // get the selected square
							if (!availableMoves.Contains(destination))
                            {
								lastMessage = "This move is not available.";
							}
							else
                            {
								bool isAFight = false;
								// Fights holds every enemy square IsValid accepted since FightCase
								// was last reset, so the chosen square is checked against it.
								if (FightCase)
                                {
									foreach (Fight f  in Fights)
                                    {
										if (f.I == SelectedI && f.J == SelectedJ)
                                        {
											isAFight = true;
										}
                                    }
									if (isAFight)
                                    {
										// ForceI and ForceJ are the captured chessman's indices in
										// its own array (colour, number), not board coordinates.
										int I = Chessboard[SelectedI, SelectedJ].ForceI;
										int J = Chessboard[SelectedI, SelectedJ].ForceJ;
										Force? f = Chessboard[SelectedI, SelectedJ].Force;
										switch (f)
										{
											case Force.Pawn:
												// A captured chessman keeps its array slot, since
												// the arrays have fixed sizes and are drawn and
												// picked every frame. It is parked at (1000, 1000,
												// 1000), far from the 0..140 board, and its square
												// is emptied below.
												Pawns[I, J].WorldTransforms = Matrix.CreateTranslation(CameraMaxDistance, CameraMaxDistance, CameraMaxDistance);
												break;
											case Force.Knight:
												Knights[I, J].WorldTransforms = Matrix.CreateTranslation(CameraMaxDistance, CameraMaxDistance, CameraMaxDistance);
												break;
											case Force.Bishop:
												Bishops[I, J].WorldTransforms = Matrix.CreateTranslation(CameraMaxDistance, CameraMaxDistance, CameraMaxDistance);
												break;
											case Force.Rook:
												Rooks[I, J].WorldTransforms = Matrix.CreateTranslation(CameraMaxDistance, CameraMaxDistance, CameraMaxDistance);
												break;
											case Force.Queen:
												Queens[I, J].WorldTransforms = Matrix.CreateTranslation(CameraMaxDistance, CameraMaxDistance, CameraMaxDistance);
												break;
											// Capturing a king starts a new game. State that
											// Initialize does not reset is cleared first.
											// Initialize then rebuilds the board and chessmen, and
											// the return keeps the rest of this move off the new
											// board.
											case Force.King:
												aChessmanIsSelected = false;
												whitePlay = true;						// white begins the new game
												FightCase = false;
												Fights.Clear();
												availableMoves.Clear();
												this.Initialize();
												return;									// a new game: the rest of this move belongs to the old board
										}
										Chessboard[SelectedI, SelectedJ] = new ChessboardSquare();
									}
								}
								// The destination is the square's origin in world units. Y keeps
								// the chessman's height.
								DestinationPosition.X = SelectedI * 20;
								DestinationPosition.Y = CurrentPosition.Y;
								DestinationPosition.Z = SelectedJ * 20;

								// Promotion is requested when a pawn reaches row 0 as white
								// (ItoMove 1) or reaches row 7. The move is held back until a kind
								// is chosen.
								if (ForceToMove == Force.Pawn && !NotaPawn && ((SelectedI == 0 && Convert.ToBoolean(ItoMove)) || SelectedI == 7)
									&& PawnNewForce == Force.Pawn)								// if it's a valid pawn move and is a pawn and god willing it can be upgraded
									PawnShouldBeUpgraded = true;
								else
								{
									aSquareIsSelected = true;
									MoveStartTime = (float)gameTime.TotalGameTime.TotalSeconds;

								}
							}
						}
					}
				}
				// A chosen promotion kind starts the held-back move. UpdateChessboard swaps the
				// model and resets PawnNewForce to Pawn.
				if (PawnNewForce != Force.Pawn)				// if the user gave the new force for the pawn of his choice
				{
					lastMessage = "";
					aSquareIsSelected = true;
					MoveStartTime = (float)gameTime.TotalGameTime.TotalSeconds;
				}
			}

			#endregion
		}

        private void Animate(GameTime gameTime) {
            if (aChessmanIsSelected && aSquareIsSelected) {
                float SpeedControl;
                float TimePassed,
                fraction;
                SpeedControl = 1f;
                // SpeedControl is the move duration in seconds, so 0.5 s after MoveStartTime the
                // chessman is halfway along the Lerp.
                TimePassed = (float)gameTime.TotalGameTime.TotalSeconds - MoveStartTime;
                fraction = TimePassed / SpeedControl;
                if (fraction > 1) {
                    // Commits the move to the logical board using the positions before they are
                    // cleared below. isWhite comes from ItoMove, which is the chessman's colour
                    // index (0 black, 1 white), not a board row.
                    UpdateChessboard(ForceToMove.Value, CurrentPosition, DestinationPosition, Convert.ToBoolean(ItoMove), ItoMove.Value, JtoMove.Value);
                    whitePlay = !whitePlay;

                    fraction = 1.0f;							// next line is an update as we did above and we don't want the cube to leave the board						
                    aChessmanIsSelected = false;				// staring our next turn	
                    aSquareIsSelected = false;

                    ForceToMove = null;
                    CurrentPosition = Vector3.Zero;
                    DestinationPosition = Vector3.Zero;

                    FightCase = false;
                    availableMoves.Clear();
                }

                Vector3 NewPosition = Vector3.Lerp(CurrentPosition, DestinationPosition, fraction);
                switch (ForceToMove) {
                    case Force.Pawn:
                        Pawns[ItoMove.Value, JtoMove.Value].WorldTransforms = Matrix.CreateTranslation(NewPosition);
                        break;
                    case Force.Knight:
                        Knights[ItoMove.Value, JtoMove.Value].WorldTransforms = Matrix.CreateTranslation(NewPosition);
                        break;
                    case Force.Bishop:
                        Bishops[ItoMove.Value, JtoMove.Value].WorldTransforms = Matrix.CreateTranslation(NewPosition);
                        break;
                    case Force.Rook:
                        Rooks[ItoMove.Value, JtoMove.Value].WorldTransforms = Matrix.CreateTranslation(NewPosition);
                        break;
                    case Force.Queen:
                        Queens[ItoMove.Value, JtoMove.Value].WorldTransforms = Matrix.CreateTranslation(NewPosition);
                        break;
                    case Force.King:
                        Kings[ItoMove.Value, JtoMove.Value].WorldTransforms = Matrix.CreateTranslation(NewPosition);
                        break;
                }
            }
        }



        private void UpdateChessboard(Force ForceToMove, Vector3 CurrentPosition, Vector3 DestinationPosition, bool isWhite, int Imoved, int Jmoved)
		{
			// Board indices come from world positions at 20 units per square, rounded first in
			// case of float drift.
			int i = (Int32)(Round(CurrentPosition.X) / 20);
			int j = (Int32)(Round(CurrentPosition.Z) / 20);

			int i1 = (Int32)(Round(DestinationPosition.X) / 20);
			int j1 = (Int32)(Round(DestinationPosition.Z) / 20);

			// A PawnNewForce other than Pawn means a promotion is pending for the pawn just moved,
			// at Pawns[Imoved, Jmoved].
			if (PawnNewForce != Force.Pawn)
            {
				if (isWhite)
                {
					switch (PawnNewForce)
                    {
						case Force.Knight:
							Pawns[Imoved, Jmoved].Model = Content.Load<Model>(@"Models\WhiteKnight");
							break;
						case Force.Bishop:
							Pawns[Imoved, Jmoved].Model = Content.Load<Model>(@"Models\WhiteBishop");
							break;
						case Force.Rook:
							Pawns[Imoved, Jmoved].Model = Content.Load<Model>(@"Models\WhiteRook");
							break;
						case Force.Queen:
							Pawns[Imoved, Jmoved].Model = Content.Load<Model>(@"Models\WhiteQueen");
							break;
						case Force.King:
							Pawns[Imoved, Jmoved].Model = Content.Load<Model>(@"Models\WhiteKing");
							break;
					}
                }
                else
                {
					switch (PawnNewForce)
					{
						case Force.Knight:
							Pawns[Imoved, Jmoved].Model = Content.Load<Model>(@"Models\BlackKnight");
							break;
						case Force.Bishop:
							Pawns[Imoved, Jmoved].Model = Content.Load<Model>(@"Models\BlackBishop");
							break;
						case Force.Rook:
							Pawns[Imoved, Jmoved].Model = Content.Load<Model>(@"Models\BlackRook");
							break;
						case Force.Queen:
							Pawns[Imoved, Jmoved].Model = Content.Load<Model>(@"Models\BlackQueen");
							break;
						case Force.King:
							Pawns[Imoved, Jmoved].Model = Content.Load<Model>(@"Models\BlackKing");
							break;
					}
				}
				// The new model may have a different bone count, so the bone array is rebuilt
				// rather than reused.
				Pawns[Imoved, Jmoved].AbsoluteBoneTransforms = new Matrix[Pawns[Imoved, Jmoved].Model.Bones.Count];
				Pawns[Imoved, Jmoved].Model.CopyAbsoluteBoneTransformsTo(Pawns[Imoved, Jmoved].AbsoluteBoneTransforms);
				// GetAvailableMoves reads this Force to move the promoted pawn as its new kind.
				Pawns[Imoved, Jmoved].Force = this.PawnNewForce;
				PawnNewForce = Force.Pawn;
			}

			// The source is emptied before the destination is written. A captured chessman's
			// square was already replaced in MakeMove and is overwritten here.
			Chessboard[i, j] = new ChessboardSquare();
			Chessboard[i1, j1] = new ChessboardSquare(isWhite, ForceToMove, Imoved, Jmoved);
			PrintChessboard();
		}

		private void UpdateCamera(GameTime gameTime)
		{
			// Speeds are per millisecond. At 60 fps about 16.7 ms pass per frame, so 0.1 gives
			// about 1.67 degrees or zoom units per frame, 100 per second.
			float time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

			if (CurrentKeyboardState.IsKeyDown(Keys.R))                               // reset the camera
			{
				cameraArc = CameraDefaultArc;
				cameraDistance = CameraDefaultDistance;
				cameraRotation = CameraDefaultRotation;
			}


			if (CurrentKeyboardState.IsKeyDown(Keys.Up) ||
				CurrentKeyboardState.IsKeyDown(Keys.W))
				cameraArc += time * CameraRotateSpeed;

			if (CurrentKeyboardState.IsKeyDown(Keys.Down) ||
				CurrentKeyboardState.IsKeyDown(Keys.S))
				cameraArc -= time * CameraRotateSpeed;

			// Keeps the arc between straight down and straight up, so the view never flips past
			// the Up vector.
			cameraArc = MathHelper.Clamp(cameraArc, -90.0f, 90.0f);

			if (CurrentKeyboardState.IsKeyDown(Keys.Right) ||
				CurrentKeyboardState.IsKeyDown(Keys.D))
				cameraRotation += time * CameraRotateSpeed;

			if (CurrentKeyboardState.IsKeyDown(Keys.Left) ||
				CurrentKeyboardState.IsKeyDown(Keys.A))
				cameraRotation -= time * CameraRotateSpeed;

			if (CurrentKeyboardState.IsKeyDown(Keys.Z))
				cameraDistance += time * CameraZoomSpeed;

			if (CurrentKeyboardState.IsKeyDown(Keys.X))
				cameraDistance -= time * CameraZoomSpeed;
			
			cameraDistance = MathHelper.Clamp(cameraDistance, CameraMinDistance,
											  CameraMaxDistance);
			// The eye sits cameraDistance back from the origin, looking at it. The matrices before
			// it move the point (70, 0, 80) to the origin and rotate around it, so the camera
			// orbits close to the middle of the squares, which span 0..140.
			Matrix cameraTranslation = Matrix.CreateLookAt(new Vector3(0, 0, -cameraDistance), Vector3.Zero, Vector3.Up);
			ViewMatrix = Matrix.CreateTranslation(-70, 0, -80) *
						 Matrix.CreateRotationY(MathHelper.ToRadians(cameraRotation)) *
						 Matrix.CreateRotationX(MathHelper.ToRadians(cameraArc)) *
						 cameraTranslation;

		}

		/// <summary>
		/// In God Mode every in-board square that is empty or holds an enemy is offered, whatever
		/// the kind. Otherwise the board square is derived from the world position.
		/// </summary>
		private List<ChessboardSquare> GetAvailableMoves(Force SelectedForce, Vector3 CurrentPosition, bool isWhite)
		{
			List<ChessboardSquare> moves = new List<ChessboardSquare>();

			if (GodMode)
            {
				for (int i = 0; i < 8; i++)
				{
					for (int j = 0; j < 8; j++)
					{
						if (IsValid(i, j, isWhite))
							moves.Add(Chessboard[i, j]);           
					}
				}
			}
            else
            {
				int I = (Int32)(Round(CurrentPosition.X) / 20);
				int J = (Int32)(Round(CurrentPosition.Z) / 20);

				switch (SelectedForce)
				{
					case Force.Pawn:
						// Pawns whose Force changed through promotion move as their new kind.
						if (Pawns[ItoMove.Value, JtoMove.Value].Force != Force.Pawn)
						{                             // workaround for multiple forces for a pawn
							switch (Pawns[ItoMove.Value, JtoMove.Value].Force)
							{
								case Force.Knight:
									moves = KnightsMoves(I, J, isWhite);
									break;
								case Force.Bishop:
									moves = BishopsMoves(I, J, isWhite);
									break;
								case Force.Rook:
									moves   = RooksMoves(I, J, isWhite);
									break;
								case Force.Queen:
									moves  = QueensMoves(I, J, isWhite);
									break;
								case Force.King:
									moves  = KingsMoves(I, J, isWhite);
									break;
							}
						}
                        else
                        {
							moves = PawnMoves(I, J, isWhite);
						}
						break;
					case Force.Knight:
						moves = KnightsMoves(I, J, isWhite);
						break;
					case Force.Bishop:
						moves = BishopsMoves(I, J, isWhite);
						break;
					case Force.Rook:	
						moves =  RooksMoves(I, J, isWhite);
						break;
					case Force.Queen:
						moves =  QueensMoves(I, J, isWhite);
						break;
					case Force.King:
						moves =  KingsMoves(I, J, isWhite);
						break;
				}
			}
			return moves;
		}

        #region Code for calculating the available moves

        private List<ChessboardSquare> KingsMoves(int I, int J, bool isWhite)
        {
			List<ChessboardSquare> moves = new List<ChessboardSquare>();

			// We need to check the 8 neighbour squares 
			for (int i = -1; i <= 1; i++)						// for i = -1; i<=1; i++
			{
				for (int j = -1; j <= 1; j++)                   // for j = -1; j<=1; j++
																// The 9 cases are: don't move square, and the 8 neighbours squares
				{
					// this first case is for the 'don't move square'
					if (i == 0 && j == 0)
                    {
						continue;								// skip to the next iteration
					}
                    else
                    {
						if (IsValid(I + i, J + j, isWhite))		// check if the square is empty or has enemy chessmans on it
							moves.Add(Chessboard[I + i, J + j]);		// and finally add it
					}
				}
			}
			return moves;
		}

		private List<ChessboardSquare> QueensMoves(int I, int J, bool isWhite)
		{
			// Union of the diagonal and straight rays. They share no square, so no duplicates
			// arise.
			List<ChessboardSquare> moves = BishopsMoves(I, J, isWhite);
			moves.AddRange(RooksMoves(I, J, isWhite));  
			return moves;
		}

		private List<ChessboardSquare> RooksMoves(int I, int J, bool isWhite)
		{
			#region this code is for the 4-rook's direction
			List<ChessboardSquare> moves = new List<ChessboardSquare>();
			bool right = true,
                 left  = true,
                 up    = true,
                 down  = true;

			for (int k = 0; k < 8; k++)
			{
				if (k == 0)                     // it's not eligable but it's a correct condition when using Bishops, Kings etc.
					continue;

				if (right)
				{
					if (IsValid(I + k, J, isWhite))
					{
						if (Chessboard[I + k, J].IsEmpty)		// this is a valid square and is empty
							moves.Add(Chessboard[I + k, J]);	// thus we add it to the availableMoves
						else                                    // it isn't empty, it has an enemy chessman
						{
							moves.Add(Chessboard[I + k, J]);
							right = false;
						}
					}
					else
						right = false;
				}

				// Rook - up direction
				if (up)
				{
					if (IsValid(I, J + k, isWhite))
					{
						if (Chessboard[I, J + k].IsEmpty)
							moves.Add(Chessboard[I, J + k]);
						else
						{
							moves.Add(Chessboard[I, J + k]);
							up = false;
						}
					}
					else
						up = false;
				}

				// Rook - left direction
				if (left)
				{
					if (IsValid(I - k, J, isWhite))
					{
						if (Chessboard[I - k, J].IsEmpty)
							moves.Add(Chessboard[I - k, J]);
						else
						{
							moves.Add(Chessboard[I - k, J]);
							left = false;
						}
					}
					else
						left = false;
				}

				// Rook - down direction
				if (down)
				{
					if (IsValid(I, J - k, isWhite))
					{
						if (Chessboard[I, J - k].IsEmpty)
							moves.Add(Chessboard[I, J - k]);
						else
						{
							moves.Add(Chessboard[I, J - k]);
							down = false;
						}
					}
					else
						down = false;
				}
			}
			#endregion
			return moves;
		}

		private List<ChessboardSquare> BishopsMoves(int I, int J, bool isWhite)
		{
			#region Bishops code
			List<ChessboardSquare> moves = new List<ChessboardSquare>();
			bool right = true,
				 left = true,
				 up = true,
				 down = true;

			// Only k == l from 1 to 7 does any work, so this walks the four diagonals one step at
			// a time. At k = 2 it tests (I + 2, J - 2), (I + 2, J + 2), (I - 2, J + 2) and (I - 2,
			// J - 2). Each ray stops like the rook rays.
			for (int k = 0; k < 8; k++)
			{
				for (int l = 0; l < 8; l++)
				{
					if (k == l && k != 0 && l != 0)         // we want to avoid the case when we don't move
					{
						// 4 bishops cases are only alike the rook's move but move parallel to the row or col (up-right, up-left, down-left, down-right)
						if (right)
						{
							if (IsValid(I + k, J - l, isWhite))	// check validity
							{
								if (Chessboard[I + k, J - l].IsEmpty)
									moves.Add(Chessboard[I + k, J - l]);
								else
								{
									moves.Add(Chessboard[I + k, J - l]);
									right = false;
								}
							}
							else
								right = false;
						}

						// Bishop - up-right
						if (up)
						{
							if (IsValid(I + k, J + l, isWhite))
							{
								if (Chessboard[I + k, J + l].IsEmpty)
									moves.Add(Chessboard[I + k, J + l]);
								else
								{
									moves.Add(Chessboard[I + k, J + l]);
									up = false;
								}
							}
							else
								up = false;
						}

						// Bishop - up-left
						if (left)
						{
							if (IsValid(I - k, J + l, isWhite))
							{
								if (Chessboard[I - k, J + l].IsEmpty)
									moves.Add(Chessboard[I - k, J + l]);
								else
								{
									moves.Add(Chessboard[I - k, J + l]);
									left = false;
								}
							}
							else
								left = false;
						}

						// Bishop - down
						if (down)
						{
							if (IsValid(I - k, J - l, isWhite))
							{
								if (Chessboard[I - k, J - l].IsEmpty)
									moves.Add(Chessboard[I - k, J - l]);
								else
								{
									moves.Add(Chessboard[I - k, J - l]);
									down = false;
								}
							}
							else
								down = false;
						}
					}
				}
			}
			#endregion
			return moves;
		}

		private List<ChessboardSquare> KnightsMoves(int I, int J, bool isWhite)
		{
			#region Knights' code
			List<ChessboardSquare> moves = new List<ChessboardSquare>();
			// Offsets in -2..2 with neither part zero and unequal magnitudes leave the eight jumps
			// (±1, ±2) and (±2, ±1).
			for (int i = -2; i < 3; i++)
			{
				for (int j = -2; j < 3; j++)
				{
					// Knights move is in L form, the last two segments are either parallel or perpendicular
					// So we achieve this by putting the condition that the two coordinates' absolute values are not equal
					if (i == 0 || j == 0 || Math.Abs(i) == Math.Abs(j))
					{
						continue;
					}
					if (IsValid(I + i, J + j, isWhite))
					{
						moves.Add(Chessboard[I + i, J + j]);
					}

				}
			}
			#endregion
			return moves;
		}

		private List<ChessboardSquare> PawnMoves(int I, int J, bool isWhite)
		{
			List<ChessboardSquare> moves = new List<ChessboardSquare>();
			if (!isWhite)
			{
				if (IsValid(I + 1, J, isWhite))
				{
					if (Chessboard[I + 1, J].IsEmpty)
						moves.Add(Chessboard[I + 1, J]);
				}

				if (IsValid(I + 1, J + 1, isWhite))
				{
					if (!(Chessboard[I + 1, J + 1].IsEmpty))
						moves.Add(Chessboard[I + 1, J + 1]);
				}

				if (IsValid(I + 1, J - 1, isWhite))
				{
					if (!(Chessboard[I + 1, J - 1].IsEmpty))
						moves.Add(Chessboard[I + 1, J - 1]);
				}

				if (I == 1 && IsValid(I + 2, J, isWhite) && Chessboard[I + 1, J].IsEmpty)
				{
					if (Chessboard[I + 2, J].IsEmpty)
						moves.Add(Chessboard[I + 2, J]);
				}
			}

			if (isWhite)
			{
				if (IsValid(I - 1, J, isWhite))
				{
					if (Chessboard[I - 1, J].IsEmpty)
						moves.Add(Chessboard[I - 1, J]);
				}

				if (IsValid(I - 1, J + 1, isWhite))
				{
					if (!(Chessboard[I - 1, J + 1].IsEmpty))
						moves.Add(Chessboard[I - 1, J + 1]);
				}

				if (IsValid(I - 1, J - 1, isWhite))
				{
					if (!(Chessboard[I - 1, J - 1].IsEmpty))
						moves.Add(Chessboard[I - 1, J - 1]);
				}

				if (I == 6 && IsValid(I - 2, J, isWhite) && Chessboard[I - 1, J].IsEmpty)
				{
					if (Chessboard[I - 2, J].IsEmpty)
						moves.Add(Chessboard[I - 2, J]);
				}
			}

			return moves;
		}

		#endregion

		/// <summary>
		/// Checks if a square on the chessboard is valid for a move
		/// </summary>
		/// <param name="I">i coordinate of the square</param>
		/// <param name="J">j coordinate of the square</param>
		/// <param name="isWhite">whether the chessman we want to move is white</param>
		/// <returns>true for empty square or square eligable for fighting, otherwise false</returns>
		private bool IsValid(int I, int J, bool isWhite)
		{
			// first we check that the moves are within of the chessboard											
			bool returnValue = I >= 0 && I <= 7 && J >= 0 && J <= 7						// and then in two cases
							 && (Chessboard[I, J].IsEmpty || Chessboard[I, J].IsWhite != isWhite);  // the first case is when the square is empty
			// Besides answering, this records every enemy-occupied square it accepts in Fights and
			// sets FightCase, so move generation is also what tells MakeMove which destinations
			// are captures. The && above tests bounds first and short-circuits, so Chessboard is
			// only indexed for 0..7.
			if (returnValue)																			// or has an enemy chessman
			{
				if (Chessboard[I,J].IsWhite != null && Chessboard[I,J].IsWhite != isWhite)		// fights
				{
					Fight f = new Fight();
					f.I = I; f.J = J;
					Fights.Add(f);
					FightCase = true;
				}
			}
			return returnValue;
		}

		// Auxiliary Methods
		private float Round(float f)
		{
			// Rounds to the nearest multiple of 10 so a position with float drift still maps to
			// its square: 119.6 gives 11.96, rounds to 12 and returns 120, and 120 / 20 is row 6.
			// Math.Round on a decimal rounds halves to even, so 25 becomes 20 and 35 becomes 40.
			// Exact square positions are multiples of 20 and never hit a half.
			decimal number = Convert.ToDecimal(f);
			decimal numberPerTen = number / 10;
			decimal roundedNumberPerTen = Math.Round(numberPerTen);
			float returnValue = (float)(roundedNumberPerTen * 10);
			return returnValue;
		}

		#region Picking code

		/// <summary>
		/// The nearest hit along the ray wins across squares and chessmen. On equal distance the
		/// earlier test is kept, and squares are tested first. If nothing is hit, SelectedForce,
		/// SelectedI and SelectedJ keep their last values, and only mousePointsSomething tells the
		/// caller.
		/// </summary>
		private void UpdatePicking()
		{
			Ray cursorRay = CalculateCursorRay(ProjectionMatrix, ViewMatrix);
			mousePointsSomething = false;
			pickedModelName = null;
			float minDist = float.MaxValue;
			bool insideBoundingSphere;

			// Squares picking
			for (int i = 0; i < 8; i++)
			{
				for (int j = 0; j < 8; j++)
				{
					Model model = Squares[i, j].Model;
					Matrix transformMatrix = Squares[i, j].WorldTransforms;

					float? distance = RayIntersectsModel(cursorRay, model, transformMatrix,
														 out insideBoundingSphere);

					// Set on any bounding-sphere hit, even when no triangle is hit.
					if (insideBoundingSphere)
						mousePointsSomething = true;

					if (distance.HasValue && distance < minDist)
					{
						minDist = distance.Value;
						pickedModelName = "Square";
						SelectedForce = null;
						SelectedI = i;
						SelectedJ = j;
					}
				}
			}

			// Chessmans picking
			for (int I = 0; I < 2; I++)
			{
				for (int J = 0; J < 8; J++)
				{
					Model model = Pawns[I, J].Model;
					Matrix transformMatrix = Pawns[I, J].WorldTransforms;

					float? distance = RayIntersectsModel(cursorRay, model, transformMatrix,
														 out insideBoundingSphere);

					if (insideBoundingSphere)
						mousePointsSomething = true;

					if (distance.HasValue && distance < minDist)
					{
						minDist = distance.Value;

						if (I == 0)
							pickedModelName = "Black Pawn";
						else if (I == 1)
							pickedModelName = "White Pawn";

						SelectedForce = Force.Pawn;
						SelectedI = I;
						SelectedJ = J;
					}
				}

				for (int J = 0; J < 2; J++)
				{
					Model model = Knights[I, J].Model;
					Matrix transformMatrix = Knights[I, J].WorldTransforms;

					float? distance = RayIntersectsModel(cursorRay, model, transformMatrix,
														 out insideBoundingSphere);

					if (insideBoundingSphere)
						mousePointsSomething = true;

					if (distance.HasValue && distance < minDist)
					{
						minDist = distance.Value;

						if (I == 0)
							pickedModelName = "Black Knight";
						else if (I == 1)
							pickedModelName = "White Knight";

						SelectedForce = Force.Knight;
						SelectedI = I;
						SelectedJ = J;

					}
				}

				for (int J = 0; J < 2; J++)
				{
					Model model = Bishops[I, J].Model;
					Matrix transformMatrix = Bishops[I, J].WorldTransforms;

					float? distance = RayIntersectsModel(cursorRay, model, transformMatrix,
														 out insideBoundingSphere);

					if (insideBoundingSphere)
						mousePointsSomething = true;

					if (distance.HasValue && distance < minDist)
					{
						minDist = distance.Value;

						if (I == 0)
							pickedModelName = "Black Bishop";
						else if (I == 1)
							pickedModelName = "White Bishop";

						SelectedForce = Force.Bishop;
						SelectedI = I;
						SelectedJ = J;
					}
				}

				for (int J = 0; J < 2; J++)
				{
					Model model = Rooks[I, J].Model;
					Matrix transformMatrix = Rooks[I, J].WorldTransforms;

					float? distance = RayIntersectsModel(cursorRay, model, transformMatrix,
														 out insideBoundingSphere);

					if (insideBoundingSphere)
						mousePointsSomething = true;

					if (distance.HasValue && distance < minDist)
					{
						minDist = distance.Value;

						if (I == 0)
							pickedModelName = "Black Rook";
						else if (I == 1)
							pickedModelName = "White Rook";

						SelectedForce = Force.Rook;
						SelectedI = I;
						SelectedJ = J;

					}
				}

				Model kingModel = Kings[I, 0].Model;
				Matrix kingTransformMatrix = Kings[I, 0].WorldTransforms;

				float? kingDistance = RayIntersectsModel(cursorRay, kingModel, kingTransformMatrix,
													 out insideBoundingSphere);

				if (insideBoundingSphere)
					mousePointsSomething = true;

				if (kingDistance.HasValue && kingDistance < minDist)
				{
					minDist = kingDistance.Value;

					if (I == 0)
						pickedModelName = "The Black King";
					else if (I == 1)
						pickedModelName = "The White King";

					SelectedForce = Force.King;
					SelectedI = I;
					// Kings and queens have one per colour, so their index within the array is 0.
					SelectedJ = 0;

				}

				Model queenModel = Queens[I, 0].Model;
				Matrix queenTransformMatrix = Queens[I, 0].WorldTransforms;

				float? queenDistance = RayIntersectsModel(cursorRay, queenModel, queenTransformMatrix,
													 out insideBoundingSphere);

				if (insideBoundingSphere)
					mousePointsSomething = true;

				if (queenDistance.HasValue && queenDistance < minDist)
				{
					minDist = queenDistance.Value;

					if (I == 0)
						pickedModelName = "The Black Queen";
					else if (I == 1)
						pickedModelName = "The White Queen";

					SelectedForce = Force.Queen;
					SelectedI = I;
					SelectedJ = 0;

				}


			}
		}

		private Ray CalculateCursorRay(Matrix projectionMatrix, Matrix viewMatrix)
		{
			// these are 2d position vectors, representing the mouse coordinates,
			// first on the near clip plane and then on the far clip plane.
			Vector2 screenPosition = new Vector2(CurrentMouseState.X, CurrentMouseState.Y);
			// Depth 0 is the near clip plane and 1 the far plane, so the two unprojected points
			// span the visible depth under the cursor.
			Vector3 nearSource = new Vector3(screenPosition, 0f);
			Vector3 farSource = new Vector3(screenPosition, 1f);

			// use Viewport.Unproject to tell what those two screen space positions
			// would be in world space.  we'll need the projection matrix and view
			// matrix, which we have saved as member variables.  We also need a world
			// matrix, which can just be identity.
			Vector3 nearPoint = GraphicsDevice.Viewport.Unproject(nearSource,
				projectionMatrix, viewMatrix, Matrix.Identity);

			Vector3 farPoint = GraphicsDevice.Viewport.Unproject(farSource,
				projectionMatrix, viewMatrix, Matrix.Identity);

			// find the direction vector that goes from the nearPoint to the farPoint
			// and normalize it....
			Vector3 direction = farPoint - nearPoint;
			// Normalised so ray distances are in world units and comparable between models.
			direction.Normalize();

			// and then create a new ray using nearPoint as the source.
			return new Ray(nearPoint, direction);
		}

		/// <summary>
		/// Checks weather a ray intersects a triangle. This uses the Moller-Trumbore
		/// algorithm, "Fast, Minimum Storage Ray-Triangle Intersection".
		/// </summary>
		/// <param name="ray">The calculated ray</param>
		/// <param name="vertex1">The first point of the polygon</param>
		/// <param name="vertex2">The second point of the polygon</param>
		/// <param name="vertex3">The third point of the polygon</param>
		/// <param name="result">The distance from the source vector to the intersection surface or null in case of no intersection point</param>
		private static void RayIntersectsTriangle(ref Ray ray,
								   ref Vector3 vertex1,
								   ref Vector3 vertex2,
								   ref Vector3 vertex3,
								   out float? result)
		{
			// Compute vectors along two edges of the triangle.
			Vector3 edge1, edge2;

			Vector3.Subtract(ref vertex2, ref vertex1, out edge1);
			Vector3.Subtract(ref vertex3, ref vertex1, out edge2);

			// Compute the determinant.
			Vector3 directionCrossEdge2;
			Vector3.Cross(ref ray.Direction, ref edge2, out directionCrossEdge2);

			float determinant;
			Vector3.Dot(ref edge1, ref directionCrossEdge2, out determinant);

			// If the ray is parallel to the triangle plane, there is no collision.
			if (determinant > -float.Epsilon && determinant < float.Epsilon)
			{
				result = null;
				return;
			}

			// float.Epsilon is the smallest positive float, so the test above rejects only a
			// determinant that is zero or subnormal. The sign is not checked, so triangles are hit
			// from either side.
			float inverseDeterminant = 1.0f / determinant;

			// Calculate the U parameter of the intersection point.
			Vector3 distanceVector;
			Vector3.Subtract(ref ray.Position, ref vertex1, out distanceVector);

			float triangleU;
			Vector3.Dot(ref distanceVector, ref directionCrossEdge2, out triangleU);
			triangleU *= inverseDeterminant;

			// Make sure it is inside the triangle.
			if (triangleU < 0 || triangleU > 1)
			{
				result = null;
				return;
			}

			// Calculate the V parameter of the intersection point.
			Vector3 distanceCrossEdge1;
			Vector3.Cross(ref distanceVector, ref edge1, out distanceCrossEdge1);

			float triangleV;
			Vector3.Dot(ref ray.Direction, ref distanceCrossEdge1, out triangleV);
			triangleV *= inverseDeterminant;

			// Make sure it is inside the triangle.
			if (triangleV < 0 || triangleU + triangleV > 1)
			{
				result = null;
				return;
			}

			// Compute the distance along the ray to the triangle.
			float rayDistance;
			Vector3.Dot(ref edge2, ref distanceCrossEdge1, out rayDistance);
			rayDistance *= inverseDeterminant;

			// Is the triangle behind the ray origin?
			if (rayDistance < 0)
			{
				result = null;
				return;
			}

			result = rayDistance;
		}

		/// <summary>
		/// Checks whether a ray intersects a model. This method reads the bounding
		/// sphere and the vertex positions that the custom processor stored in the
		/// model's Tag.
		/// </summary>
		/// <param name="ray">The calculated ray</param>
		/// <param name="model">The model to do the ray-model interesection test</param>
		/// <param name="modelTransform">The world transformation of the model</param>
		/// <param name="insideBoundingSphere">Whether the ray intersects the bounding sphere of the model. If so, this is set to true</param>
		/// <returns>The distance from the source vector to the intersecting surface or null in case of no intersection</returns>
		private static float? RayIntersectsModel(Ray ray, Model model,
								Matrix modelTransform, out bool insideBoundingSphere)
		{
			// Tests in model space: the inverse world moves the ray instead of transforming every
			// vertex, so the bounding sphere and vertices from Tag are used as stored.
			// TransformNormal drops the translation, and every world transform in this game is a
			// pure translation, so the direction keeps unit length and returned distances compare
			// across models.
			Matrix inverseTransform = Matrix.Invert(modelTransform);
			ray.Position = Vector3.Transform(ray.Position, inverseTransform);
			ray.Direction = Vector3.TransformNormal(ray.Direction, inverseTransform);

			Dictionary<string, object> tag = (Dictionary<string, object>)model.Tag;

			if (tag == null)
			{
				throw new InvalidOperationException(
					"Model.Tag is not set correctly. Make sure your model " +
					"was built using the custom TrianglePickingProcessor.");
			}

			// Tag must be a Dictionary holding "BoundingSphere" and "Vertices". The vertices are a
			// flat triangle list, three per triangle, so their count must be a multiple of 3.
			BoundingSphere sphere = (BoundingSphere)tag["BoundingSphere"];

			// First, we'll see if the ray hits this model. (Checking against
			// the model's bounding sphere is a quick and easy way of accomplishing
			// this, and rejecting a large number of impossible collisions early.)
			float? intersectionDistance = sphere.Intersects(ray);

			if (!intersectionDistance.HasValue)
			{
				// the ray didn't hit this model's bounding sphere, so there
				// is no way it can hit the model itself.
				insideBoundingSphere = false;
				return null;
			}
			else
			{
				// if we did hit the bounding sphere, we still have to check
				// against every triangle in the model, to see if we have a
				// triangle that is closer than intersectionDistance.
				float? distance = null;

				Vector3[] vertexData = (Vector3[])tag["Vertices"];

				insideBoundingSphere = true;

				// iterate over all the triangles in our model (3 vertices each)
				for (int i = 0; i < vertexData.Length; i += 3)
				{
					// check to see if this triangle is closer than any we have
					// found so far.
					float? newDistance;
					RayIntersectsTriangle(ref ray,
										  ref vertexData[i],
										  ref vertexData[i + 1],
										  ref vertexData[i + 2],
										  out newDistance);

					// Keeps the closest triangle. The first hit is taken while distance is still
					// null.
					if (newDistance.HasValue && (!distance.HasValue|| newDistance.Value < distance.Value))
					{
						distance = newDistance;
					}
				}

				// if we get to this point, and distance has a value, that
				// is the closest triangle this ray hit.  If it is null
				// though, that means we didn't hit anything.
				return distance;
			}
		}
		#endregion
	}
}
