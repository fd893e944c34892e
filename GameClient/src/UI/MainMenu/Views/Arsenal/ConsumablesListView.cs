/*
 * Shows the consumable items as a grid of toggle buttons and keeps each button's owned amount and
 * click behaviour in step with the consumables model. Awake binds the child objects and builds the
 * button manager from the pool's first child. Start creates one button per model item and then
 * refreshes them all. Every refresh goes through UpdateItemButton. It looks up the item in the
 * possessed list, binds a toggle callback that opens the upgrade panel with either the catalog
 * entry or the owned entry, writes the amount, and selects the button if asked. The public Show
 * methods and RefreshUserInfo are entry points for outside events, and each ends up in that same
 * method.
 */
using Common;
using GameClient.Network;
using GameClient.UI.MainMenu.Models.ArsenalWindow;
using GameClient.UI.MainMenu.Views;
using GameClient.UI.MainMenu.Views.Arsenal;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
    /// <summary>
    /// Отображает список расходников, реагирует на их покупку.
    /// </summary>
    public sealed class ConsumablesListView : MonoBehaviour
    {
        private class ConsumableButton : AnimatedButton, IPrefabButton
        {
            public DownloadableIcon Icon { get; private set; }

            public Image EquippedImage { get; private set; }

            public Text AmountLabel { get; private set; }

            public Transform Transform { get; private set; }

            /// <summary>
            /// The catalog item this button shows. FillConsumablesList sets it, and every lookup by
            /// item Id compares against it.
            /// </summary>
            public EquipItemInfo ItemInfo { get; set; }

            public ConsumableButton(Transform buttonTransform) : base(buttonTransform)
            {
                Transform = buttonTransform;
                Icon = buttonTransform.FindChildComponent<DownloadableIcon>("WeaponImgFill*/WeaponImg*");
                EquippedImage = buttonTransform.FindChildComponent<Image>("EquippedImg*");
                AmountLabel = buttonTransform.FindChildComponent<Text>("AmountText*");
            }

            /// <summary>
            /// Clears the toggle listeners so that a reused button does not keep the callback of
            /// its earlier item.
            /// </summary>
            public virtual void OnPrefabHide()
            {
                toggle.onValueChanged.RemoveAllListeners();
            }
        }

        #region Components
        private PrefabButtonsManager<ConsumableButton> prefabsManager;

        private Transform grid;
        private ScrollRect contentScrollRect;

        private Transform poolParentTransform;

        /// <summary>
        /// Taken from the grid, so all consumable buttons share one toggle group.
        /// </summary>
        private ToggleGroup toggleGroup;

        /// <summary>
        /// The application's animator. The toggle callbacks read its "ArsenalInfoWindow" flag
        /// before hiding the upgrade panel.
        /// </summary>
        private Animator animator;
        #endregion

        /// <summary>
        /// Убирает выделение со всех кнопок в списке.
        /// </summary>
        public void UnselectItem()
        {
            // Unselects only the first selected button found, then returns.
            for (var index = 0; index < prefabsManager.UsedPrefabsCount; ++index)
            {
                if (prefabsManager.TakeUsed(index).GetIsSelected())
                {
                    prefabsManager.TakeUsed(index).SetUnselected();
                    return;
                }
            }
        }

        /// <summary>
        /// Отображает для каждого предмета, есть ли он у пользователя.
        /// </summary>
        /// <param name="itemToSelect"></param>
        public void UpdateConsumablesList(BaseItemInfo itemToSelect = null)
        {
            // Update inventory statuses.
            var model = MainMenuApplication.Instance.Model.ArsenalPanelModel.ConsumablesModel;

            // Only refreshes the buttons already in use. Buttons are created once, in
            // FillConsumablesList.
            for (int i = 0; i < prefabsManager.UsedPrefabsCount; i++)
            {
                ConsumableButton prefabObject = prefabsManager.TakeUsed(i);

                // A button is selected only when its item Id equals itemToSelect's. With
                // itemToSelect Id 7, only the button for item 7 is selected. With null, none is
                // selected, but every amount and callback is still refreshed.
                UpdateItemButton(prefabObject, itemToSelect != null && itemToSelect.Id == prefabObject.ItemInfo.Id);
            }
        }

        public void SelectFirst()
        {
            if (prefabsManager.UsedPrefabsCount != 0)
            {
                // Does nothing when the list is empty.
                prefabsManager.TakeUsed(0)
                    .SetSelected();
            }
        }

        /// <summary>
        /// Устанавливает предмет выделенным и запускает его превью.
        /// </summary>
        /// <param name="item"></param>
        public void SelectItem(EquipItemInfo item)
        {
            // Selects every used button whose item Id matches, without stopping at the first
            // match.
            for (int i = 0; i < prefabsManager.UsedPrefabsCount; i++)
            {
                if (prefabsManager.TakeUsed(i).ItemInfo.Id == item.Id)
                {
                    prefabsManager.TakeUsed(i).SetSelected();
                }
            }
        }

        /// <summary>
        /// Показывает, что предмет был экипирован.
        /// </summary>
        /// <param name="item"></param>
        public void ShowItemEquipped(EquipItemPossession item)
        {
            // Refreshes all buttons with this item selected, then updates the equipment preview
            // for it.
            UpdateConsumablesList(item);
            MainMenuApplication.Instance.View.EquipmentPreviewView.UpdateSlotPreview(item);
        }

        /// <summary>
        /// Показывает, что предмет был снят.
        /// </summary>
        /// <param name="item"></param>
        public void ShowItemUnequipped(EquipItemPossession item)
        {
            // Refreshes and selects the button for this item's Id, then hides that slot's icon in
            // the equipment preview.
            UpdateItemButton(item, true);
            MainMenuApplication.Instance.View.EquipmentPreviewView.HideIcon(item.Slot);
        }

        /// <summary>
        /// Показывает, что предмет был куплен.
        /// </summary>
        /// <param name="item"></param>
        public void ShowItemBought(EquipItemInfo item)
        {
            UpdateItemButton(item, true);

            // Reads the current loadout from the network profile rather than from the view model.
            var possessedItems = LobbyNet.instance.CurrentProfile.CurrentLoadout.Content;

            // Проверить, надет ли купленный предмет, и обновить экипировку его.
            if (possessedItems.ContainsKey(item.Slot) &&
                possessedItems[item.Slot].Amount != 0)
                MainMenuApplication.Instance.View.EquipmentPreviewView.UpdateSlotPreview(possessedItems[item.Slot]);
        }

        /// <summary>
        /// Обновляет статусы инвентаря предметов.
        /// В отличие от <seealso cref="UpdateConsumablesList"/> не сбрасывает состояние.
        /// </summary>
        public void RefreshUserInfo()
        {
            // Passes each button's current selected state, so a selected button is set selected
            // again and the others are not touched.
            for (int index = 0; index < prefabsManager.UsedPrefabsCount; ++index)
            {
                UpdateItemButton(prefabsManager.TakeUsed(index), prefabsManager.TakeUsed(index).GetIsSelected());
            }
        }

        // Создает элементы списка предметов на основе заранее созданного prefab.
        private void FillConsumablesList()
        {
            // Private and called only from Start. It does not hide earlier buttons first and takes
            // one button per model item, in model order.
            var model = MainMenuApplication.Instance.Model.ArsenalPanelModel.ConsumablesModel;
            
            int count = model.AllItems.Count;

            for (int i = 0; i < count; i++)
            {
                var item = model.AllItems[i];

                var prefab = prefabsManager.Take();
                prefab.Transform.SetParent(grid, false);

                prefab.ItemInfo = item;
                prefab.SetToggleGroup(toggleGroup);
                prefab.Icon.DownloadIcon(item);
            }
        }

        // Обновляет значения, которые отображаются, на кнопке предмета.
        private void UpdateItemButton(ConsumableButton prefab, bool select)
        {
            // The possession is looked up on every call. The callback bound below keeps the entry
            // found at this moment.
            var model = MainMenuApplication.Instance.Model.ArsenalPanelModel.ConsumablesModel;
            var possessedItem = model.FindItemInPossessed(prefab.ItemInfo.Id);
             
            // Если предмет не куплен, то показывать информацию о предмете из каталога.
            if (possessedItem == null)
            {
                prefab.SetToggleCallback(isOn =>
                {
                    // Only the selecting edge opens the panel. The deselecting edge hides it only
                    // while the animator's "ArsenalInfoWindow" flag is set.
                    if (isOn)
                    {
                        MainMenuApplication.Instance.View.ArsenalView.UpgradeItemPanelView.Show(prefab.ItemInfo);
                    }
                    else if (animator.GetBool("ArsenalInfoWindow"))
                    {
                        MainMenuApplication.Instance.View.ArsenalView.UpgradeItemPanelView.Hide();
                    }
                });
            }
            else
            {
                // Иначе показывать информацию об имеющемся предмете.
                prefab.SetToggleCallback(isOn =>
                {
                    if (isOn)
                    {
                        // An owned item opens the panel with its possession entry instead of the
                        // catalog entry.
                        MainMenuApplication.Instance.View.ArsenalView.UpgradeItemPanelView.Show(possessedItem);
                    }
                    else if (animator.GetBool("ArsenalInfoWindow"))
                    {
                        MainMenuApplication.Instance.View.ArsenalView.UpgradeItemPanelView.Hide();
                    }
                });
            }

            if (possessedItem == null)
            {
                // An item the user does not own shows an amount of zero.
                prefab.AmountLabel.text = "0";
            }
            else
            {
                prefab.AmountLabel.text = possessedItem.Amount.ToString();
            }
            
            if (select)
            {
                prefab.SetSelected();
            }
        }

        /// <summary>
        /// Обновляет значения, которые отображаются, на кнопке предмета.
        /// </summary>
        private void UpdateItemButton(EquipItemInfo item, bool select)
        {
            // Finds every used button showing this item's Id and refreshes it through the button
            // overload.
            for (int i = 0; i < prefabsManager.UsedPrefabsCount; ++i)
            {
                ConsumableButton prefab = prefabsManager.TakeUsed(i);
                if (prefab.ItemInfo.Id == item.Id)
                {
                    UpdateItemButton(prefab, select);
                }
            }
        }
        
        private void Awake()
        {
            // Binding must come first, because the manager is built from poolParentTransform.
            BindGameObjects();
            
            InitPrefabsManager();
        }

        // Use this for initialization
        private void Start()
        {
            // Buttons are created before the first refresh because the refresh only walks the
            // buttons in use.
            FillConsumablesList();
            UpdateConsumablesList();

            // The toggle callbacks read this field when they fire, not when they are bound.
            animator = MainMenuApplication.Instance.GetComponent<Animator>();
        }

        // Loading GameObjects that will be frequently accessed during this controller work.
        private void BindGameObjects()
        {
            grid = transform.FindChildComponent<Transform>("Grid*");
            contentScrollRect = GetComponent<ScrollRect>();
            poolParentTransform = transform.FindChildComponent<Transform>("PrefabsPool*");
            // Read from the grid, so the grid must be found on the line above first.
            toggleGroup = grid.GetComponent<ToggleGroup>();
        }

        // Создать менеджер для эффективной прокрутки списка.
        private void InitPrefabsManager()
        {
            // Only child 0 is used, as the template cloned each time the manager needs a new
            // button.
            Transform itemPrefab = poolParentTransform.transform.GetChild(0);

            System.Func<ConsumableButton> constuctor = () => new ConsumableButton(Object.Instantiate(itemPrefab));

            prefabsManager = new PrefabButtonsManager<ConsumableButton>(poolParentTransform, constuctor);
        }
    }
}
