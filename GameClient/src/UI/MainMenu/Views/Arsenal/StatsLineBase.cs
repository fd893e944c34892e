/*
 * Base for one stat row made of Name, Icon and Value children. Show makes the row visible, then
 * sets the localized stat name, an icon picked by stat index, and the value. Subclasses override
 * the virtual hooks to animate these steps instead of toggling active state and enabled flags.
 */
using Common;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
	public class StatsLineBase
	{
		protected GameObject gameObject;
		protected Text nameLabel;
		protected Image icon;
		protected Text valueLabel;

		public StatsLineBase(Transform transform)
		{
			nameLabel = transform.FindChildComponent<Text>("Name");
			icon = transform.FindChildComponent<Image>("Icon");
			valueLabel = transform.FindChildComponent<Text>("Value");

			gameObject = transform.gameObject;
		}

		protected virtual bool IsVisible
		{
			get { return gameObject.activeSelf; }
		}

		public virtual void Show(EquipmentSlot slot, int statIndex, EquipItemDisplayStat stat)
		{
			if (!IsVisible)
			{
				SetLineVisibility(true);
			}

			SetNameLabel(slot, statIndex);
			SetIcon(slot, statIndex);
			// The float stat is truncated, e.g. 12.9 shows as 12.
			SetValue((int)stat.stat);
		}

		public void Hide()
		{
			if (IsVisible)
			{
				SetLineVisibility(false);
			}
		}

		private void SetNameLabel(EquipmentSlot slot, int statIndex)
		{
			string statName = LocalizationManager.instance.GetLocalizedValue("characteristic" + statIndex.ToString() + slot.ToString());

			// The name hook fires only when the text changes.
			if (nameLabel.text != statName)
			{
				nameLabel.text = statName;
				ShowNameLabel();
			}
		}

		private const string SPRITES_PATH = "Sprites/UI/";

		private void SetIcon(EquipmentSlot slot, int statIndex)
		{
			// Sprites under Sprites/UI/<slot> are indexed by stat index; an index past the end
			// keeps the previous icon, and an unchanged sprite skips the icon hook.
			Sprite[] sprites = UnityEngine.Resources.LoadAll<Sprite>(SPRITES_PATH + slot.ToString());

			if (statIndex >= sprites.Length)
			{
				return;
			}

			if (icon.sprite != null && icon.sprite.name == sprites[statIndex].name)
			{
				return;
			}

			icon.sprite = sprites[statIndex];

			ConfigurateAndShowIcon();
		}

		protected virtual void SetLineVisibility(bool isVisible)
		{
			gameObject.SetActive(isVisible);
		}

		protected virtual void SetValue(int value)
		{
			valueLabel.text = value.ToString();
		}

		protected virtual void ConfigurateAndShowIcon()
		{
			icon.enabled = true;
		}

		protected virtual void ShowNameLabel()
		{
			nameLabel.enabled = true;
		}
	}
}
