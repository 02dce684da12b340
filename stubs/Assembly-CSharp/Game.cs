// A stand-in of the game's script library, not the game: the four types that hpfixer looks up,
// each doing a plain version of the game's work.

public class GameManager
{
	public bool sessionStarted;

	public void BeginGameSession ()
	{
		sessionStarted = true;
	}
}

public class PlayerManager
{
	// The inventory's slots.
	const int slots = 12;

	public bool IsInventoryFull (int itemCount)
	{
		return itemCount >= slots;
	}
}

public class PuzzleTokenData
{
	// Token i is of kind i % 6.
	public int[] GetAll (int count)
	{
		int[] tokens = new int[count];
		for (int i = 0; i < count; i++)
			tokens[i] = i % 6;
		return tokens;
	}
}

public class PuzzleGame
{
	public int updates;

	public void OnUpdate ()
	{
		updates++;
	}
}
