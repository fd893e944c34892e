/*
 * List entry whose labels, background and digit animations are looked up by child name: NameText,
 * RatingText, WorldPositionText and Background. WorldPositionText and RatingText each carry both a
 * Text and an AnimatedDigitsText.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI
{
	public class SimpleScrollingListItem : AutoScrollingListItem
	{
		private Animation worldPositionLabelAnim;
		private Animation ratingLabelAnim;

		public SimpleScrollingListItem(RectTransform rectTransform)
			: base (rectTransform)
		{
			// This needs worldPositionLabel and ratingLabel to be set by the time the base
			// constructor returns.
			worldPositionLabelAnim = worldPositionLabel.GetComponent<Animation>();
			ratingLabelAnim = ratingLabel.GetComponent<Animation>();
		}

		public override AutoScrollingListItem Clone()
		{
			// The clone copies the whole GameObject without a parent and wraps it anew; only the
			// name label is written explicitly, and the other labels keep what the copied object
			// showed.
			var instance = UnityEngine.Object.Instantiate(rectTransform.gameObject).GetComponent<RectTransform>();
			var clone = new SimpleScrollingListItem(instance);
			clone.SetNameLabel(nameLabel.text);
			
			return clone;
		}

		protected override Text FindNameLabel()
		{
			return rectTransform.Find("NameText").GetComponent<Text>();
		}

		protected override Text FindRatingLabel()
		{
			return rectTransform.Find("RatingText").GetComponent<Text>();
		}

		protected override Text FindWorldPositionLabel()
		{
			return rectTransform.Find("WorldPositionText").GetComponent<Text>();
		}

		protected override IObjectConcealer FindBackgroundConcealer()
		{
			return new SimpleObjectConcealer(rectTransform.Find("Background").gameObject);
		}

		protected override AnimatedDigitsText FindPositionTextAnim()
		{
			return rectTransform.Find("WorldPositionText").GetComponent<AnimatedDigitsText>();
		}

		protected override AnimatedDigitsText FindRatingTextAnim()
		{
			return rectTransform.Find("RatingText").GetComponent<AnimatedDigitsText>();
		}
	}
}
