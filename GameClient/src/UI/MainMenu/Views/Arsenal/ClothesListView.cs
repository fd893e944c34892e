/*
 * Builds the clothing grid from the clothes panel model and reuses pooled buttons for it. Awake
 * finds the grid and the pool container, then creates the button manager. The pool's first child
 * is the template the manager clones, and its other children are wrapped as ready buttons. Start
 * calls UpdateClothesList, which returns every used button to the manager and then takes one per
 * clothing item. For each item it wires the toggle to the clothes window controller and sets the
 * lock, cost, equipped and selected visuals from the user level and the model. The selection
 * helpers walk the used buttons in index order.
 */
using System;
using Common;
using GameClient.UI.MainMenu.Models.ArsenalWindow;
using GameClient.UI.MainMenu.Views;
using GameClient.UI.MainMenu.Views.Arsenal;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
    /// <summary>
    /// Контроллер scrollview-окна предметов одежды
    /// </summary>
    public sealed class ClothesListView : MonoBehaviour, IReferencingObject
    {
        /// <summary>
        /// Caches the clothes model from the application singleton. UpdateClothesList calls this
        /// itself while the field is still null, so the list also works if nothing called it first.
        /// </summary>
        public void InitReferences()
        {
            model = MainMenuApplication.Instance.Model.ArsenalPanelModel.ClothesPanelModel;
        }

        /// <summary>
        /// Walks the used buttons in order and unselects only the first selected one it finds. Any
        /// later selected buttons stay as they are.
        /// </summary>
        public void UnselectItem()
        {
            int count = prefabsManager.UsedPrefabsCount;
            for (int index = 0; index < count; ++index)
            {
                if (prefabsManager.TakeUsed(index).GetIsSelected())
                {
                    prefabsManager.TakeUsed(index).SetUnselected();
                    break;
                }
            }
        }

        #region Sub-classes
        private class ClothesButton : AnimatedButton, IPrefabButton
        {
            /// <summary>
            /// Shared by every clothes button and loaded once by the static constructor.
            /// UpdateClothesList puts it on the icons of locked items.
            /// </summary>
            public static Material GrayscaleMaterial;        

            #region User info
            public Text CostLabel { get; protected set; }

            public Image CostImage { get; protected set; }

            public DownloadableIcon Icon { get; protected set; }

            public RawImage IconImage { get; protected set; }

            public Image LockedImage { get; protected set; }

            public Image EquippedImage { get; protected set; }

            public Text LockedText { get; protected set; }

            public Image DecorBg { get; private set; }
            #endregion

            public ulong ItemId { get; set; }

            private Image UnlockedImage { get; set; }

            public Transform Transform { get; protected set; }

            /// <summary>
            /// Write-only. Any assignment hides the equipped mark and empties the cost text, and it
            /// shows UnlockedImage only when the value is false. Locking also hides the cost image
            /// and the decor background. Unlocking leaves those two alone, and UpdateClothesList
            /// then sets them from possession.
            /// </summary>
            public bool Locked
            {
                set
                {
                    EquippedImage.enabled = false;
                    UnlockedImage.enabled = !value;
                    
                    if (value)
                    {
                        CostImage.enabled = DecorBg.enabled = false;
                    }
                    
                    CostLabel.text = "";
                }
            }

            /// <summary>
            /// Loads the material from Resources on the first use of the type. If it is missing,
            /// the exception makes the type initializer fail, and no clothes button can be created.
            /// </summary>
            static ClothesButton()
            {
                GrayscaleMaterial = UnityEngine.Resources.Load<Material>("Materials/Grayscale");
                
                if (GrayscaleMaterial == null)
                {
                    throw new NullReferenceException("Grayscale material doesn't found in \"Materials/Grayscale\"");
                }
            }

            /// <summary>
            /// Finds the child UI parts by path under the button transform. The RawImage is read
            /// from the object that holds the downloadable icon, so the grayscale material can be
            /// put on that icon.
            /// </summary>
            public ClothesButton(Transform buttonTransform) : base(buttonTransform)
            {
                Transform = buttonTransform;
                Icon = buttonTransform.FindChildComponent<DownloadableIcon>("WeaponImgFill*/WeaponImg*");
                EquippedImage = buttonTransform.FindChildComponent<Image>("EquippedImg*");
                CostLabel = buttonTransform.FindChildComponent<Text>("CostImg*/Text*");
                CostImage = buttonTransform.FindChildComponent<Image>("CostImg*");
                LockedText = buttonTransform.FindChildComponent<Text>("LockedImage*/Text*");
                LockedImage = buttonTransform.FindChildComponent<Image>("LockedImage*");
                UnlockedImage = buttonTransform.FindChildComponent<Image>("UnlockedImage*");
                DecorBg = buttonTransform.FindChildComponent<Image>("DecorBg*");

                IconImage = Icon.GetComponent<RawImage>();
            }

            /// <summary>
            /// Clears the toggle listeners so that the callback bound for an earlier item does not
            /// stay on the button when it is reused.
            /// </summary>
            public virtual void OnPrefabHide()
            {
                toggle.onValueChanged.RemoveAllListeners();
            }
        }
        #endregion


        /// <summary>
        /// Pool of clothes buttons, built in InitPrefabsManager. It gives out buttons in
        /// UpdateClothesList and is indexed by the selection methods.
        /// </summary>
        private PrefabButtonsManager<ClothesButton> prefabsManager;

        private ClothesPanelModel model;

        private Transform clothesGrid;

        private ScrollRect contentScrollRect;

        private Transform poolParentTransform;

        private void Awake()
        {
            BindGameObjects();
        }

        // Use this for initialization
        void Start()
        {
            // Null means no button is preselected on the first fill.
            UpdateClothesList(null);
        }

        private void BindGameObjects()
        {
            clothesGrid = transform.FindChildComponent<Transform>("ClothesGrid*");
            contentScrollRect = GetComponent<ScrollRect>();
            poolParentTransform = transform.FindChildComponent<Transform>("PrefabsPool*");

            // Runs last because the manager needs poolParentTransform, which is found just above.
            InitPrefabsManager();
        }

        public void UpdateClothesList(BaseItemInfo itemToSelect = null)
        {
            // Returns the previous buttons first, so that calling this again rebuilds the list
            // instead of adding more buttons.
            prefabsManager.HideAll();

            #region checking
            if (model == null)
            {
                InitReferences();
            }
            #endregion
             
            foreach (EquipItemInfo item in model.AllClothes)
            {
                var prefab = prefabsManager.Take();
                prefab.Transform.SetParent(clothesGrid, false);

                // The callback captures this item and passes the toggle state with it to the
                // clothes window controller.
                prefab.SetToggleCallback(isOn =>
                {
                    MainMenuApplication.Instance.Controller.ArsenalController.ClothesWindowController.OnClothesSelect(isOn, item);
                });

                prefab.ItemId = item.Id;
                prefab.SetToggleGroup(clothesGrid.GetComponent<ToggleGroup>());
                prefab.Icon.DownloadIcon(item);

                // An item is unlocked when its required level is at or below the user level. With
                // a requirement of 10, a level 9 user sees it locked and a level 10 user sees it
                // unlocked.
                var isUnlocked = item.LevelRequirement <= MainMenuApplication.Instance.Model.UserInfoModel.UserLevel;

                prefab.LockedImage.enabled = prefab.LockedText.enabled = !isUnlocked;
                // A null material puts the icon back on its default look, and locked icons get the
                // shared grayscale material.
                prefab.IconImage.material = isUnlocked ? null : ClothesButton.GrayscaleMaterial;

                prefab.Locked = !isUnlocked;

                // Only unlocked items get cost, equipped and selection handling. A locked item
                // cannot be preselected through itemToSelect.
                if (isUnlocked)
                {
                    var possessedItem = model.FindItemInPossessed(item.Id);

                    var haveItem = possessedItem != null;

                    // The cost image and the decor background show only for items the user does
                    // not own.
                    prefab.CostImage.enabled = prefab.DecorBg.enabled = !haveItem;

                    if (haveItem)
                    {
                        // The mark is shown when this item is the one equipped in its slot.
                        if (model.EquippedItems.ContainsKey(item.Slot))
                        {
                            prefab.EquippedImage.enabled = item.Id == model.EquippedItems[item.Slot].Id;
                        }
                    }
                    else
                    {
                        // The price shown is the soft currency amount of the item's craft recipe.
                        prefab.CostLabel.text = item.CraftRecipe.SoftCurrency.ToString();
                    }

                    if (itemToSelect != null && item.Id == itemToSelect.Id)
                    {
                        prefab.SetSelected();
                    }

                    // This sets the equipped mark whenever the item is the one equipped in its
                    // slot, whether or not it was found among the possessed items.
                    if (model.EquippedItems.ContainsKey(item.Slot) && item.Id == model.EquippedItems[item.Slot].Id)
                    {
                        prefab.EquippedImage.enabled = true;
                    }
                }
                else
                {
                    // Locked buttons show the localized "LockedUntilLevelX" text, formatted with
                    // the required level.
                    prefab.LockedText.text = string.Format(LocalizationManager.instance.GetLocalizedValue("LockedUntilLevelX"),
                        item.LevelRequirement);
                }
            }
        }

        /// <summary>
        /// Selects every used button whose ItemId matches, without stopping at the first match.
        /// </summary>
        public void SelectItem(BaseItemInfo item)
        {
            for (int index = 0; index < prefabsManager.UsedPrefabsCount; ++index)
            {
                var prefab = prefabsManager.TakeUsed(index);
                if (prefab.ItemId == item.Id)
                {
                    prefab.SetSelected();
                }
            }
        }

        /// <summary>
        /// Does nothing when no button is in use.
        /// </summary>
        public void SelectFirst()
        {
            if (prefabsManager.UsedPrefabsCount != 0)
            {
                prefabsManager.TakeUsed(0).SetSelected();
            }
        }

        /// <summary>
        /// Child 0 of the pool is only a template, cloned each time the manager needs a new button.
        /// Children 1 and up are wrapped directly. A pool with 4 children gives 3 ready buttons,
        /// and child 0 is not added.
        /// </summary>
        private void InitPrefabsManager()
        {
            Transform prefab = poolParentTransform.GetChild(0);

            Func<ClothesButton> constuctor = () => new ClothesButton(UnityEngine.Object.Instantiate(prefab));
            prefabsManager = new PrefabButtonsManager<ClothesButton>(poolParentTransform, constuctor);

            for (int i = 1; i < poolParentTransform.childCount; i++)
            {
                prefabsManager.AddItemIntoPool(new ClothesButton(poolParentTransform.GetChild(i)));
            }
        }
    }
}
