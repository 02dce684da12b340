// A stand-in of the game, not the game: it does the game's part with Assembly-CSharp.dll from its
// own folder, the stand-in or the patched copy, and prints each answer.
using System;

class Game
{
	static void Main ()
	{
		GameManager gameManager = new GameManager ();
		gameManager.BeginGameSession ();
		Console.WriteLine ("session started: " + gameManager.sessionStarted);
		Console.WriteLine ("inventory full with 20 items: " + new PlayerManager ().IsInventoryFull (20));
		Console.WriteLine ("tokens: " + string.Join (" ", new PuzzleTokenData ().GetAll (6)));
		PuzzleGame puzzleGame = new PuzzleGame ();
		for (int i = 0; i < 3; i++)
			puzzleGame.OnUpdate ();
		Console.WriteLine ("puzzle updates: " + puzzleGame.updates);
	}
}
