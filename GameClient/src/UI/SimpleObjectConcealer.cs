/*
 * Shows and hides a GameObject by switching its active flag at once, with no fade. Visibility is
 * read from activeSelf, so an object under an inactive parent still counts as visible.
 */
using UnityEngine;
using UnityEngine.Events;

namespace GameClient.UI
{
	public class SimpleObjectConcealer : IObjectConcealer
	{
		protected GameObject gameObject;

		public SimpleObjectConcealer(GameObject gameObject)
		{
			this.gameObject = gameObject;
		}

		public virtual bool IsVisible { get { return gameObject.activeSelf; } }

		public virtual void Show()
		{
			if (gameObject.activeSelf)
			{
				return;
			}
			gameObject.SetActive(true);
		}

		public virtual void Hide()
		{
			if (!gameObject.activeSelf)
			{
				return;
			}
			gameObject.SetActive(false);
		}
	}
}
