/*
 * Exposes a UI object's preferred width, preferred height and alpha as plain properties. On first
 * access it fetches the LayoutElement or CanvasGroup from the target, adding one if absent, and
 * caches it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI
{
	public class SizeAndAlphaController
	{
		public SizeAndAlphaController(GameObject target)
		{
			// A null target is only logged; the field stays null and each later component lookup
			// logs a warning.
			if (target == null)
			{
				Debug.LogWarning("Target == null, so controller can not work correctly");
				return;
			}
			this.target = target;
		}

		public float Width
		{
			get
			{
				AddLayoutElement(target);
				return layoutElement.preferredWidth;
			}
			set
			{
				AddLayoutElement(target);
				layoutElement.preferredWidth = value;
			}
		}

		public float Height
		{
			get
			{
				AddLayoutElement(target);
				return layoutElement.preferredHeight;
			}
			set
			{
				AddLayoutElement(target);
				layoutElement.preferredHeight = value;
			}
		}

		public float Alpha
		{
			get
			{
				AddCanvasGroup(target);
				return canvasGroup.alpha;
			}
			set
			{
				AddCanvasGroup(target);
				canvasGroup.alpha = value;
			}
		}

		private GameObject target;
		private LayoutElement layoutElement;
		private CanvasGroup canvasGroup;

		private void AddLayoutElement(GameObject target)
		{
			if (layoutElement != null)
				return;

			if (target == null)
			{
				Debug.LogWarning("target == null, so can not add layout element for it");
				return;
			}

			// An existing LayoutElement is reused, so a second one is not added.
			layoutElement = target.GetComponent<LayoutElement>();
			if (layoutElement == null)
				layoutElement = target.AddComponent<LayoutElement>();
		}

		private void AddCanvasGroup(GameObject target)
		{
			if (canvasGroup != null)
				return;

			if (target == null)
			{
				Debug.LogWarning("target == null, so can not add CanvasGroup for it");
				return;
			}

			canvasGroup = target.GetComponent<CanvasGroup>();
			if (canvasGroup == null)
				canvasGroup = target.AddComponent<CanvasGroup>();
		}
	}
}
