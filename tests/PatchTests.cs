/*
 * Tests hpfixer by running its entry point, through Run, on a copy of Assembly-CSharp.dll in a
 * fresh temporary folder, then checking the files and console text it leaves. PatchesTheGame loads
 * the patched copy and calls its methods by reflection to see each hook take effect. The other two
 * tests check that an already patched library is refused and that a method removed with Mono.Cecil
 * is reported while the run still finishes. Un.Lucky.Drained is static and shared, so its checked
 * values rely on BeginGameSession resetting it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Cecil;
using Xunit;

public class PatchTests
{
	// Runs hpfixer's entry point in a new folder holding the given library as Assembly-CSharp.dll,
	// as a user runs it from the game's folder, and returns its console output.
	static string Run (string library, out string folder)
	{
		folder = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ());
		Directory.CreateDirectory (folder);
		File.Copy (library, Path.Combine (folder, "Assembly-CSharp.dll"));
		string cwd = Environment.CurrentDirectory;
		TextWriter stdout = Console.Out;
		StringWriter output = new StringWriter ();
		try {
			Environment.CurrentDirectory = folder;
			Console.SetOut (output);
			// The empty array fills Main's args parameter; the finally below puts the console and
			// working folder back even if the entry point throws.
			typeof(Un.Lucky).Assembly.EntryPoint.Invoke (null, new object[] { new string[0] });
		} finally {
			Console.SetOut (stdout);
			Environment.CurrentDirectory = cwd;
		}
		return output.ToString ();
	}

	static string Standin => Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "Assembly-CSharp.dll");

	static object New (Assembly game, string type) => Activator.CreateInstance (game.GetType (type));

	static object Call (object target, string method, params object[] args) => target.GetType ().GetMethod (method).Invoke (target, args);

	static object Field (object target, string name) => target.GetType ().GetField (name).GetValue (target);

	[Fact]
	public void PatchesTheGame ()
	{
		Assert.Contains ("Done", Run (Standin, out string folder));
		Assembly game = Assembly.Load (File.ReadAllBytes (Path.Combine (folder, "Assembly-CSharp-PATCHED.dll")));
		Assert.NotNull (game.GetType ("GameManager").GetField ("UnLuckyPatch", BindingFlags.NonPublic | BindingFlags.Instance));
		Assert.Equal (false, Call (New (game, "PlayerManager"), "IsInventoryFull", 20));
		Assert.Equal (new int[3], Call (New (game, "PuzzleTokenData"), "GetAll", 3));
		object puzzleGame = New (game, "PuzzleGame");
		Call (puzzleGame, "OnUpdate");
		object gameManager = New (game, "GameManager");
		Call (gameManager, "BeginGameSession");
		Assert.Equal (true, Field (gameManager, "sessionStarted"));
		// The first OnUpdate raised Drained, but BeginGameSession then ran Init, which set it back
		// to 0.
		Assert.Equal (0, Un.Lucky.Drained);
		Call (puzzleGame, "OnUpdate");
		// updates reaching 2 shows the game's own OnUpdate body still runs after the hook.
		Assert.Equal (2, Field (puzzleGame, "updates"));
		Assert.Equal (1, Un.Lucky.Drained);
	}

	[Fact]
	public void RefusesAPatchedLibrary ()
	{
		Run (Standin, out string folder);
		Assert.Equal ("Assembly already patched", Run (Path.Combine (folder, "Assembly-CSharp-PATCHED.dll"), out string patchedFolder).Trim ());
		Assert.False (File.Exists (Path.Combine (patchedFolder, "Assembly-CSharp-PATCHED.dll")));
	}

	[Fact]
	public void ReportsAMissingMethod ()
	{
		string library = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ());
		using (ModuleDefinition module = ModuleDefinition.ReadModule (Standin)) {
			TypeDefinition puzzleGame = module.GetType ("PuzzleGame");
			puzzleGame.Methods.Remove (puzzleGame.Methods.First (method => method.Name == "OnUpdate"));
			module.Write (library);
		}
		string output = Run (library, out _);
		Assert.Contains ("ERROR: Did not find PuzzleGame.OnUpdate()", output);
		// A missing method is reported, yet the run carries on to Done.
		Assert.Contains ("Done", output);
	}
}
