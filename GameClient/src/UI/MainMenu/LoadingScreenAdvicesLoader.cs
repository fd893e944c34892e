/*
 * Singleton label on the loading screen that shows the localized advice texts in a random order,
 * one per SwitchText call.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections.Generic;

namespace GameClient.UI.MainMenu
{
	public class LoadingScreenAdvicesLoader : MonoBehaviour
	{
		public static LoadingScreenAdvicesLoader Instance { get; private set; }
		public float FadeTime = 0.5f;

		private System.Random rand = new System.Random();

		private string[] texts;
		private Text label;

		private int currentTextIndex;

		private void Awake()
		{
			if (Instance)
			{
				// A second instance removes only this component and keeps the first one as
				// Instance.
				Destroy(this);
				return;
			}
			Instance = this;

			label = GetComponent<Text>();
			Init(LocalizationManager.instance.loadingScreenAdvicesTexsts);
			SwitchText();
		}

		private void Init(LinkedList<string> advices)
		{
			if (advices != null)
			{
				texts = new string[advices.Count];
				// Sorting by a random key shuffles the advices once. A null list leaves texts
				// null, and SwitchText then does nothing.
				texts = advices.OrderBy(x => rand.Next()).ToArray();
			}
		}

		public void SwitchText()
		{
			if (texts == null || texts.Length == 0)
				return;
			// Wraps to the first text after the last one, so the shuffled order repeats.
			if (currentTextIndex > texts.Length - 1)
				currentTextIndex = 0;
			label.text = texts[currentTextIndex++];
		}
	}
}
