/*
 * Pops up a detail card for one item, showing its localized name, description and level, plus as
 * many stat rows as the card has. The level comes from the player's possession when the item is
 * owned and is 1 otherwise, and it also picks which set of stats is shown. A pointer press on the
 * card hides it.
 */
using Common;
using GameClient.Network;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
	public class DetailedItemStatsView
	{
		private Text nameLabel;
		private Text levelLabel;
		private Text descriptionLabel;
		private StatsLine[] statsLines;

		private string currentLevelPatternLocalized;

		private Animation animation;

		private bool isVisible;

		public DetailedItemStatsView(Transform transform)
		{
			nameLabel = transform.FindChildComponent<Text>("Background/ItemName");
			levelLabel = transform.FindChildComponent<Text>("Background/ItemLevel");
			descriptionLabel = transform.FindChildComponent<Text>("Background/Description");

			animation = transform.GetComponent<Animation>();

			transform.GetComponent<SelectableItemHandler>().OnPointerDownCallback = Hide;

			isVisible = transform.GetComponent<CanvasGroup>().alpha != 0.0f;

			var statsTransform = transform.Find("Background/Lines");

			statsLines = new StatsLine[statsTransform.childCount];

			for (int i = 0; i < statsLines.Length; i++)
			{
				statsLines[i] = new StatsLine(statsTransform.GetChild(i));
			}

			// Fetched once; SetLevelLabel passes the level as the only format argument.
			currentLevelPatternLocalized = LocalizationManager.instance.GetLocalizedValue("CurrentLevelX");
		}

		/// <summary>
		/// Show replays the show animation even when the card is already visible, while Hide only
		/// animates when it is visible.
		/// </summary>
		public void Show(EquipItemInfo item)
		{
			isVisible = true;

			var level = GetItemLevel(item);

			SetName(item.Name);
			SetLevelLabel(level);
			SetDescription(item.Name);
			// Stats is looked up by this level, e.g. an unowned item always shows its level 1
			// stats.
			SetStats(item.Slot, item.Stats[level]);

			animation.PlayQueued(CommonAnimations.ShowCanvasGroupScale.ToString(), QueueMode.PlayNow);
		}

		public void Hide()
		{
			if (isVisible)
			{
				isVisible = false;
				animation.PlayQueued(CommonAnimations.HideCanvasGroupScale.ToString(), QueueMode.PlayNow);
			}
		}

		private void SetName(string name)
		{
			nameLabel.text = LocalizationManager.instance.GetLocalizedValue(name);
		}

		private void SetLevelLabel(int level)
		{
			levelLabel.text = string.Format(currentLevelPatternLocalized, level.ToString());
		}

		private void SetStats(EquipmentSlot slot, EquipItemStats stats)
		{
			int statsSetted = 0;

			// Non-zero stats fill the rows in order; once the rows run out, later stats are
			// skipped, and the loop below hides every unused row.
			for (byte i = 0; i < stats.Length; i++)
			{
				if (statsSetted < statsLines.Length && stats[i].stat != 0)
				{
					statsLines[statsSetted++].Show(slot, i, stats[i]);
				}
			}

			for (; statsSetted < statsLines.Length; statsSetted++)
			{
				statsLines[statsSetted].Hide();
			}
		}

		private void SetDescription(string itemName)
		{
			descriptionLabel.text = LocalizationManager.instance.GetLocalizedValue(itemName + "Description");
		}

		private int GetItemLevel(EquipItemInfo item)
		{
			var possession = item as EquipItemPossession;

			if (possession != null)
			{
				return possession.Level;
			}

			return 1;
		}

		private sealed class StatsLine : GameClient.UI.MainMenu.Views.Arsenal.StatsLineBase
		{
			private Text unitNameLabel;
			private TiledImageProgressbar ratingProgressbar;

			/// <summary>
			/// These rows use the base active-state visibility and add a unit label.
			/// </summary>
			public StatsLine(Transform transform) : base(transform)
			{
				unitNameLabel = transform.FindChildComponent<Text>("Points");
				ratingProgressbar = new TiledImageProgressbar(transform.FindChildComponent<Image>("Rating"));
			}

			public override void Show(EquipmentSlot slot, int statIndex, EquipItemDisplayStat stat)
			{
				base.Show(slot, statIndex, stat);
				SetUnitLabel(slot, statIndex);
			}

			private void SetUnitLabel(EquipmentSlot slot, int statIndex)
			{
				// Unit key example: stat 2 of a PrimaryWeapon reads
				// characteristic2PrimaryWeaponUnit.
				string unitName = LocalizationManager.instance.GetLocalizedValue("characteristic" + statIndex.ToString() + slot.ToString() + "Unit");

				unitNameLabel.text = unitName;
			}
		}
	}
}
