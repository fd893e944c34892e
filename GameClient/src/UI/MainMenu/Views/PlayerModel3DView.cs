/*
 * Shows the player's current loadout as a 3D model in the main menu, with a fading preloader on
 * top while parts load. Init waits until the item catalogue has entries, then LoadPlayerModel
 * builds a hidden "Player" object at the scene spawn point and creates one slot view per clothes
 * slot and one for the primary weapon. Each slot view adds a loader component to the model and
 * calls CheckInitialization when its item arrives; the model is revealed only when every
 * registered slot reports loaded. SetItemToSlot and LoadPlayersEquip later swap items in existing
 * slots, showing the preloader again whenever a name changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common;
using GameClient.Inventory.Loaders;
using GameClient.Network;
using UnityEngine;

namespace GameClient.UI.MainMenu.Views
{
    public sealed class PlayerModel3DView : MonoBehaviour
    {
        private GameObject playerModel;
        private CanvasGroup preloader;
        private Rotator rotator;
        /// <summary>
        /// Keyed by equipment slot; filled only by LoadPlayerModel, so SetItemToSlot and
        /// LoadPlayersEquip ignore any slot that was not created there.
        /// </summary>
        private Dictionary<EquipmentSlot, SlotView> equipedSlots = new Dictionary<EquipmentSlot, SlotView>();

        /// <summary>
        /// Wraps one loader component on the player model and reports when its item object exists.
        /// The base constructor calls the abstract InitLoader and SetLoadersOnLoadedCallback before
        /// the derived constructor body runs, so subclasses must not rely on their own
        /// constructor-assigned fields inside those two methods.
        /// </summary>
        private abstract class SlotView
        {
            protected GameObject modelObject;
            private readonly Action onLoaded;
            protected ItemLoader loader;

            public SlotView(BaseItemInfo item, GameObject modelObject, Action onLoaded)
            {
                this.onLoaded = onLoaded;

                // InitLoader adds the component to the shared player model, so each slot view owns
                // one loader on that same GameObject.
                this.loader = InitLoader(item.Slot, modelObject);

                var loader = this.loader as ThirdPersonWeaponLoader;
                if (loader != null)
                {
                    loader.menu = true;
                }

                // The item name is assigned before the loaded callback is subscribed, so a load
                // that finishes during this assignment raises no event; the derived constructors
                // check the loader's state afterwards to cover that case.
                this.loader.ItemName = item.Name;

                SetLoadersOnLoadedCallback();
            }

            public bool IsInitialized { get; protected set; }

            public virtual void LoadItem(string name)
            {
                loader.ItemName = name;
            }

            public virtual string GetLoadedItemName()
            {
                return loader.ItemName;
            }

            protected abstract ItemLoader InitLoader(EquipmentSlot slot, GameObject modelObject);

            protected abstract void SetLoadersOnLoadedCallback();

            /// <summary>
            /// Single completion path for both synchronous and event-driven loads: it stores the
            /// created object, marks the slot ready and calls back into the view's
            /// CheckInitialization.
            /// </summary>
            protected void OnItemLoaded(GameObject item)
            {
                this.modelObject = item;

                this.IsInitialized = true;
                onLoaded();
            }
        }

        private class ClothesSlotView : SlotView
        {
            public ClothesSlotView(BaseItemInfo item, GameObject modelObject, Action onLoaded)
                : base(item, modelObject, onLoaded)
            {
                var loader = this.loader as ClothesLoader;
                // Covers a load that completed synchronously during construction; otherwise the
                // OnClothesCreated callback reports the load later.
                if (loader.Clothes != null && loader.Clothes.Length > 0 && loader.Clothes[0] != null)
                    OnItemLoaded(loader.Clothes[0]);
            }

            /// <summary>
            /// Hat gets the hat loader and torso or legs skins share the clothes loader; any other
            /// slot logs a warning and gets no loader.
            /// </summary>
            protected override ItemLoader InitLoader(Common.EquipmentSlot slot, GameObject modelObject)
            {
                switch (slot)
                {
                    case EquipmentSlot.Hat:
                        return modelObject.AddComponent<ThirdPersonHatLoader>();
                    case EquipmentSlot.TorsoSkin:
                    case EquipmentSlot.LegsSkin:
                        return modelObject.AddComponent<ThirdPersonClothesLoader>();
                    default:
                        Debug.LogWarning("Can't init loader for the slot: " + slot.ToString());
                        return null;
                }
            }

            /// <summary>
            /// Relies on the loader being a ClothesLoader and treats the first element of Clothes
            /// as the slot's model object.
            /// </summary>
            protected override void SetLoadersOnLoadedCallback()
            {
                (loader as ClothesLoader).OnClothesCreated +=
                    delegate(ClothesLoader clothesChanges)
                    {
                        OnItemLoaded(clothesChanges.Clothes[0]);
                    };
            }
        }

        private class WeaponSlotView : SlotView
        {
            private ThirdPersonWeaponLoader thirdPersonWeaponLoader;
            private Animator skinAnimator;
            /// <summary>
            /// Hash is computed once per slot view so SetAnimation does not rehash the parameter
            /// name on every weapon change.
            /// </summary>
            private int weaponTypeParameter = Animator.StringToHash ("weaponType");

            public WeaponSlotView(BaseItemInfo item, GameObject modelObject, Animator skinAnimator, Action onLoaded)
                : base(item, modelObject, onLoaded)
            {
                this.thirdPersonWeaponLoader = this.loader as ThirdPersonWeaponLoader;
                this.skinAnimator = skinAnimator;

                // A weapon already present right after construction means the load completed
                // synchronously, so completion and animation setup are applied here instead of
                // waiting for OnWeaponCreated.
                if (thirdPersonWeaponLoader.Weapon != null)
                {
                    OnItemLoaded(thirdPersonWeaponLoader.Weapon);
                    SetAnimation();
                }
            }

            protected override ItemLoader InitLoader(Common.EquipmentSlot slot, GameObject modelObject)
            {
                if (slot == EquipmentSlot.PrimaryWeapon)
                {
                    return modelObject.AddComponent<ThirdPersonWeaponLoader>();
                }

                Debug.LogWarning("Can't init loader for the slot: " + slot.ToString());
                return null;
            }

            /// <summary>
            /// Fires on every weapon load, including later swaps through LoadItem, so the IK and
            /// animator weapon type follow each new weapon.
            /// </summary>
            protected override void SetLoadersOnLoadedCallback()
            {
                (loader as WeaponLoader).OnWeaponCreated +=
                    delegate(WeaponLoader weaponChanges)
                    {
                        OnItemLoaded(weaponChanges.Weapon);
                        SetAnimation();
                    };
            }

            /// <summary>
            /// Turns on weapon IK and hand IK with a timer value of 1, then passes the loader's
            /// WeaponType to the skin animator's integer parameter so the pose matches the weapon.
            /// </summary>
            private void SetAnimation()
            {
                thirdPersonWeaponLoader.IkActive = true;
                thirdPersonWeaponLoader.weaponIkController.handsIkController.isIkActive = true;
                thirdPersonWeaponLoader.weaponIkController.handsIkController.ikTimer = 1f;
                
                skinAnimator.SetInteger(weaponTypeParameter, thirdPersonWeaponLoader.WeaponType);
            }
        }

        /// <summary>
        /// StartCoroutine runs the wait up to its first yield immediately, so if the item catalogue
        /// is already filled LoadPlayerModel runs inside this call, before the preloader reference
        /// below is assigned.
        /// </summary>
        public void Init()
        {
            StartCoroutine(WaitForEquipItemsLoaded(() => {
                LoadPlayerModel();
            }));

            preloader = UiExtensions.FindChildComponent<CanvasGroup>(transform, "3dPlayerModelPreloader*");
        }

        /// <summary>
        /// Shows the preloader only when the slot currently holds a different item name;
        /// CheckInitialization hides it once the slot's loader reports the new item.
        /// </summary>
        public void SetItemToSlot(BaseItemInfo t)
        {
            if (!equipedSlots.ContainsKey(t.Slot))
                return;

            if (equipedSlots[t.Slot].GetLoadedItemName() != t.Name)
                SetPreloaderState(true);

            equipedSlots[t.Slot].LoadItem(t.Name);
        }

        /// <summary>
        /// Called by every slot view on load; returns early while any slot is still loading, and
        /// after the last one resets the skin animator, restores the model from zero scale to full
        /// size and hides the preloader.
        /// </summary>
        public void CheckInitialization()
        {
            foreach (var val in equipedSlots.Values)
            {
                if (!val.IsInitialized)
                    return;
            }

            playerModel.GetComponent<SkinAnimationLoader>().ResetAnimator();
            playerModel.transform.localScale = Vector3.one;
            SetPreloaderState(false);
        }

        /// <summary>
        /// Does nothing when the profile has no current loadout; otherwise builds the model once,
        /// because the spawn point object it positions against is destroyed here.
        /// </summary>
        void LoadPlayerModel()
        {
            if (LobbyNet.instance.CurrentProfile.CurrentLoadout != null)
            {
                var loadout = LobbyNet.instance.CurrentProfile.CurrentLoadout;
                playerModel = new GameObject("Player");
                // Zero scale keeps the model invisible until CheckInitialization sees every slot
                // loaded.
                playerModel.transform.localScale = Vector3.zero;

                Transform spawnPoint = GameObject.Find("spawnPoint").transform;
                playerModel.transform.localPosition = spawnPoint.localPosition;
                playerModel.transform.localRotation = spawnPoint.localRotation;
                Destroy(spawnPoint.gameObject);

                SkinAnimationLoader skinAnimationLoader = playerModel.AddComponent<SkinAnimationLoader>();
                skinAnimationLoader.applyRootMotion = false;
                skinAnimationLoader.skipUiMode = false;
                skinAnimationLoader.ItemName = "default";

                // You must init rotator before setting equipment,
                // because some items (Titan hat for example)
                // will disActive rotator on set.
                rotator = transform.Find("Rotator")
                    .GetComponent<Rotator>();
                rotator.SetPlayer(playerModel.transform);
                
                // A slot gets a clothes view only if it is not None, the loadout has a non-null
                // item for it, and all of its bits are set in the clothes slot mask; for example,
                // a slot not included in clothesSlots is skipped even when the loadout has an item
                // there.
                foreach (EquipmentSlot val in Enum.GetValues(typeof(EquipmentSlot)))
                {
                    if (val == EquipmentSlot.None)
                        continue;

                    if (!loadout.Content.ContainsKey(val) || loadout.Content[val] == null)
                        continue;

                    if ((ItemsManager.Instance.clothesSlots & val) != val)
                        continue;


                    equipedSlots[val] = new ClothesSlotView(loadout.Content[val], playerModel, CheckInitialization);
                }

                // The primary weapon slot is created outside the loop, reading that slot directly
                // from the loadout content, and its view drives the skin animator.
                equipedSlots[EquipmentSlot.PrimaryWeapon] = new WeaponSlotView(loadout.Content[EquipmentSlot.PrimaryWeapon],
                    playerModel, skinAnimationLoader.Animator, CheckInitialization);

                MainCanvas.HideLoadingScreen();
            }
        }

        /// <summary>
        /// Re-syncs the model with the current loadout: same filter as LoadPlayerModel but also
        /// admitting the primary weapon, and skipping slots that were never created or already show
        /// the loadout item's name.
        /// </summary>
        public void LoadPlayersEquip()
        {
            var loadout = LobbyNet.instance.CurrentProfile.CurrentLoadout;
            foreach (EquipmentSlot val in Enum.GetValues(typeof(EquipmentSlot)))
            {
                if (val == EquipmentSlot.None)
                    continue;

                if (!loadout.Content.ContainsKey(val) || loadout.Content[val] == null)
                    continue;

                if ((ItemsManager.Instance.clothesSlots & val) != val && val != EquipmentSlot.PrimaryWeapon)
                    continue;

                if (!equipedSlots.ContainsKey(val) || equipedSlots[val].GetLoadedItemName() == loadout.Content[val].Name)
                    continue;

                SetPreloaderState(true);
                SetItemToSlot(loadout.Content[val]);
            }
        }

        /// <summary>
        /// Polls once per frame until the catalogue has at least one item; a null and an empty
        /// collection both keep it waiting.
        /// </summary>
        IEnumerator WaitForEquipItemsLoaded(Action onInitComplete)
        {
            while (ItemsManager.Instance.EquipItems == null || ItemsManager.Instance.EquipItems.Count == 0)
            {
                yield return null;
            }

            onInitComplete();
        }

        /// <summary>
        /// Raises alpha by the frame time, so a fade from 0 takes about one second; for example at
        /// 0.98 with a frame of 0.03 the sum reaches 1.01, the loop stops and alpha is set to
        /// exactly 1.
        /// </summary>
        IEnumerator ShowPreloader()
        {
            while (preloader.alpha + Time.deltaTime < 1)
            {
                preloader.alpha += Time.deltaTime;
                yield return null;
            }

            preloader.alpha = 1;
        }

        /// <summary>
        /// A no-op until Init has found the preloader. StopAllCoroutines cancels every coroutine on
        /// this component, including a running fade and the catalogue wait started by Init.
        /// </summary>
        void SetPreloaderState(bool enabled)
        {
            if (preloader != null)
            {
                if (enabled)
                {
                    StopAllCoroutines();
                    preloader.gameObject.SetActive(true);
                    StartCoroutine(ShowPreloader());
                }
                else
                {
                    StopAllCoroutines();
                    preloader.gameObject.SetActive(false);
                    preloader.alpha = 0;
                }
            }
        }
    }
}
