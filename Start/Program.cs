// The start: plays the Unity player's part. It registers the builders that stand in for the app's
// Unity scenes (the names AppManager loads: Main, BookReader, SceneEmpty) and runs the console
// player on the first scene, Main.
using UnityEngine;

namespace AppStart
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			RegisterScenes();
			Player.Run("Main");
		}

		public static void RegisterScenes()
		{
			Player.RegisterScene("Main", MainScene.Build);
			Player.RegisterScene("BookReader", BookReaderScene.Build);
			Player.RegisterScene("SceneEmpty", SceneEmptyScene.Build);
		}
	}
}
