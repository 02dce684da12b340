/*
 * Patches the game's script library in place in memory, then saves it as a separate copy, so that
 * chosen game methods call static methods of Un.Lucky. Main reads the library, stops if the
 * GameManager type already carries the marker field, adds the marker, runs the four patch steps,
 * and writes the copy. Each step picks a type and method by name and hands it to either addHook,
 * which inserts a call at the start or end of a method, or replaceMethod, which makes a method
 * return the result of a Un.Lucky call straight away.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Mono.Cecil;
using Mono.Cecil.Cil;
using System.Reflection;

namespace hpfixer
{

	class MainClass
	{
		public static void Main (string[] args)
		{
			// The library is read from the working directory.
			ModuleDefinition module = ModuleDefinition.ReadModule ("Assembly-CSharp.dll");

			TypeDefinition gameManager = module.GetType ("GameManager");
			if(isPatched(gameManager)){
				Console.WriteLine("Assembly already patched");
				return;
			}
			// The marker is added before any patch step, so the saved copy is refused by a later
			// run.
			markTypePatched (module, gameManager);

			sessionInit (module);

			alphaInv (module);

			puzzDiff (module);

			puzzDrain (module);

			module.Write ("Assembly-CSharp-PATCHED.dll");
			Console.WriteLine ("Done");

		}

		private static void sessionInit (ModuleDefinition module) {
			TypeDefinition gameManager = module.GetType ("GameManager");
			addHook (gameManager, "BeginGameSession", false, 0, true, typeof(Un.Lucky).GetMethod("Init"));
		}

		private static void alphaInv (ModuleDefinition module) {
			TypeDefinition playerManager = module.GetType ("PlayerManager");
			// One argument is passed, so Ldarg 1 loads the first declared parameter, since Ldarg 0
			// is the instance.
			replaceMethod (playerManager, "IsInventoryFull", false, 1, typeof(Un.Lucky).GetMethod("Play"));
		}

		private static void puzzDiff (ModuleDefinition module) {
			TypeDefinition puzzleTokenData = module.GetType ("PuzzleTokenData");
			replaceMethod (puzzleTokenData, "GetAll", false, 1, typeof(Un.Lucky).GetMethod("GetAll"));
		}

		private static void puzzDrain (ModuleDefinition module) {
			TypeDefinition puzzleGame = module.GetType ("PuzzleGame");
			addHook (puzzleGame, "OnUpdate", false, 0, false, typeof(Un.Lucky).GetMethod("PuzzleDrain"));
		}

		private static void markTypePatched(ModuleDefinition module, TypeDefinition type){
			type.Fields.Add(new FieldDefinition("UnLuckyPatch", Mono.Cecil.FieldAttributes.Private | Mono.Cecil.FieldAttributes.SpecialName, module.Import(typeof(int))));
		}

		private static void addHook (TypeDefinition type, string methodName, bool addThisRef, int opCount, bool atEnd, MethodBase targetMethod)
		{
			// Only the first method with a matching name is changed, because the loop returns
			// after it.
			foreach (var method in type.Methods) {
				if (method.Name.Equals (methodName)) {
					ILProcessor il = method.Body.GetILProcessor ();
					Instruction targetMethodRef = il.Create (OpCodes.Call, method.Module.Import (targetMethod));
					if (atEnd){
						int fromIdx = method.Body.Instructions.Count;
						if (addThisRef)
							il.Append (il.Create (OpCodes.Ldarg, 0));
						for (int i = 0; i < opCount; i++) {
							il.Append (il.Create (OpCodes.Ldarg, i + 1));
						}
						il.Append (targetMethodRef);
						// fromIdx-1 still points to the body's original last instruction, because
						// the new instructions were appended after it. That instruction is
						// removed, and a new Ret is appended after the call.
						il.Remove (method.Body.Instructions[fromIdx-1]);
						il.Append (il.Create (OpCodes.Ret));
					}else{
						// Each insert goes before the instruction at index i, and i then moves
						// past it. For example, with one argument the new body starts Ldarg 1,
						// Call, and the original first instruction follows.
						int i = 0;
						if (addThisRef)
							il.InsertBefore (method.Body.Instructions[i++], il.Create (OpCodes.Ldarg, 0));
						for (int j = 0; j < opCount; j++) {
							il.InsertBefore (method.Body.Instructions[i++], il.Create (OpCodes.Ldarg, j + 1));
						}
						il.InsertBefore (method.Body.Instructions[i++], targetMethodRef);
					}
					return;
				}
			}
			Console.WriteLine ("ERROR: Did not find " + type.Name + "." + methodName + "()");
		}

		private static void replaceMethod (TypeDefinition type, String methodName, bool addThisRef, int opCount, MethodBase targetMethod)
		{
			foreach (var method in type.Methods) {
				if (method.Name.Equals (methodName)) {
					ILProcessor il = method.Body.GetILProcessor ();
					Instruction targetMethodRef = il.Create (OpCodes.Call, method.Module.Import (targetMethod));

					int i = 0;
					if (addThisRef)
						il.InsertBefore (method.Body.Instructions[i++], il.Create (OpCodes.Ldarg, 0));
					for (int j = 0; j < opCount; j++) {
						il.InsertBefore (method.Body.Instructions[i++], il.Create (OpCodes.Ldarg, j + 1));
					}
					il.InsertBefore (method.Body.Instructions[i++], targetMethodRef);
					// The Ret comes right after the call, so the call's result is returned and the
					// original body never runs.
					il.InsertBefore (method.Body.Instructions[i++], il.Create (OpCodes.Ret));
					return;
				}
			}
			Console.WriteLine ("ERROR: Did not find " + type.Name + "." + methodName + "()");
		}

		private static bool isPatched (TypeDefinition type)
		{
			// Only the field name is compared, not its type or attributes.
			foreach (var field in type.Fields) {
				if (field.Name.Equals ("UnLuckyPatch"))
					return true;
			}
			return false;
		}

	}

}
