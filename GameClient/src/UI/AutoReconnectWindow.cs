using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI
{
	/// <summary>
	/// The message shown while the lobby connection is being restored: seconds spent of the allowed time, and the
	/// attempt of the allowed attempts.
	/// </summary>
	public class AutoReconnectWindow
	{
		private readonly Transform transform;
		private readonly Text timeText;
		private readonly Text tryText;

		public AutoReconnectWindow(Transform transform)
		{
			this.transform = transform;
			timeText = transform.FindChildComponent<Text>("TimeText*");
			tryText = transform.FindChildComponent<Text>("TryText*");
		}

		public void SetTimeText(int restoreTime, int maxRestoreTime)
		{
			timeText.text = restoreTime + "/" + maxRestoreTime;
		}

		public void SetTryText(int tryCount, int maxTryCount)
		{
			tryText.text = tryCount + "/" + maxTryCount;
		}

		public void Destroy()
		{
			Object.Destroy(transform.gameObject);
		}
	}
}
