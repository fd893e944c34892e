/*
 * Animates a UI object in and out by fading its CanvasGroup alpha and scaling its RectTransform
 * uniformly. A Prepare method sets the start pose and the target alpha and scale. Each update then
 * moves both a fraction of the way toward those targets. Only the scale decides when the animation
 * ends; one more update then snaps every value to its target and reports completion. Showing
 * shrinks from MaxScale to 1 while fading in, and hiding grows from 1 to MaxScale while fading
 * out.
 */
using System;
using UnityEngine;

namespace GameClient.UI
{
	public class AlphaScaleConcealer : UpdateAnimationObjectConcealer
	{
		public float MaxScale { get; set; }
		public float Speed { get; set; }

		private CanvasGroup canvasGroup;
		protected RectTransform rectTransform;

		protected bool animationCompleted;
		private bool finalBlocksRaycasts;
		private float finalAlpha;
		protected float finalScale;

		protected float defaultScale;
		private float defaultAlpha;
		private float minAlpha;

		private float positionFault;

		public AlphaScaleConcealer(GameObject gameObject) : base(gameObject)
		{
			BindGameObjects(true);
		}

		public AlphaScaleConcealer(GameObject gameObject, bool isVisible) : base(gameObject, isVisible)
		{
			BindGameObjects(isVisible);
		}

		private void BindGameObjects(bool isVisible)
		{
			rectTransform = gameObject.GetComponent<RectTransform>();
			canvasGroup = gameObject.GetComponent<CanvasGroup>();
			if (canvasGroup == null)
			{
				canvasGroup = gameObject.AddComponent<CanvasGroup>();
			}

			canvasGroup.blocksRaycasts = isVisible;
			canvasGroup.alpha = isVisible ? 1 : 0;
			SetDefaultParams();
			// Must run after SetDefaultParams, because the threshold comes from MaxScale and
			// defaultScale: with 1.5 and 1 it is 0.5 × 0.0025 = 0.00125. Later changes to MaxScale
			// do not recompute it.
			SetFault();
		}

		private void SetDefaultParams()
		{
			Speed = 5;
			MaxScale = 1.5f;
			defaultScale = 1;
			defaultAlpha = 1;
			minAlpha = 0;
		}

		protected override void PrepareForHideAnimation()
		{
			canvasGroup.blocksRaycasts = false;
			animationCompleted = false;
			finalBlocksRaycasts = false;

			finalAlpha = 0;
			finalScale = MaxScale;
			canvasGroup.alpha = GetStartHideAlpha();

			float scale = GetStartHideScale();
			rectTransform.localScale = new Vector3(scale, scale, scale);
		}

		protected override void PrepareForShowAnimation()
		{
			canvasGroup.blocksRaycasts = true;
			animationCompleted = false;
			finalBlocksRaycasts = true;

			canvasGroup.alpha = GetStartShowAlpha();
			float scale = GetStartShowScale();
			rectTransform.localScale = new Vector3(scale, scale, scale);
			
			finalAlpha = 1;
			finalScale = 1;
		}

		protected override bool UpdateHideAnimation()
		{
			// PrepareForHideAnimation has already set the hide targets, so the same stepping
			// serves both directions.
			return UpdateShowAnimation();
		}

		protected override bool UpdateShowAnimation()
		{
			// Unity's == reports a destroyed CanvasGroup as null, so the update detaches itself
			// instead of touching a dead object.
			if (canvasGroup == null)
			{
				Debug.LogWarning("Object was destroyed, so set updater = null");
				SetUpdater(null);
				return false;
			}

			if (animationCompleted)
			{
				canvasGroup.blocksRaycasts = finalBlocksRaycasts;
				canvasGroup.alpha = finalAlpha;
				rectTransform.localScale = new Vector3(finalScale, finalScale, finalScale);
				return true;
			}

			canvasGroup.alpha = GetNextAlpha();
			float scale = GetNextScale();
			rectTransform.localScale = new Vector3(scale, scale, scale);
			return false;
		}

		protected virtual float GetNextAlpha()
		{
			// This is exponential easing. With Speed 5 and a 0.016 s frame, each step covers 8% of
			// the remaining gap.
			return Mathf.Lerp(canvasGroup.alpha, finalAlpha, Speed * Time.deltaTime);
		}

		protected virtual float GetNextScale()
		{
			float result = Mathf.Lerp(rectTransform.localScale.x, finalScale, Speed * Time.deltaTime);
			if (Mathf.Abs(result - finalScale) < positionFault)
			{
				result = finalScale;
				animationCompleted = true;
			}
			return result;
		}

		private float GetStartShowScale()
		{
			return MaxScale;
		}

		private float GetStartHideScale()
		{
			return defaultScale;
		}

		private float GetStartShowAlpha()
		{
			// A fully opaque object restarts from transparent. A partly faded one continues from
			// its current alpha, so reversing mid-animation does not jump.
			if (canvasGroup.alpha == defaultAlpha)
			{
				return minAlpha;
			}
			return canvasGroup.alpha;
		}

		private float GetStartHideAlpha()
		{
			if (canvasGroup.alpha == minAlpha)
			{
				return defaultAlpha;
			}
			return canvasGroup.alpha;
		}

		private void SetFault()
		{
			positionFault = Mathf.Abs(MaxScale - defaultScale) * 0.0025f;
		}
	}
}
