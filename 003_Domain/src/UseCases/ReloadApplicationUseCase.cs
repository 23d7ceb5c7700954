/*
 * Restarts a Windows build by launching the executable next to the _Data folder, for example
 * Game_Data giving Game.exe, then quits.
 */
namespace Domain.UseCases
{
	using UnityEngine;

	public class ReloadApplicationUseCase
	{
		public static void Execute()
		{
			System.Diagnostics.Process.Start(Application.dataPath.Replace("_Data", ".exe"));
			Application.Quit();
		}
	}
}
