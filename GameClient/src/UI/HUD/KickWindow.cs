using GameClient.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.HUD
{
	/// <summary>
	/// The idle-kick warning of the HUD: the KickWindow object of the HUD canvas and its text. Does
	/// nothing while there is no HUD.
	/// </summary>
	public static class KickWindow
	{
		private static Transform canvas;
		private static GameObject window;

		private static GameObject Window
		{
			get
			{
				if (canvas != GuiManager.GuiCanvas || (canvas != null && window == null))
				{
					canvas = GuiManager.GuiCanvas;
					var found = canvas == null ? null : canvas.FindChildRecursively("KickWindow");
					window = found == null ? null : found.gameObject;
				}
				return window;
			}
		}

		public static void Enable()
		{
			if (Window != null && !window.activeSelf)
			{
				window.SetActive(true);
			}
		}

		public static void Disable()
		{
			if (Window != null && window.activeSelf)
			{
				window.SetActive(false);
			}
		}

		public static void SetText(string text)
		{
			if (Window != null)
			{
				window.GetComponentInChildren<Text>(true).text = text;
			}
		}
	}
}
