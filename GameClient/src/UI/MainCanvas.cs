/*
 * Persistent root canvas that owns the loading screen. Awake registers the single instance, keeps
 * it across scene loads and opens the loading screen. The static methods then build the screen on
 * demand, fill its progress bar and destroy it, and each of them needs Awake to have run first.
 */
using System;
using GameClient.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI
{
	public class MainCanvas : MonoBehaviour
	{
		private static MainCanvas instance;

		private Canvas canvas;

		private Transform loadingScreenTransform;
		private Transform progressBar;
		private Transform progress;

		public static Canvas Canvas { get { return instance.canvas; } }

		public static void ShowLoadingScreen(string title = null, bool showAdvices = false)
		{
			// The screen is built once per show, so later calls only change its title and advice
			// text.
			if (!instance.loadingScreenTransform)
			{
				var prefab = UnityEngine.Resources.Load<Transform>("Prefabs/UI/LoadingScreen");
				instance.loadingScreenTransform = Instantiate(prefab);
				instance.loadingScreenTransform.name = prefab.name;
				instance.loadingScreenTransform.transform.SetParent(instance.transform, false);

				var image = instance.loadingScreenTransform.Find("ScreenImage*").GetComponent<Image>();

				// Each of the four loading sprites has a quarter chance: r = 0.6 falls in the
				// third branch and loads loading_3.
				var r = UnityEngine.Random.value;
				int sprite = 4;

				if (r < 0.25f)
				{
					sprite = 1;
				}
				else if (r < 0.5f)
				{
					sprite = 2;
				}
				else if (r < 0.75f)
				{
					sprite = 3;
				}
				image.sprite = UnityEngine.Resources.Load<Sprite>("Sprites/loading_" + sprite);

				// Making it the first child of the canvas draws it beneath the canvas's other
				// children.
				instance.loadingScreenTransform.transform.SetSiblingIndex(0);

				if (GuiManager.GuiCanvas)
				{
					Destroy(GuiManager.GuiCanvas.gameObject);
				}

				instance.progressBar = instance.loadingScreenTransform.Find("ProgressBar*");
				instance.progress = instance.progressBar.Find("Progress*");
				// The bar fills by scaling Progress on x from 0 to 1.
				instance.progress.transform.localScale = new Vector3(0.0f, 1.0f, 1.0f);
			}

			if (title != null)
			{
				var titleHolder = instance.loadingScreenTransform.Find("ScreenImage*/Title*");
				titleHolder.gameObject.SetActive(true);
				titleHolder.Find("Text*").GetComponent<Text>().text = title;
			}

			if (showAdvices)
			{
				instance.loadingScreenTransform.Find("ScreenImage*/Advices*/Text*").gameObject.SetActive(true);
			}
		}

		public static void AddProgress(float progress)
		{
			if (!instance.progressBar)
			{
				return;
			}

			if (!instance.progressBar.gameObject.activeSelf)
			{
				instance.progressBar.gameObject.SetActive(true);
			}

			// Progress adds to the current fill: 0.7 plus 0.5 gives 1.2, which logs an overflow of
			// 0.2 and caps the fill at 1.
			progress += instance.progress.localScale.x;
			if (progress > 1.0f)
			{
				Debug.LogWarning("Progress overflow: " + (progress - 1.0f));
				progress = 1.0f;
			}

			instance.progress.localScale = new Vector3(progress, 1.0f, 1.0f);
		}

		public static void HideLoadingScreen()
		{
			if (instance.loadingScreenTransform)
			{
				Destroy(instance.loadingScreenTransform.gameObject);
			}
		}

		void Awake()
		{
			if (instance)
			{
				// This destroys the earlier MainCanvas component, not its GameObject, before this
				// one takes over.
				Destroy(instance);
			}
			DontDestroyOnLoad(gameObject);
			instance = this;

			canvas = GetComponent<Canvas>();

			ShowLoadingScreen();
		}
	}
}
