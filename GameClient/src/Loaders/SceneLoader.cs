using Common.Debug;
using GameClient.Audio;
using GameClient.Managers;
using GameClient.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameClient.Loaders
{
	/// <summary>
	/// Loads scenes by name behind the loading screen. When the engine reports the scene loaded, Load turns true and
	/// SingletonManager calls OnSceneLoaded on its next update, which tells the managers the new scene's type. The main
	/// menu's models read the profile as the scene starts, so the MainMenu scene waits for the sign-in to let it in.
	/// </summary>
	public class SceneLoader
	{
		public enum SceneType
		{
			MainMenu,
			Game,
			Tutorial
		}

		private static SceneLoader instance;
		private static string sceneName;
		private static SceneType sceneType;
		private static AsyncOperation loading;

		public static bool Load { get; private set; }

		/// <summary>
		/// The physics description of the match scene being entered (its data, as PhyBepu.WriteBepuDesc writes it); the
		/// match worker reads it once and clears it.
		/// </summary>
		public static byte[] ScenePhysics { get; set; }

		public SceneLoader()
		{
			if (instance != null)
			{
				SceneManager.sceneLoaded -= instance.SceneWasLoaded;
			}
			instance = this;
			SceneManager.sceneLoaded += SceneWasLoaded;
		}

		public static void LoadScene(string name, SceneType type)
		{
			ClientMonitor.logger.Log(LogTag.PROGRAM_FLOW, "Loading scene " + name + " (" + type + ")");
			// A second request for the scene still loading keeps that load.
			bool loadingIt = loading != null && !loading.isDone && name == sceneName;
			sceneName = name;
			sceneType = type;
			Load = false;
			MainCanvas.ShowLoadingScreen();
			if (!loadingIt) loading = SceneManager.LoadSceneAsync(name);
			loading.allowSceneActivation = type != SceneType.MainMenu || LoginManager.instance != null && LoginManager.instance.SignedIn;
		}

		/// <summary>Lets the scene being loaded start once it is in.</summary>
		public static void AllowSceneActivation()
		{
			loading.allowSceneActivation = true;
		}

		public static void OnSceneLoaded()
		{
			Load = false;
			ClientMonitor.logger.Log(LogTag.PROGRAM_FLOW, sceneName + " scene activated");
			GuiManager.Instance.SceneWasLoaded(sceneType);
			AudioManager.Instance.SceneWasLoaded(sceneType);
		}

		private void SceneWasLoaded(Scene scene, LoadSceneMode mode)
		{
			// Only the scene asked for last counts; an earlier request still finishing is ignored.
			if (scene.name == sceneName)
			{
				ScenePhysics = UnityEngine.Resources.Load<UnityEngine.TextAsset>("gameserver/maps/" + sceneName)?.bytes;
				Load = true;
			}
		}
	}
}
