/*
 * Pooled arsenal tab for a leasable item. The constructor finds the child widgets once, Init fills
 * them from an item and joins a toggle group, and OnPrefabHide undoes that so the tab can be
 * reused. The toggle callback shows the item in the shared upgrade panel or hides the panel.
 */
using Common;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views.Arsenal {
	public sealed class LeaseItemTab : AnimatedButton, IPrefabButton {	
		public Transform Transform {get; private set;}

		public ulong ItemId {get; private set;} //Equip item id

		private Text costLabel;

		private Image lockedImage;

		private Text lockedLabel;

		private DownloadableIcon icon;

		public LeaseItemTab(Transform transform) : base(transform) {
			Transform = transform;
			costLabel = transform.FindChildComponent<Text> ("CostObj*/Text*");
			lockedImage = transform.FindChildComponent<Image> ("LockedImage*");
			lockedLabel = transform.FindChildComponent<Text> ("LockedImage*/Text*");
			icon = transform.FindChildComponent<DownloadableIcon> ("IconImgFill*/Img*");
		}

		public void Init(LeaseEquipItemInfo item, ToggleGroup toggleGroup) {
			ItemId = item.Id;
			// With worldPositionStays false, the tab keeps its prefab-local layout under the
			// group.
			Transform.SetParent (toggleGroup.transform, false);

			// load icon
			icon.DownloadIcon (item);
			// set cost
			costLabel.text = item.LeaseRecipes[0].CurrencyAmount.ToString();
			// set lock
			int playerLevel = MainMenuApplication.Instance.Model.UserInfoModel.UserLevel;
			// Player level below the requirement shows the lock with the required level.
			if (playerLevel < item.LevelRequirement) 
			{
				lockedImage.enabled = lockedLabel.enabled = true;
				// The localized pattern gets the required level as its only argument.
				lockedLabel.text = string.Format(LocalizationManager.instance.GetLocalizedValue("LockedUntilLevelX"), item.LevelRequirement.ToString());
			}
			else 
			{
				lockedImage.enabled = lockedLabel.enabled = false;
			}
			// Joining the group lets only one tab be on at a time.
			toggle.group = toggleGroup;
			UpdateOnClickHandler (item);
		}

		public void UpdateOnClickHandler(LeaseEquipItemInfo item)
		{
			// The panel is fetched once here and captured by the callback.
			UpgradeItemPanelView upgradesView = MainMenuApplication.Instance.View.ArsenalView.UpgradeItemPanelView;
			SetToggleCallback (isOn => {
				if (isOn) 
				{
					upgradesView.Show (item);
				} 
				else 
				{
					upgradesView.Hide ();
				}
			});
		}

		public void OnPrefabHide() {
			// Listeners go before isOn is cleared, so hiding a pooled tab does not hide the
			// upgrade panel.
			toggle.onValueChanged.RemoveAllListeners();
			// Leaving the group first stops it from keeping this toggle on when it is cleared.
			toggle.group = null;
			toggle.isOn = false;
		}
	}
}
