/*
 * Polls MapDescriptionLoader once per frame until it returns non-null text, then writes that text
 * into this object's Text component.
 */
using System.Collections;
using GameClient.Map;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.HUD
{
	public class MapDescriptionTextLoader : MonoBehaviour
	{
		private void Awake()
		{
			StartCoroutine(LoadText());
		}

		private IEnumerator LoadText()
		{
			string text = null;
			while (text == null)
			{
				text = MapDescriptionLoader.GetDescriptionText();
				yield return new WaitForEndOfFrame();
			}

			GetComponent<Text>().text = text;
		}
	}
}
