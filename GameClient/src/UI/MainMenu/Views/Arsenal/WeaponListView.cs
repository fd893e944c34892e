/*
 * Shows the arsenal weapon list as two tabs, owned weapons and leased weapons, switched by a pair
 * of filter toggles. Start finds the scene objects, builds the two nested list views and sets the
 * starting tab from whether the equipped weapon is a leased item. The public methods hand
 * selection and refresh requests to whichever list the request belongs to. The normal list sorts
 * weapon buttons into arsenal groups, and the lease list takes item ids from its model's
 * lease-over event and applies them one per frame in Update. Every member except UpdateWeaponsList
 * reads the views Start builds, so they are meant to be called after Start.
 */
using System;
using System.Collections.Generic;

using Common.Debug;

using GameClient.UI.MainMenu.Models.ArsenalWindow;
using PossessionKind = Common.PossessionKind;

using UnityEngine;
using UnityEngine.UI;


namespace GameClient.UI.MainMenu.Views.Arsenal
{
    public sealed class WeaponListView : MonoBehaviour, IItemsListView
    {
        /// <summary>
        /// Maps the filter toggles to a possession kind: the getter returns the kind of the first
        /// toggle found switched on, and the setter switches on the toggle for the given kind.
        /// </summary>
        public PossessionKind SelectedPossessionKind
        {
            get
            {
                foreach (var togglePair in possessionKindToggles)
                {
                    if (togglePair.Value.isOn)
                    {
                        return togglePair.Key;
                    }
                }
                // Reached when neither filter toggle is on, which the toggle listeners and
                // BindPossessionKindToggles do not expect.
                throw new Exception("Possession kind isn't selected in the weapons category");
            }

            set
            {
                // The dictionary indexer throws if BindGameObjects has not yet filled the toggles.
                // Unity raises onValueChanged only when isOn actually changes, so setting the kind
                // that is already on runs no listener.
                possessionKindToggles[value].isOn = true;
            }
        }

        /// <summary>
        /// Opens the tab that holds the equipped weapon and selects that list's first button. For
        /// example, if the equipped weapon's id is found in the lease model, the Lease tab is shown
        /// and the first lease tab is selected; otherwise the Normal tab is used.
        /// </summary>
        public PossessionKind SelectFirst()
        {
            ArsenalPanelModel piecesWindowModel = MainMenuApplication.Instance.Model.ArsenalPanelModel;

            var equippedWeapon = piecesWindowModel.WeaponsListModel.EquippedWeapon;
            // TryFindItem is checked against null here, so an equipped weapon that isn't leased
            // falls through to the Normal branch.
            var leaseItem = piecesWindowModel.LeaseItemsListModel.TryFindItem(equippedWeapon.Id);
            if (leaseItem != null)
            {
                // The tab is switched before the item is selected, so the toggle listener's grid
                // switching runs first.
                SelectedPossessionKind = PossessionKind.Lease;
                leaseItemsView.SelectFirst();
                return PossessionKind.Lease;
            }

            SelectedPossessionKind = PossessionKind.Normal;
            normalItemsView.SelectFirst();
            return PossessionKind.Normal;
        }

        /// <summary>
        /// Chooses the list by the item's runtime type: only a LeaseEquipItemInfo goes to the lease
        /// list, and any other BaseItemInfo goes to the normal list.
        /// </summary>
        public void SelectItem(BaseItemInfo itemInfo)
        {
            if (itemInfo is LeaseEquipItemInfo)
            {
                SelectedPossessionKind = PossessionKind.Lease;
                leaseItemsView.SelectItem(itemInfo);
            }
            else
            {
                SelectedPossessionKind = PossessionKind.Normal;
                normalItemsView.SelectItem(itemInfo);
            }
        }

        /// <summary>
        /// Clears the selection only in the list whose tab is currently on, so a selection left in
        /// the hidden list stays. It throws like the SelectedPossessionKind getter when no filter
        /// toggle is on.
        /// </summary>
        public void UnselectItem()
        {
            if (SelectedPossessionKind == PossessionKind.Normal)
            {
                normalItemsView.UnselectItem();
            }
            else
            {
                leaseItemsView.UnselectItem();
            }
        }

        /// <summary>
        /// The only entry point guarded against running before Start has built normalItemsView;
        /// until then the call does nothing. Only the normal list is rebuilt.
        /// </summary>
        public void UpdateWeaponsList(BaseItemInfo itemToSelect = null)
        {
            if (normalItemsView != null)
            {
                normalItemsView.UpdateWeaponsList(itemToSelect);
            }
        }

        /// <summary>
        /// Refreshes the locked and unlocked state of the normal list's arsenal groups against the
        /// current model.
        /// </summary>
        public void UpdateGroups()
        {
            normalItemsView.UpdateGroups();
        }

