/*
 * Lists an item's non-zero stats in rows built from the children of the given transform, filling
 * the rows in stat order and hiding the rest. Rows show and hide through CanvasGroup animations
 * and count their numbers up from the value shown before.
 */
using Common;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
	public sealed class ClothesStatsView
	{
		private StatsLine[] statsLines;

		public ClothesStatsView(Transform transform)
		{
			statsLines = new StatsLine[transform.childCount];

			for (int i = 0; i < transform.childCount; i++)
			{
				statsLines[i] = new StatsLine(transform.GetChild(i));
			}
		}

		public void Show(EquipItemStats stats, EquipmentSlot slot)
		{
			int lineCounter = 0;

			// Zero stats are skipped, and stats beyond the row count are dropped; e.g. with three
			// rows and non-zero stats 0, 2, 3 and 5, only the first three are shown.
			for (byte i = 0; i < stats.Length && lineCounter < statsLines.Length; i++)
			{
				if (stats[i].stat != 0.0f)
				{
					statsLines[lineCounter++].Show(slot, i, stats[i]);
				}
			}

			if (lineCounter < statsLines.Length)
			{
				for (int i = lineCounter; i < statsLines.Length; i++)
				{
					statsLines[i].Hide();
				}
			}
		}

		public void Hide()
		{
			for (int i = 0; i < statsLines.Length; i++)
			{
				statsLines[i].Hide();
			}
		}

		private sealed class StatsLine : GameClient.UI.MainMenu.Views.Arsenal.StatsLineBase
		{
			private Animation mainAnim;
			private Animation nameLabelAnim;
			private Animation iconAnim;
			private AnimatedDigitsText valueAnimatedLabel;

			private int lastValue;

			/// <summary>
			/// Visibility is tracked here, starting from the CanvasGroup alpha, because these rows
			/// fade in and out instead of toggling their active state.
			/// </summary>
			private bool isVisible;
			protected override bool IsVisible
			{
				get { return isVisible; }
			}

			public StatsLine(Transform transform) : base(transform)
			{
				mainAnim = transform.GetComponent<Animation>();
				nameLabelAnim = nameLabel.GetComponent<Animation>();
				iconAnim = icon.GetComponent<Animation>();
				valueAnimatedLabel = valueLabel.GetComponent<AnimatedDigitsText>();

				isVisible = mainAnim.GetComponent<CanvasGroup>().alpha != 0.0f;
			}

			protected override void SetLineVisibility(bool isVisible)
			{
				this.isVisible = isVisible;

				var animation = isVisible ? CommonAnimations.ShowCanvasGroupScale.ToString() : CommonAnimations.HideCanvasGroupScale.ToString();

				mainAnim.PlayQueued(animation, QueueMode.PlayNow);
			}

			protected override void SetValue(int value)
			{
				// lastValue starts at 0, so a row's first value counts up from zero.
				valueAnimatedLabel.PlayLerpTextAnimation(lastValue, value);

				lastValue = value;
			}

			protected override void ConfigurateAndShowIcon()
			{
				iconAnim.PlayQueued(CommonAnimations.ShowGraphic.ToString(), QueueMode.PlayNow);
			}

			protected override void ShowNameLabel()
			{
				nameLabelAnim.PlayQueued(CommonAnimations.ShowCanvasGroupScale.ToString(), QueueMode.PlayNow);
			}
		}
	}
}
