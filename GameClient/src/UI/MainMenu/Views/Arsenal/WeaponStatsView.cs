/*
 * Shows a weapon's headline stats as animated counters plus a recoil rating text. Each counter
 * reads a fixed index of the given stats, adds the matching characteristic of every modifier
 * fitted to this weapon in the player's loadout, and then animates from the total shown before.
 * The show and hide clips run only when visibility changes.
 */
using Common;
using GameClient.Network;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
	public sealed class WeaponStatsView
	{
		public int LastRecoil { get; private set; }

		private Animation mainAnim;
		private AnimatedDigitsText capacityLabel;
		private AnimatedDigitsText damageLabel;
		private AnimatedDigitsText firerateLabel;
		private AnimatedDigitsText distanceLabel;
		private AnimatedDigitsText magazineLabel;
		private AnimatedDigitsText reloadingLabel;
		private AnimatedDigitsText volumeLabel;
		private Text recoilLabel;

		private bool isVisible;
		private bool diffIsVisible;
		private int lastDamage;
		private int lastDistance;
		private int lastFirerate;
		private int lastMagazine;
		private int lastCapacity;
		private int lastReloading;
		private int lastVolume;

		public WeaponStatsView(Transform transform)
		{
			mainAnim = transform.GetComponent<Animation>();
			mainAnim.enabled = false;
			mainAnim.enabled = true;

			capacityLabel = transform.FindChildComponent<AnimatedDigitsText>("CapacityAmount");
			damageLabel = transform.FindChildComponent<AnimatedDigitsText>("Damage/Amount");
			distanceLabel = transform.FindChildComponent<AnimatedDigitsText>("DistanceAmount");
			firerateLabel = transform.FindChildComponent<AnimatedDigitsText>("FirerateAmount");
			magazineLabel = transform.FindChildComponent<AnimatedDigitsText>("MagazineAmount");
			reloadingLabel = transform.FindChildComponent<AnimatedDigitsText>("ReloadingAmount");
			volumeLabel = transform.FindChildComponent<AnimatedDigitsText>("VolumeAmount");
			recoilLabel = transform.FindChildComponent<Text>("RecoilAmount");

			// Missing show or hide clips are only logged.
			CheckAnimations();

			Hide();
		}

		public void Show(EquipItemInfo item, EquipItemStats stats)
		{
			int newCapacity = (int)stats[7].stat;
			int newDamage = (int)stats[1].stat;
			int newDistance = (int)stats[2].stat;
			int newFirerate = (int)stats[3].stat;
			int newMagazine = (int)stats[6].stat;
			int newReloading = (int)stats[5].stat;
			int newVolume = (int)stats[9].stat;
			int newRecoil = (int)stats[8].stat;

			var userTables = LobbyNet.instance.Users;
			// A zero possession id is treated as not owned, and the modifier pass is skipped.
			var weaponPossession = userTables.possession.First(p => p.item == item.Id);

			if (weaponPossession != 0)
			{
				var currentLoadout = userTables.loadout.First(l => l.account == LobbyNet.instance.CurrentProfile.UserId);

				// Only rows fitted to both this loadout and this weapon's possession are counted.
				userTables.fittedWeaponModifier.EachRow((ulong id, ref FittedWeaponModifier modifier) =>
				{
					if (modifier.loadout == currentLoadout && modifier.weaponPossession == weaponPossession)
					{
						var modifierItem = userTables.possession.GetCopy(modifier.modifierPossession).item;
						var itemDisplay = LobbyNet.instance.Items.itemDisplayStats.First(i => i.item == modifierItem);

						// A modifier item without display stats is skipped; returning ends only
						// this row's callback.
						if (itemDisplay == 0)
						{
							return;
						}

						var itemDisplayStats = LobbyNet.instance.Items.itemDisplayStats.GetCopy(itemDisplay);

						// Each modifier characteristic adds to the counter that reads the same
						// stats index, e.g. characteristic7 goes to the one taken from stats[7].
						newCapacity += (int)itemDisplayStats.characteristic7;
						newDamage += (int)itemDisplayStats.characteristic1;
						newDistance += (int)itemDisplayStats.characteristic2;
						newFirerate += (int)itemDisplayStats.characteristic3;
						newMagazine += (int)itemDisplayStats.characteristic6;
						newReloading += (int)itemDisplayStats.characteristic5;
						newVolume += (int)itemDisplayStats.characteristic9;
						newRecoil += (int)itemDisplayStats.characteristic8;
					}
				});
			}

			// Only these two totals are clamped at zero; the others are shown as summed, even when
			// negative.
			if (newReloading < 0) { newReloading = 0; }
			if (newVolume < 0) { newVolume = 0; }

			// Counters animate from the previous totals, which are 0 on the first Show.
			capacityLabel.PlayLerpTextAnimation(lastCapacity, newCapacity);
			damageLabel.PlayLerpTextAnimation(lastDamage, newDamage);
			distanceLabel.PlayLerpTextAnimation(lastDistance, newDistance);
			firerateLabel.PlayLerpTextAnimation(lastFirerate, newFirerate);
			magazineLabel.PlayLerpTextAnimation(lastMagazine, newMagazine);
			reloadingLabel.PlayLerpTextAnimation(lastReloading, newReloading);
			volumeLabel.PlayLerpTextAnimation(lastVolume, newVolume);

			// Recoil is exposed as a number but shown as a rating bucket, e.g. 35 selects the
			// 21-40 text; anything above 80, including values over 100, selects 81-100, and
			// negative values select 0-20.
			LastRecoil = newRecoil;

			string recoilLocalizationKey;

			if (LastRecoil <= 20)
			{
				recoilLocalizationKey = "0-20";
			}
			else if (LastRecoil <= 40)
			{
				recoilLocalizationKey = "21-40";
			}
			else if (LastRecoil <= 60)
			{
				recoilLocalizationKey = "41-60";
			}
			else if (LastRecoil <= 80)
			{
				recoilLocalizationKey = "61-80";
			}
			else
			{
				recoilLocalizationKey = "81-100";
			}

			recoilLabel.text = LocalizationManager.instance.GetLocalizedValue("characteristic8PrimaryWeapon" + recoilLocalizationKey);

			// These are stored only after the animations, so the next Show animates from these
			// totals.
			lastDamage = newDamage;
			lastDistance = newDistance;
			lastFirerate = newFirerate;
			lastMagazine = newMagazine;
			lastCapacity = newCapacity;
			lastReloading = newReloading;
			lastVolume = newVolume;

			if (!isVisible)
			{
				mainAnim.PlayQueued(CommonAnimations.ShowCanvasGroupScale.ToString(), QueueMode.PlayNow);
				isVisible = true;
			}
		}

		/// <summary>
		/// isVisible starts false, so Hide plays its clip only after a Show.
		/// </summary>
		public void Hide()
		{
			if (isVisible)
			{
				mainAnim.PlayQueued(CommonAnimations.HideCanvasGroupScale.ToString(), QueueMode.PlayNow);
				isVisible = false;
			}
		}

		private void CheckAnimations()
		{
			if (mainAnim[CommonAnimations.HideCanvasGroupScale.ToString()] == null)
			{
				Debug.LogWarning("HideCanvasGroup animation clip is absent, object: " + mainAnim.name);
			}

			if (mainAnim[CommonAnimations.ShowCanvasGroupScale.ToString()] == null)
			{
				Debug.LogWarning("ShowCanvasGroup animation clip is absent, object: " + mainAnim.name);
			}
		}
	}
}
