/*
 * Shows one chain of craft materials, from the first material through its successive
 * BetterRelative entries, as a row of five toggle buttons with the owned amounts. Init must be
 * called with the upgrader, the store model and the shared toggle group before Load. Load checks
 * that and that it was given the chain's first material, sets the localized name, and sets up each
 * button in order. Selecting a button loads that material into the upgrader and makes it the
 * model's target item. Unselecting clears the upgrader.
 */
using GameClient.UI.MainMenu.Models.ArsenalWindow;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
    /// <summary>
    /// Зависимиые от уровня улучшения отображения материала (иконка, цвет имени и т.д.)
    /// </summary>
    public sealed class MaterialChain : MonoBehaviour, IPrefabButton
    {
        /// <summary>
        /// Кнопка, зависимая от уровня улучшения материала
        /// </summary>
        private sealed class MaterialButtonObject
        {
            private Toggle toggle;
            private DownloadableIcon icon;
            private Text label;

            public MaterialButtonObject(Transform objTransform)
            {
                toggle = objTransform.GetComponent<Toggle>();
                icon = objTransform.FindChildComponent<DownloadableIcon>("ImageFill*/Image*");

                label = objTransform.FindChildComponent<Text>("CounterBg*/CounterText*");
            }

            public void Init(CraftMaterial item, StorePanelModel model, MaterialsUpgrader upgrader, ToggleGroup itemsToggleGroup, bool select = false)
            {
                var possession = model.FindMaterialPossession(item.Id);
                // A material the user does not own shows zero.
                var amount = possession == null ? 0 : possession.Amount;

                icon.DownloadIcon(item);
                label.text = amount.ToString();

                toggle.group = itemsToggleGroup;
                // Listeners are removed first because the same buttons are set up again on every
                // Load.
                toggle.onValueChanged.RemoveAllListeners();
                toggle.onValueChanged.AddListener(isOn =>
                {
                    if (isOn)
                    {
                        upgrader.LoadItem(item);
                        model.TargetItem = item;
                    }
                    else
                    {
                        upgrader.Clear();
                    }
                });

                if (select)
                {
                    // A Unity Toggle raises onValueChanged only when isOn changes. A button that
                    // is already on therefore gets its callback invoked by hand, so the upgrader
                    // still loads this material.
                    if (toggle.isOn)
                    {
                        toggle.onValueChanged.Invoke(true);
                    }
                    else
                    {
                        toggle.isOn = true;
                    }
                }
            }

            public void Reset()
            {
                icon.HideIcon();
                label.text = "";
            }
        }

        #region Components
        public Transform Transform { get { return transform; } }
        private StorePanelModel model;

        /// <summary>
        /// Sets the array size. BindGameObjects wraps that many children and Load walks that many
        /// steps along the chain.
        /// </summary>
        private static int MATERIALS_COUNT = 5;
        private MaterialButtonObject[] materialObjects = new MaterialButtonObject[MATERIALS_COUNT];
        private MaterialsUpgrader upgrader;
        private Text nameLabel;

        private ToggleGroup itemsToggleGroup;
        #endregion

        public void Init(MaterialsUpgrader upgrader, StorePanelModel model, ToggleGroup itemsToggleGroup)
        {
            this.upgrader = upgrader;
            this.model = model;
            this.itemsToggleGroup = itemsToggleGroup;
        }

        /// <summary>
        /// Throws if Init has not supplied the upgrader, or if the material has a WorseRelative and
        /// so is not the head of its chain.
        /// </summary>
        public void Load(CraftMaterial firstMaterialInChain, ulong materialToSelectId = 0)
        {
            if (upgrader == null)
            {
                throw new System.NullReferenceException("Material chain isn't inited, call Init first");
            }

            if (firstMaterialInChain.WorseRelative != null)
            {
                throw new System.ArgumentException("Argument must be a first material in the chain");
            }

            // The name label shows the first material's localized name in upper case.
            nameLabel.text = LocalizationManager.instance.GetLocalizedValue(firstMaterialInChain.Name).ToUpper();

            CraftMaterial m = firstMaterialInChain;

            bool selectThisButton = false;
            // Each step sets up one button and moves to the next better material. For a chain A,
            // B, C, D, E with C's Id as materialToSelectId, the third button is selected.
            for (int i = 0; i < materialObjects.Length; i++)
            {
                selectThisButton = m.Id == materialToSelectId;
                materialObjects[i].Init(m, model, upgrader, itemsToggleGroup, selectThisButton);
                m = m.BetterRelative;
            }
        }

        public void OnPrefabHide()
        {
            return;
        }

        private void Awake()
        {
            BindGameObjects();
        }

        private void BindGameObjects()
        {
            // Children 0 to 4, by index, become the material buttons, and the name label is found
            // separately by its path.
            for (int i = 0; i < materialObjects.Length; i++)
            {
                materialObjects[i] = new MaterialButtonObject(transform.GetChild(i));
            }

            nameLabel = transform.FindChildComponent<Text>("Name");
        }
    }
}
