/*
 * Shows an equipped item's stats side by side with a target item's first-level stats, colouring
 * each target value by whether it is lower. The set of stat names is read by reflection from the
 * properties of EquipItemStats, and the constructor looks up a pair of labels for each.
 * ShowComparison reads the values by reflection too, fills the equipped column first and then
 * compares each target value against the number already written into the equipped label.
 */
using System.Collections.Generic;
using System.Reflection;
using Common;
using Common.Debug;
using UnityEngine;
using UnityEngine.UI;
using Color32 = UnityEngine.Color32;
using GameClient.Network;

namespace GameClient.UI.MainMenu.Views
{
	public sealed class StatsComparerView
	{
		/// <summary>
		/// Keyed by the property names of EquipItemStats; ShowComparison indexes these by the
		/// property names of the stats object's runtime type, so the two sets of names must match.
		/// </summary>
		private Dictionary < string, Text > equippedItemStatsLabels = new Dictionary <string, Text>();
		private Dictionary < string, Text > targetItemStatsLabels = new Dictionary <string, Text>();
		private Text equippedNameLabel;
		private Text targetNameLabel;
		private string[] statNames;
		private CanvasGroup canvasGroup;

		private Color32 increasedTextColor = new Color32 (255, 201, 23, 255);
		private Color32 decreasedTextColor = new Color32 (135, 135, 135, 255);

		public StatsComparerView(Transform gridTransform)
		{
			equippedNameLabel = gridTransform.FindChildComponent <Text>("ItemNames*/staticVs*/equipped*");
			targetNameLabel = gridTransform.FindChildComponent <Text>("ItemNames*/staticVs*/new*");

			canvasGroup = gridTransform.GetComponent <CanvasGroup>();

			FillStatsNames();

			foreach (string statsName in statNames)
			{
				equippedItemStatsLabels[statsName] = gridTransform.FindChildComponent <Text>(string.Format("{0}*/current*", statsName));

				targetItemStatsLabels[statsName] = gridTransform.FindChildComponent <Text>(string.Format("{0}*/new*", statsName));
			}
		}

		/// <summary>
		/// The equipped labels must be filled before the target loop, because each target value is
		/// compared by parsing the text of the matching equipped label.
		/// </summary>
		public void ShowComparison(EquipItemPossession equippedWeapon, EquipItemInfo  targetWeapon)
		{
			equippedNameLabel.text = LocalizationManager.instance.GetLocalizedValue(equippedWeapon.Name);

			targetNameLabel.text = LocalizationManager.instance.GetLocalizedValue(targetWeapon.Name);

			// A missing equipped stats object is logged and then raised as KeyNotFoundException,
			// leaving the name labels already updated.
			if (equippedWeapon.Stats == null)
			{
				ClientMonitor.logger.Error(LogTag.Client, string.Format("WeaponDisplayStats for weapon {0}(item id: {1}) doesn't setted)",
					equippedWeapon.Name, equippedWeapon.Id), 0);
				throw new KeyNotFoundException(string.Format("WeaponDisplayStats for weapon {0}(item id: {1}) doesn't setted)",
					equippedWeapon.Name, equippedWeapon.Id));
			}

			foreach (PropertyInfo property in equippedWeapon.Stats.GetType().GetProperties())
			{
				// Each property value is unboxed as a float and truncated toward zero, so 12.7 is
				// shown as 12; a property whose value is not a float throws InvalidCastException.
				equippedItemStatsLabels[property.Name].text = string.Format("{0}", (int)((float)property.GetValue(equippedWeapon.Stats, null)));
			}

			if (!targetWeapon.Stats.ContainsKey(1)) // 1 is first level of weapon for everyone
			{
				ClientMonitor.logger.Error(LogTag.Client, string.Format("WeaponDisplayStats for weapon {0}(item id: {1}) doesn't setted)",
					targetWeapon.Name, equippedWeapon.Id), 0);
				throw new KeyNotFoundException(string.Format("WeaponDisplayStats for weapon {0}(item id: {1}) doesn't setted)",
					targetWeapon.Name, equippedWeapon.Id));
			}

			foreach (PropertyInfo property in targetWeapon.Stats[1].GetType().GetProperties())
			{
				targetItemStatsLabels[property.Name].text = string.Format("{0}", (int)((float)property.GetValue(targetWeapon.Stats[1], null)));

				// Example: equipped 40 against target 35 paints 35 grey; 40 against 40 or 45
				// paints the target yellow, so equal values count as not lower.
				if (int.Parse(equippedItemStatsLabels[property.Name].text).CompareTo(int.Parse(targetItemStatsLabels[property.Name].text)) > 0)
				{
					targetItemStatsLabels[property.Name].color = decreasedTextColor;
				}
				else
				{
					targetItemStatsLabels[property.Name].color = increasedTextColor;
				}
			}
		}

		private void FillStatsNames()
		{
			PropertyInfo[] props = typeof (EquipItemStats).GetProperties();
			statNames = new string[props.Length];

			for (int index = 0; index < props.Length; ++index)
			{
				statNames[index] = props[index].Name;
			}
		}

		/// <summary>
		/// Changes only the alpha, not whether the grid can be clicked or receive raycasts.
		/// </summary>
		public void ShowGrid()
		{
			canvasGroup.alpha = 1;
		}

		public void HideGrid()
		{
			canvasGroup.alpha = 0;
		}
	}
}