        public void ShowMessageAboutLeaseOver()
        {
            leaseItemsView.ShowMessageAboutLeaseOver();
        }

        /// <summary>
        /// The objects must be found first, because BindPossessionKindToggles reads the toggle,
        /// grid, animation and label dictionaries that BindGameObjects fills.
        /// </summary>
        private void Start()
        {
            BindGameObjects();
            BindPossessionKindToggles();
        }

        /// <summary>
        /// Applies at most one lease-over event per frame, so three leases ending in the same frame
        /// are applied over three frames.
        /// </summary>
        private void Update()
        {
            leaseItemsView.UpdateItemsCallbacks();
        }

        /// <summary>
        /// Sets the starting tab from the equipped weapon, then attaches a listener to each toggle.
        /// Each toggle's isOn and its grid's visibility are set before that toggle's own listener
        /// is attached, so this setup does not run that listener.
        /// </summary>
        private void BindPossessionKindToggles()
        {
            ArsenalPanelModel piecesPanelModel = MainMenuApplication.Instance.Model.ArsenalPanelModel;
            var equippedWeapon = piecesPanelModel.WeaponsListModel.EquippedWeapon;
            var leaseItem = piecesPanelModel.LeaseItemsListModel.TryFindItem(equippedWeapon.Id);

            PossessionKind initialFilter = PossessionKind.Normal;
            if (leaseItem != null)
            {
                initialFilter = PossessionKind.Lease;
            }

            // Read once here and captured by the listeners, which check its ArsenalInfoWindow
            // parameter every time a tab changes.
            Animator mainMenuAnimator = MainMenuApplication.Instance.GetComponent<Animator>();
            foreach (var togglePair in possessionKindToggles)
            {
                togglePair.Value.isOn = initialFilter == togglePair.Key;
                possessionKindGrids[togglePair.Key].gameObject.SetActive(initialFilter == togglePair.Key);
                // Only the starting tab plays the glow turn-on, followed by the idle loop queued
                // to start after it, and gets the enabled label color. The other tab's label keeps
                // the color it has in the scene.
                if (togglePair.Key == PossessionKind.Lease && initialFilter == PossessionKind.Lease)
                {
                    filterAnimations[PossessionKind.Lease].PlayQueued(FILTER_GLOW_TURN_ON_ANIM_NAME, QueueMode.PlayNow);
                    filterAnimations[PossessionKind.Lease].PlayQueued(FILTER_GLOW_IDLE_ANIM_NAME, QueueMode.CompleteOthers);
                    leaseItemsLabel.color = enabledFilterColor;
                }
                if (togglePair.Key == PossessionKind.Normal && initialFilter == PossessionKind.Normal)
                {
                    filterAnimations[PossessionKind.Normal].PlayQueued(FILTER_GLOW_TURN_ON_ANIM_NAME, QueueMode.PlayNow);
                    filterAnimations[PossessionKind.Normal].PlayQueued(FILTER_GLOW_IDLE_ANIM_NAME, QueueMode.CompleteOthers);
                    normalItemsLabel.color = enabledFilterColor;
                }
                // Each closure captures its own togglePair, since C# gives a foreach variable a
                // new binding on every pass.
                togglePair.Value.onValueChanged.AddListener((isOn) =>
                {
                    if (isOn)
                    {
                        if (togglePair.Key == PossessionKind.Lease)
                        {
                            // The selection moves to the new tab only while the ArsenalInfoWindow
                            // animator flag is true: the other list is cleared and the first item
                            // of this list is selected.
                            if (mainMenuAnimator.GetBool("ArsenalInfoWindow"))
                            {
                                normalItemsView.UnselectItem();
                                leaseItemsView.SelectFirst();
                            }
                            leaseItemsLabel.color = enabledFilterColor;
                            filterAnimations[PossessionKind.Lease].PlayQueued(FILTER_GLOW_TURN_ON_ANIM_NAME, QueueMode.PlayNow);
                            filterAnimations[PossessionKind.Lease].PlayQueued(FILTER_GLOW_IDLE_ANIM_NAME, QueueMode.CompleteOthers);
                            // The toggle being switched on also plays the turn-off glow on the
                            // other toggle, with StopAll cutting off that toggle's idle loop; the
                            // off branch below only changes the label color.
                            filterAnimations[PossessionKind.Normal].PlayQueued(FILTER_GLOW_TURN_OFF_ANIM_NAME, QueueMode.PlayNow, PlayMode.StopAll);
                        }
                        else
                        {
                            if (mainMenuAnimator.GetBool("ArsenalInfoWindow"))
                            {
                                leaseItemsView.UnselectItem();
                                normalItemsView.SelectFirst();
                            }
                            normalItemsLabel.color = enabledFilterColor;
                            filterAnimations[PossessionKind.Normal].PlayQueued(FILTER_GLOW_TURN_ON_ANIM_NAME, QueueMode.PlayNow);
                            filterAnimations[PossessionKind.Normal].PlayQueued(FILTER_GLOW_IDLE_ANIM_NAME, QueueMode.CompleteOthers);
                            filterAnimations[PossessionKind.Lease].PlayQueued(FILTER_GLOW_TURN_OFF_ANIM_NAME, QueueMode.PlayNow, PlayMode.StopAll);
                        }
                        // Shows only the grid of the kind just switched on and hides every other
                        // grid.
                        foreach (var gridsPair in possessionKindGrids)
                        {
                            gridsPair.Value.gameObject.SetActive(togglePair.Key == gridsPair.Key);
                        }
                    }
                    else
                    {
                        if (togglePair.Key == PossessionKind.Lease)
                        {
                            leaseItemsLabel.color = disabledFilterColor;
                        }
                        else
                        {
                            normalItemsLabel.color = disabledFilterColor;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Fills the kind-keyed dictionaries from child objects, then builds the two list views.
        /// The grids must be stored before the views are constructed, because both constructors
        /// take them. Constructing NormalItemsView also fills and refreshes its list at once.
        /// </summary>
        private void BindGameObjects()
        {
            possessionKindToggles[PossessionKind.Normal] = transform.FindChildComponent<Toggle>("Filters*/ToggleNormal*");
            possessionKindToggles[PossessionKind.Lease] = transform.FindChildComponent<Toggle>("Filters*/ToggleLease*");

            filterAnimations[PossessionKind.Normal] = transform.FindChildComponent<Animation>("Filters*/ToggleNormal*/GlowAnim*");
            filterAnimations[PossessionKind.Lease] = transform.FindChildComponent<Animation>("Filters*/ToggleLease*/GlowAnim*");

            possessionKindGrids[PossessionKind.Normal] = transform.FindChild("WeaponsScrollView*/WeaponGroupsGrid*");
            possessionKindGrids[PossessionKind.Lease] = transform.FindChild("WeaponsScrollView*/LeaseWeaponsGrid*");

            // The labels are searched under the toggles' own transforms, so they can only be found
            // after the toggles are stored.
            normalItemsLabel = possessionKindToggles[PossessionKind.Normal].transform.FindChildComponent<Text>("Label*");
            leaseItemsLabel = possessionKindToggles[PossessionKind.Lease].transform.FindChildComponent<Text>("Label*");

            normalItemsView = new NormalItemsView(
                transform.FindChild("WeaponsScrollView*/GroupsPrefabsPool*"),
                transform.FindChild("WeaponsScrollView*/ButtonsPrefabsPool*"),
                possessionKindGrids[PossessionKind.Normal]);
            leaseItemsView = new LeaseItemsView(
                transform.FindChild("WeaponsScrollView*/LeasePrefabsPool*"),
                possessionKindGrids[PossessionKind.Lease]);
        }

        /// <summary>
        /// Lease tab of the list: one LeaseItemTab per item in the lease model, taken from a pool
        /// in the same order as the model's AllItems.
        /// </summary>
        private sealed class LeaseItemsView : IItemsListView
        {
            /// <summary>
            /// The item manager must exist before FillItemsList, which takes one tab from it for
            /// each leased item.
            /// </summary>
            public LeaseItemsView(Transform prefabsPool, Transform grid)
            {
                itemsToggleGroup = grid.GetComponent<ToggleGroup>();

                this.prefabsPool = prefabsPool;
                this.grid = grid;
                InitItemsManager();

                FillItemsList();
            }

            public PossessionKind SelectFirst()
            {
                // Does nothing on an empty lease list, but still reports Lease.
                if (prefabsManager.UsedPrefabsCount != 0)
                {
                    LeaseItemTab leaseItemTab = prefabsManager.TakeUsed(0);
                    leaseItemTab.SetSelected();
                }
                return PossessionKind.Lease;
            }

            /// <summary>
            /// Linear search by item id; only the first matching tab is selected.
            /// </summary>
            public void SelectItem(BaseItemInfo itemInfo)
            {
                for (int i = 0; i < prefabsManager.UsedPrefabsCount; ++i)
                {
                    if (prefabsManager.TakeUsed(i).ItemId == itemInfo.Id)
                    {
                        prefabsManager.TakeUsed(i).SetSelected();
                        break;
                    }
                }
            }

            /// <summary>
            /// Unselects the first selected tab it finds and stops there.
            /// </summary>
            public void UnselectItem()
            {
                for (int i = 0; i < prefabsManager.UsedPrefabsCount; ++i)
                {
                    if (prefabsManager.TakeUsed(i).GetIsSelected())
                    {
                        prefabsManager.TakeUsed(i).SetUnselected();
                        break;
                    }
                }
            }

            /// <summary>
            /// Looks up the header and text through the localization keys and shows them in the
            /// shared messages panel.
            /// </summary>
            public void ShowMessageAboutLeaseOver()
            {
                string leaseOverHeader = LocalizationManager.instance.GetLocalizedValue("MessageLeaseOverHeader");
                string leaseOverText = LocalizationManager.instance.GetLocalizedValue("MessageLeaseOverText");
                MainMenuApplication.Instance.View.MessagesPanelView.ShowMessage(leaseOverHeader, leaseOverText);
            }

            /// <summary>
            /// Called each frame from Update; removes one queued id under the same lock the model's
            /// event handler uses to add ids.
            /// </summary>
            public void UpdateItemsCallbacks()
            {
                if (leaseOverItemIds.Count != 0)
                {
                    lock (leaseOverItemIds)
                        UpdateItemCallback(leaseOverItemIds.Dequeue());
                }
            }

            /// <summary>
            /// Gives the tab of every model item with this id a new click handler built from the
            /// current item info. The tab index j is used as the model index j, which holds because
            /// FillItemsList takes tabs in AllItems order.
            /// </summary>
            private void UpdateItemCallback(ulong itemId)
            {
                LeaseItemsListModel leaseItemsList = MainMenuApplication.Instance.Model.ArsenalPanelModel.LeaseItemsListModel;
                ClientMonitor.logger.Log(LogTag.Controller, "Callback for lease item " + itemId + " updating...");
                for (int j = 0; j < leaseItemsList.AllItems.Length; j++)
                {
                    if (leaseItemsList.AllItems[j].Id == itemId)
                    {
                        prefabsManager.TakeUsed(j).UpdateOnClickHandler(leaseItemsList.AllItems[j]);
                        // A tab that was already selected is selected again after its handler
                        // changes.
                        if (prefabsManager.TakeUsed(j).GetIsSelected())
                        {
                            prefabsManager.TakeUsed(j).SetSelected();
                        }
                    }
                }
            }
            /// <summary>
            /// Fills the tab list once from the lease model, then subscribes to the model's
            /// lease-over event for later updates.
            /// </summary>
            private void FillItemsList()
            {
                ClientMonitor.logger.Log(LogTag.Controller, "Fill lease items list...");
                LeaseItemsListModel leaseItemsList = MainMenuApplication.Instance.Model.ArsenalPanelModel.LeaseItemsListModel;
                for (int i = 0; i < leaseItemsList.AllItems.Length; i++)
                {
                    prefabsManager.Take().Init(leaseItemsList.AllItems[i], itemsToggleGroup);
                }
                // The handler only enqueues and never touches tabs, so the model can raise it many
                // times in a row, from its timer thread, without the view changing under it.
                leaseItemsList.onItemLeaseDurationOver += (itemId) =>
                {
                    lock (leaseOverItemIds)
                        leaseOverItemIds.Enqueue(itemId);
                };
            }

            /// <summary>
            /// Child 0 of the pool is the template that createFunc copies when the pool runs short.
            /// Children 1 and up are wrapped as tabs that are ready to use. Child 0 itself is never
            /// handed out.
            /// </summary>
            private void InitItemsManager()
            {
                Transform prefab = prefabsPool.transform.GetChild(0);
                Func<LeaseItemTab> createFunc = () =>
                {
                    return new LeaseItemTab(UnityEngine.Object.Instantiate(prefab));
                };
                prefabsManager = new PrefabButtonsManager<LeaseItemTab>(prefabsPool, createFunc);
                for (int i = 1; i < prefabsPool.childCount; i++)
                {
                    prefabsManager.AddItemIntoPool(new LeaseItemTab(prefabsPool.GetChild(i)));
                }
            }
            /// <summary>
            /// Owns every LeaseItemTab; used indexes follow the order in which FillItemsList took
            /// them.
            /// </summary>
            private PrefabButtonsManager<LeaseItemTab> prefabsManager;

            /// <summary>
            /// Ids of leases that have ended, added from the model's event handler and removed in
            /// UpdateItemsCallbacks, both under a lock on this queue.
            /// </summary>
            private Queue<UInt64> leaseOverItemIds = new Queue<UInt64>(); /* A lot of lease items can be over in the same frame.
                                                                            The lease item info shared for each item that is use it.
                                                                            As result, the callback will be called several of times if we change items list in the callback.*/
            private readonly Transform prefabsPool;
            /// <summary>
            /// Kept from construction; not read by the methods of this class.
            /// </summary>
            private readonly Transform grid;
            /// <summary>
            /// ToggleGroup of the lease grid, passed to each tab in Init so that tabs selected in
            /// this grid are grouped together.
            /// </summary>
            private readonly ToggleGroup itemsToggleGroup;
        }

        /// <summary>
        /// Normal tab of the list: arsenal group views keyed 1 to GroupsMaxAmount, plus pooled
        /// WeaponButtons. Owned weapons sit directly in the grid, and unowned weapons sit inside
        /// their group's view.
        /// </summary>
        private sealed class NormalItemsView : IItemsListView
        {
            /// <summary>
            /// Order matters: both pools are built first, FillGroups uses the groups pool,
            /// UpdateGroups and UpdateWeaponsList need the group dictionary, and the controller's
            /// TryOpenGroup runs before the first fill of the weapon list.
            /// </summary>
            public NormalItemsView(Transform groupsPrefabsPool, Transform buttonsPrefabsPool, Transform groupsGrid)
            {
                this.groupsPrefabsPool = groupsPrefabsPool;
                this.buttonsPrefabsPool = buttonsPrefabsPool;
                this.groupsGrid = groupsGrid;
                toggleGroup = groupsGrid.GetComponent<ToggleGroup>();

                InitButtonsPrefabsManager();
                InitGroupsPrefabsManager();

                FillGroups();
                UpdateGroups();

                MainMenuApplication.Instance.Controller.ArsenalController.WeaponsWindowController.TryOpenGroup();
                UpdateWeaponsList();
            }

            /// <summary>
            /// Keyed by arsenal group number from 1 to GroupsMaxAmount; null until FillGroups runs.
            /// </summary>
            public Dictionary<int, ArsenalGroupView> ArsenalGroupViews
            {
                get;
                private set;
            }

            /// <summary>
            /// A group is locked when its key is above the user's arsenal group. For example, with
            /// UsersArsenalGroup 2 and groups 1 to 4, groups 3 and 4 show their upgradePoints and
            /// currencyAmount requirements and a button that opens LockedGroupPanelView for that
            /// key, while groups 1 and 2 hide the locked overlay. The requirements indexer throws
            /// if a locked group has no entry.
            /// </summary>
            public void UpdateGroups()
            {
                WeaponListModel weaponsListModel = MainMenuApplication.Instance.Model.ArsenalPanelModel.WeaponsListModel;
                Dictionary<int, WeaponListModel.ArsenalGroupOpenRequirement> requirements = weaponsListModel.GroupsRequirements;

                foreach (var arsenalGroup in ArsenalGroupViews)
                {
                    Action callback = null;
                    // arsenal group is locked
                    if (weaponsListModel.UsersArsenalGroup < arsenalGroup.Key)
                    {
                        arsenalGroup.Value.EnableLockedObject(requirements[arsenalGroup.Key].upgradePoints
                                                              , requirements[arsenalGroup.Key].currencyAmount);
                        arsenalGroup.Value.SetLockedObjectButton(callback ?? (callback = () =>
                        {
                            LockedGroupPanelView lockedGroupPanel = MainMenuApplication.Instance.View.ArsenalView.LockedGroupPanelView;
                            lockedGroupPanel.Show(arsenalGroup.Key);
                        }));
                    }
                    else
                    {
                        arsenalGroup.Value.DisableLockedObject();
                    }
                }
            }

            /// <summary>
            /// Unselects every selected button, not only the first one.
            /// </summary>
            public void UnselectItem()
            {
                for (int i = 0; i < buttonsPrefabsManager.UsedPrefabsCount; ++i)
                {
                    if (buttonsPrefabsManager.TakeUsed(i).GetIsSelected())
                    {
                        buttonsPrefabsManager.TakeUsed(i).SetUnselected();
                    }
                }
            }

            /// <summary>
            /// Rebuilds every button from the model: all pooled buttons are hidden, then one is
            /// taken for each weapon in AllWeapons. Owned weapons go straight into the grid, and
            /// unowned ones go into their group's view, either grayed out or showing a cost.
            /// </summary>
            public void UpdateWeaponsList(BaseItemInfo itemToSelect = null)
            {
                // Null only before FillGroups has run.
                if (ArsenalGroupViews == null)
                {
                    return;
                }

                WeaponListModel model = MainMenuApplication.Instance.Model.ArsenalPanelModel.WeaponsListModel;
                buttonsPrefabsManager.HideAll();

                bool isFirstSelected = false;
                var equippedWeapon = model.EquippedWeapon;
                foreach (EquipItemInfo weapon in model.AllWeapons)
                {
                    // Weapons whose group falls outside 1 to GroupsMaxAmount are logged and get no
                    // button. For example, with four groups, a weapon in group 0 or 5 is skipped.
                    if (!ArsenalGroupViews.ContainsKey(weapon.ArsenalGroup))
                    {
                        ClientMonitor.logger.Error(LogTag.Controller, String.Format("Item '{0}' can't be in {1} arsenal group (group requirement must be value from 1 to arsenalGroup possessionLimit)", weapon.Id, weapon.ArsenalGroup));
                        continue;
                    }

                    WeaponButton weaponButton = buttonsPrefabsManager.Take();
                    weaponButton.SetToggleGroup(toggleGroup);
                    // Each callback captures its own weapon and passes the click to
                    // WeaponsWindowController.
                    weaponButton.SetToggleCallback((isOn) =>
                    {
                        MainMenuApplication.Instance.Controller.ArsenalController.WeaponsWindowController.OnWeaponButtonClick(isOn, weapon);
                    });
                    weaponButton.Icon.DownloadIcon(weapon);
                    weaponButton.itemId = weapon.Id;

                    var possessedCategory = model.FindItemInPossessed(weapon.Id);
                    bool isUsersWeapon = (possessedCategory != null);
                    if (isUsersWeapon)
                    {
                        weaponButton.Transform.SetParent(groupsGrid, false);
                        // Each owned button takes the basic group's current sibling index, which
                        // pushes that group down by one. For example, with the basic group at
                        // index 0, weapon A goes to 0 and the group to 1, then weapon B goes to 1
                        // and the group to 2. Owned weapons therefore sit in AllWeapons order just
                        // before the basic group.
                        weaponButton.Transform.SetSiblingIndex(ArsenalGroupViews[ArsenalGroupView.BASIC_ARSENAL_GROUP].transform.GetSiblingIndex());
                        weaponButton.SetRepairLabel(possessedCategory.Health);
                        // Marked equipped when the model's equipped weapon equals the possessed
                        // entry found for this weapon.
                        weaponButton.IsEquipped = equippedWeapon.Equals(possessedCategory);
                        weaponButton.UpgradeAvailableImg.enabled = !possessedCategory.IsMaxLevel;
                        weaponButton.LevelLabel.text = possessedCategory.Level.ToRomanString();
                        weaponButton.UnlockedImage.enabled = true;
                        weaponButton.IconImage.material = null;
                        weaponButton.CostObject.SetActive(false);
                        weaponButton.DecorBg.enabled = true;
                        weaponButton.LevelLabel.enabled = weaponButton.RepairImage.enabled = weaponButton.RepairLabel.enabled = true;
                    }
                    else
                    {
                        ArsenalGroupViews[weapon.ArsenalGroup].AddGameObjectPrefab(weaponButton.Transform);
                        var requirement = weapon.CraftRecipe;
                        // A recipe from an arsenal category above the user's group is shown gray,
                        // with no level, repair or cost, and not equipped.
                        if (requirement.ArsenalCategory > MainMenuApplication.Instance.Model.ArsenalPanelModel.WeaponsListModel.UsersArsenalGroup)
                        {
                            weaponButton.IconImage.material = WeaponButton.GrayScaleMaterial;
                            weaponButton.LevelLabel.enabled = false;
                            weaponButton.RepairImage.enabled = false;
                            weaponButton.RepairLabel.enabled = false;
                            weaponButton.IsEquipped = false;
                            weaponButton.CostObject.SetActive(false);
                            weaponButton.DecorBg.enabled = false;
                            weaponButton.UnlockedImage.enabled = false;
                        }
                        else
                        {
                            weaponButton.UnlockedImage.enabled = true;
                            weaponButton.IconImage.material = null;
                            weaponButton.CostObject.SetActive(!isUsersWeapon);
                            weaponButton.DecorBg.enabled = true;
                            weaponButton.LevelLabel.enabled = isUsersWeapon;
                            weaponButton.RepairImage.enabled = isUsersWeapon;
                            weaponButton.RepairLabel.enabled = isUsersWeapon;
                            // An unowned weapon the user can reach shows its soft-currency craft
                            // cost.
                            weaponButton.CostLabel.text = weapon.CraftRecipe.SoftCurrency.ToString();
                            weaponButton.UpgradeAvailableImg.enabled = false;
                            weaponButton.IsEquipped = false;
                        }
                    }
                    // With no itemToSelect, the flag is set on the first weapon and nothing is
                    // selected. With one, the first button whose id matches is selected; if no id
                    // matches, no button is selected.
                    if (!isFirstSelected)
                    {
                        if (itemToSelect != null)
                        {
                            print("ItemToSelectId = " + itemToSelect.Id + "; weaponId = " + weapon.Id);
                            if (itemToSelect.Id == weapon.Id)
                            {
                                weaponButton.SetSelected();
                                isFirstSelected = true;
                            }
                        }
                        else
                        {
                            isFirstSelected = true;
                        }
                    }
                }
                // Hides the locked overlay of every group that ended up with no weapons, even if
                // UpdateGroups had shown it.
                foreach (var arsenalGroup in ArsenalGroupViews)
                {
                    if (arsenalGroup.Value.GetWeaponsAmount() == 0)
                    {
                        arsenalGroup.Value.DisableLockedObject();
                    }
                }
            }

            /// <summary>
            /// Selects every button whose id matches, without stopping at the first.
            /// </summary>
            public void SelectItem(BaseItemInfo item)
            {
                for (int i = 0; i < buttonsPrefabsManager.UsedPrefabsCount; ++i)
                {
                    var weaponButton = buttonsPrefabsManager.TakeUsed(i);
                    if (weaponButton.itemId == item.Id)
                    {
                        weaponButton.SetSelected();
                    }
                }
            }

            /// <summary>
            /// Selects the button at used index 0, if there is one, and always reports Normal.
            /// </summary>
            public PossessionKind SelectFirst()
            {
                if (buttonsPrefabsManager.UsedPrefabsCount != 0)
                {
                    var weaponButton = buttonsPrefabsManager.TakeUsed(0);
                    weaponButton.SetSelected();
                }
                return PossessionKind.Normal;
            }

            /// <summary>
            /// Takes GroupsMaxAmount group views from the pool, parents each to the grid in order,
            /// and keys them 1 to N. For example, 3 gives keys 1, 2 and 3. With 0 the dictionary is
            /// empty, and UpdateWeaponsList then skips every weapon.
            /// </summary>
            private void FillGroups()
            {
                WeaponListModel arsenalPanelModel = MainMenuApplication.Instance.Model.ArsenalPanelModel.WeaponsListModel;
                int arsenalGroupsAmount = arsenalPanelModel.GroupsMaxAmount;

                ArsenalGroupViews = new Dictionary<int, ArsenalGroupView>(arsenalGroupsAmount);
                for (int i = 1; i <= arsenalGroupsAmount; i++)
                {
                    ArsenalGroupView arsenalGroupView = groupsPrefabsManager.Take();
                    arsenalGroupView.transform.SetParent(groupsGrid, false);
                    ArsenalGroupViews.Add(i, arsenalGroupView.GetComponent<ArsenalGroupView>());
                }
            }

            /// <summary>
            /// Child 0 is the template that createFunc copies when the pool runs short, and
            /// children 1 and up are wrapped as ready buttons.
            /// </summary>
            private void InitButtonsPrefabsManager()
            {
                Transform prefab = buttonsPrefabsPool.transform.GetChild(0);
                Func<WeaponButton> createFunc = () =>
                {
                    return new WeaponButton(UnityEngine.Object.Instantiate(prefab).transform);
                };
                buttonsPrefabsManager = new PrefabButtonsManager<WeaponButton>(buttonsPrefabsPool, createFunc);
                for (int i = 1; i < buttonsPrefabsPool.childCount; i++)
                {
                    buttonsPrefabsManager.AddItemIntoPool(new WeaponButton(buttonsPrefabsPool.GetChild(i)));
                }
            }

            /// <summary>
            /// Unlike the buttons pool, this loop starts at child 0, so the template object is also
            /// put into the pool as a ready group view.
            /// </summary>
            private void InitGroupsPrefabsManager()
            {
                Transform prefab = groupsPrefabsPool.transform.GetChild(0);
                Func<ArsenalGroupView> createFunc = () =>
                {
                    return UnityEngine.Object.Instantiate(prefab).GetComponent<ArsenalGroupView>(); ;
                };
                groupsPrefabsManager = new PrefabButtonsManager<ArsenalGroupView>(groupsPrefabsPool, createFunc);
                for (int i = 0; i < groupsPrefabsPool.childCount; i++)
                {
                    groupsPrefabsManager.AddItemIntoPool(groupsPrefabsPool.GetChild(i).GetComponent<ArsenalGroupView>());
                }
            }
            private PrefabButtonsManager<WeaponButton> buttonsPrefabsManager;
            private PrefabButtonsManager<ArsenalGroupView> groupsPrefabsManager;
            private readonly Transform groupsPrefabsPool;
            private readonly Transform buttonsPrefabsPool;
            private readonly Transform groupsGrid;
            private readonly ToggleGroup toggleGroup;

            /// <summary>
            /// Wraps one weapon button object, finding its child parts once in the constructor so
            /// UpdateWeaponsList can set them directly.
            /// </summary>
            private class WeaponButton : AnimatedButton, IPrefabButton
            {
                /// <summary>
                /// Loaded once for all buttons in the static constructor and applied to the icons
                /// of weapons from groups the user can't reach yet.
                /// </summary>
                public static Material GrayScaleMaterial { get; protected set; }

                public Text CostLabel { get; protected set; }
                public Text LevelLabel { get; protected set; }
                public DownloadableIcon Icon { get; protected set; }
                private Image EquippedImgMain { get; set; }
                public Image UpgradeAvailableImg { get; protected set; }
                public Image DecorBg { get; protected set; }
                public Image UnlockedImage { get; protected set; }
                public RawImage IconImage { get; protected set; }
                public GameObject CostObject { get; protected set; }
                public Image RepairImage { get; protected set; }
                public Transform Transform { get; protected set; }
                public UInt64 itemId { get; set; }
                /// <summary>
                /// Equipped state is nothing more than whether the equipped image is enabled.
                /// </summary>
                public bool IsEquipped
                {
                    get { return EquippedImgMain.enabled; }
                    set { EquippedImgMain.enabled = value; }
                }
                public Text RepairLabel { get; private set; }

                /// <summary>
                /// Shows the health number and colors it by range. For example, 85 gives the
                /// not-damaged color, 70 gives worn, and 59 gives broken; 80 and 60 fall into the
                /// upper band.
                /// </summary>
                public void SetRepairLabel(int weaponHealth)
                {
                    RepairLabel.text = weaponHealth.ToString();
                    if (weaponHealth >= 80)
                    {
                        RepairLabel.color = NOT_DAMAGED_LABEL_COLOR;
                    }
                    else if (weaponHealth >= 60)
                    {
                        RepairLabel.color = WORN_LABEL_COLOR;
                    }
                    else
                    {
                        RepairLabel.color = BROKEN_LABEL_COLOR;
                    }
                }

                static WeaponButton()
                {
                    GrayScaleMaterial = UnityEngine.Resources.Load<Material>("Materials/Grayscale");
                }

                /// <summary>
                /// Child parts are found by path under the button's transform. RepairLabel is
                /// searched under RepairImage, so RepairImage must be found first, and IconImage is
                /// taken from the Icon component's own object.
                /// </summary>
                public WeaponButton(Transform buttonTransform)
                    : base (buttonTransform)
                {
                    Transform = buttonTransform;
                    CostLabel = Transform.FindChildComponent<Text>("toggle*/CostObj*/Text*");
                    LevelLabel = Transform.FindChildComponent<Text>("toggle*/Level*");
                    Icon = Transform.FindChildComponent<DownloadableIcon>("toggle*/WeaponImgFill*/WeaponImg*");
                    EquippedImgMain = Transform.FindChildComponent<Image>("toggle*/EquippedImg*");
                    CostObject = Transform.FindChildObject("toggle*/CostObj*");
                    RepairImage = Transform.FindChildComponent<Image>("toggle*/RepairImage*");
                    RepairLabel = RepairImage.transform.FindChildComponent<Text>("Text*");
                    UpgradeAvailableImg = Transform.FindChildComponent<Image>("UpgradeAvailableImg*");
                    DecorBg = Transform.FindChildComponent<Image>("toggle*/DecorBg*");
                    UnlockedImage = Transform.FindChildComponent<Image>("toggle*/UnlockedImg*");
                    IconImage = Icon.GetComponent<RawImage>();
                }

                /// <summary>
                /// Removing every listener lets UpdateWeaponsList attach one fresh callback when
                /// the button is reused, without earlier weapons' callbacks also firing.
                /// </summary>
                public virtual void OnPrefabHide()
                {
                    toggle.onValueChanged.RemoveAllListeners();
                }

                private static readonly Color32 NOT_DAMAGED_LABEL_COLOR = new Color32(192, 198, 198, 255);
                private static readonly Color32 WORN_LABEL_COLOR = new Color32(208, 149, 23, 255);
                private static readonly Color32 BROKEN_LABEL_COLOR = new Color32(208, 80, 23, 255);
            }
        }

        /// <summary>
        /// Filled by BindGameObjects for Normal and Lease; the indexers on these three dictionaries
        /// throw if they are read before Start.
        /// </summary>
        private Dictionary<PossessionKind, Toggle> possessionKindToggles = new Dictionary<PossessionKind, Toggle>();
        private Dictionary<PossessionKind, Animation> filterAnimations = new Dictionary<PossessionKind, Animation>();
        private Dictionary<PossessionKind, Transform> possessionKindGrids = new Dictionary<PossessionKind, Transform>();

        /// <summary>
        /// Names of the clips played on the filter glow animations: turn-on followed by idle for
        /// the active tab, turn-off for the other one.
        /// </summary>
        private const String FILTER_GLOW_TURN_ON_ANIM_NAME = "ArsenalFilterGlowTurnOn";
        private const String FILTER_GLOW_IDLE_ANIM_NAME = "ArsenalFilterGlowIdle";
        private const String FILTER_GLOW_TURN_OFF_ANIM_NAME = "ArsenalFilterGlowTurnOff";

        /// <summary>
        /// Both views are built in BindGameObjects during Start and stay null until then.
        /// </summary>
        private NormalItemsView normalItemsView;
        private LeaseItemsView leaseItemsView;


        /// <summary>
        /// Label colors for the filter toggles: enabled is set on the tab that is switched on,
        /// disabled on the tab that is switched off.
        /// </summary>
        private readonly Color32 enabledFilterColor = new Color32(243, 187, 22, 255);
        private readonly Color32 disabledFilterColor = new Color32(0, 0, 0, 255);
        private Text normalItemsLabel;
        private Text leaseItemsLabel;
    }
}
