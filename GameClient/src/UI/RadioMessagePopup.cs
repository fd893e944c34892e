/*
 * Popup that shows a text message from a fixed prefab; its label is the child named "Text".
 */
using GameClient.Managers;
using GameClient.UI.MainMenu;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI
{
	public class RadioMessagePopup : PopupObject
	{
		private string text;
		protected Text label;

		public void SetText(string text)
		{
			this.text = text;
			if (label != null)
			{
				label.text = text;
			}
		}

		public override void Show()
		{
			base.Show();
			// Show may have just built the instance, so the text stored by SetText is written
			// again here.
			label.text = text;
		}

		protected override void BindGameObjects(Transform transform)
		{
			base.BindGameObjects(transform);

			label = transform.FindChildComponent<Text>("Text");
		}

		protected override Transform DownloadPrefab()
		{
			return UnityEngine.Resources.Load<Transform>("Prefabs/UI/RadioMessageBox");
		}
	}
}
