// Plain stand-in for the Unity engine, not Unity's code: scene 0 is the one the host built; a scene
// asked for is only recorded, and the host acts on it.
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public int buildIndex { get { return 0; } }
		public string name { get { return SceneManager.sceneName; } }
	}

	public static class SceneManager
	{
		// For the host: the name of the level it built, and the last scene asked for (null when none).
		public static string sceneName = "Level";
		public static string requested;

		public static Scene GetActiveScene() { return new Scene(); }
		public static AsyncOperation LoadSceneAsync(string name) { requested = name; return new AsyncOperation(); }
		public static AsyncOperation LoadSceneAsync(int buildIndex) { requested = buildIndex.ToString(); return new AsyncOperation(); }
	}
}

namespace UnityEngine
{
	public class AsyncOperation { }
}
