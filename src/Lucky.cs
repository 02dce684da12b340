namespace Un
{

	// Called by the game's library once hpfixer has patched it: Init at the end of
	// GameManager.BeginGameSession, Play in place of PlayerManager.IsInventoryFull, GetAll in place
	// of PuzzleTokenData.GetAll, and PuzzleDrain at the start of PuzzleGame.OnUpdate.
	public static class Lucky
	{
		// The puzzle updates since the game session began.
		public static int Drained;

		public static void Init ()
		{
			Drained = 0;
		}

		public static bool Play (int itemCount)
		{
			return false;
		}

		public static int[] GetAll (int count)
		{
			// Every token is of kind 0, so every token matches.
			return new int[count];
		}

		public static void PuzzleDrain ()
		{
			Drained++;
		}

	}

}
