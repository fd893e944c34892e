/*
 * Animates trailing dots after a Text's content, e.g. Loading, Loading., Loading.., Loading...,
 * and restores the plain text when stopped.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace GameClient.UI.MainMenu
{
	[RequireComponent(typeof(Text))]
	public class PointAnimatedText : MonoBehaviour
	{
		private const int defaultPointsCount = 3;
		private const float defaultDeltaTime = 0.5f;

		private int pointsCount = defaultPointsCount;
		private float deltaTime = defaultDeltaTime;

		private Text animatedText;
		private string animatedString;

		private bool isAnimating;

		void Awake ()
		{
			animatedText = GetComponent<Text>();
		}

		public void StartAnimation()
		{
			// Stopping first restores the text without dots, so the captured base string never
			// includes dots from the previous run.
			if (isAnimating)
				StopAnimation();

			animatedString = animatedText.text;
			StopAllCoroutines();
			StartCoroutine(Animation());
		}

		public void StartAnimation(int pointsCount)
		{
			this.pointsCount = pointsCount;
			StartAnimation();
		}

		public void StartAnimation(int pointsCount, float deltaTime)
		{
			this.pointsCount = pointsCount;
			this.deltaTime = deltaTime;
			StartAnimation();
		}

		public void StopAnimation()
		{
			// Acts only while animating. It restores the base text and resets the dot count and
			// delay to 3 and 0.5 seconds.
			if (isAnimating)
			{
				StopAllCoroutines();
				animatedText.text = animatedString;
				pointsCount = defaultPointsCount;
				deltaTime = defaultDeltaTime;
				isAnimating = false;
			}
		}

		IEnumerator Animation()
		{
			int pointsNow = 1;
			string currentText = animatedString;
			isAnimating = true;

			while (true)
			{
				// With 3 dots, pointsNow goes 1, 2, 3, adding a dot and waiting deltaTime each
				// time. At 4 the base string is taken back for the next cycle, while the label
				// keeps its three dots for one frame before the first dot returns.
				if (pointsNow++ <= pointsCount)
				{
					currentText += ".";
					animatedText.text = currentText;
					yield return new WaitForSeconds(deltaTime);
				}
				else
				{
					pointsNow = 1;
					currentText = animatedString;
					yield return null;
				}
			}
		}
	}
}
