/*
 * Map info item that shrinks as it moves sideways away from the parent's center.
 */
using GameClient.UI.MainMenu.Views.MatchSearching;
using UnityEngine;

namespace GameClient.UI
{
	public class ScaledMapInfoObject : MapInfoObject
	{
		private RectTransform parentRectTransform;

		public ScaledMapInfoObject(MapInfoObject obj)
			: base(obj.RectTransform)
		{
		}

		public override void Move(MovementDirection direction, float distance)
		{
			base.Move(direction, distance);
			
			// Scale falls off with the square of x over half the parent width: at a quarter width
			// from center, 1 - 0.6 × 0.25 gives 0.85, and at the edge it is 0.4. SetParent must
			// run first.
			float newScale = 1 - 0.6f * Mathf.Pow(transform.localPosition.x * 2.0f / parentRectTransform.sizeDelta.x, 2);
			transform.localScale = new Vector3(newScale, newScale, newScale);
		}

		public override void SetParent(Transform parent)
		{
			base.SetParent(parent);
			parentRectTransform = parent.GetComponent<RectTransform>();
		}
	}
} 
