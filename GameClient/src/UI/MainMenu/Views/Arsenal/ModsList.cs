/*
 * Lists the weapon modifiers that fit one weapon slot and drives a buy, equip and unequip panel
 * for the selected modifier. The constructor records, for each modifier sold through a priced
 * bundle, its price id, soft-currency amount and slot, and wires the three panel buttons.
 * ShowModifiers rebuilds the rows for a weapon and slot, skips the weapon's default mods and
 * preselects an equipped one. Clicking a row tells ArsenalNew to attach the mod and selects the
 * row, which runs Refresh. Refresh uses ownership and price to choose which of the cost, buy,
 * equip and unequip elements appear. The button handlers read the shared lastWeapon,
 * lastActiveIndex and lastModifierPossession.
 */
using System.Collections.Generic;
using System.Linq;
using GameClient.Inventory.Loaders;
using GameClient.Network;
using GameClient.Resources;
using Common;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
    public class ModsList
    {
        public readonly ArsenalNew arsenalNew;
        private readonly GameObject obj;
        private readonly Transform root;
        private readonly GameObject itemPrefab;

        /// <summary>
        /// Weapon id from the latest ShowModifiers; the equip and unequip handlers use it to find
        /// the weapon's possession.
        /// </summary>
        private ulong lastWeapon;

        /// <summary>
        /// Possession id of the selected modifier, set by Refresh only when the player owns it.
        /// </summary>
        private ulong lastModifierPossession;
        /// <summary>
        /// Index into items of the selected row; reset to 0 on each ShowModifiers.
        /// </summary>
        private int lastActiveIndex;

        private readonly GameObject modBuyObject;
        private readonly GameObject costObject;
        private readonly Text costText;
        private readonly GameObject modBuyButtonObject;

        private readonly GameObject modEquipButtonObject;
        private readonly GameObject modUnequipButtonObject;

        /// <summary>
        /// The getter reports only root's own active flag. Setting false also hides the cost and
        /// all three buttons, but leaves modBuyObject's own state untouched.
        /// </summary>
        public bool Enabled
        {
            get => root.gameObject.activeSelf;
            set
            {
                root.gameObject.SetActive(value);
                obj.SetActive(value);
                if (!value)
                {
                    costObject.SetActive(false);
                    modBuyButtonObject.SetActive(false);
                    modEquipButtonObject.SetActive(false);
                    modUnequipButtonObject.SetActive(false);
                }
            }
        }
        public bool IsEquipped { get; private set; }

        public ulong lastModifierId;
        public WeaponModifierSlot lastModifierSlot;

        /// <summary>
        /// Rows in display order, so a row's position equals the index captured by its click
        /// handler.
        /// </summary>
        private readonly List<Item> items = new List<Item>(20);
        /// <summary>
        /// Keyed by modifier item id, and filled only for modifiers that have a bundle, a nonzero
        /// price and a price content.
        /// </summary>
        private readonly Dictionary<ulong, ModStats> modStats = new Dictionary<ulong, ModStats>();

        public ModsList(ArsenalNew arsenalNew, GameObject gameObject, GameObject modBuyObject)
        {
            this.arsenalNew = arsenalNew;
            obj = gameObject;
            root = gameObject.transform.Find("Content");

            itemPrefab = UnityEngine.Resources.Load<GameObject>("Prefabs/UI/MainMenu/ArsenalItemObject");

            var items = LobbyNet.instance.Items;
            // For each modifier, the chain is bundle content, then the price of that bundle, then
            // the price content. A missing link, or a price id of 0, leaves the modifier out of
            // modStats.
            for (var i = 0; i < items.weaponModifier.count; i++)
            {
                var weaponModifierItemId = items.weaponModifier.ids[i];
                var bundleContent = new BundleContent();
                if (!items.bundleContent.TryCopyFirst(b => b.item == weaponModifierItemId, ref bundleContent))
                    continue;

                var priceId = items.price.First(p => p.bundle == bundleContent.bundle);
                if (priceId == 0)
                    continue;

                var priceContent = new PriceContent();
                if (!items.priceContent.TryCopyFirst(p => p.price == priceId, ref priceContent))
                    continue;

                var weaponModifier = items.weaponModifier.GetCopy(weaponModifierItemId);
                modStats.Add(weaponModifierItemId, new ModStats
                {
                    priceId = priceId,
                    softCurrencyAmount = priceContent.amount,
                    slot = weaponModifier.slot
                });
            }

            this.modBuyObject = modBuyObject;

            costObject = modBuyObject.transform.Find("CostObject").gameObject;
            // The static cost caption in the panel is turned off; only the number stays visible.
            costObject.transform.Find("CostStatic").gameObject.SetActive(false);
            costText = costObject.transform.FindChildComponent<Text>("CostText");

            modBuyButtonObject = modBuyObject.transform.Find("BuyButton").gameObject;
            modEquipButtonObject = modBuyObject.transform.Find("EquipButton").gameObject;
            modUnequipButtonObject = modBuyObject.transform.Find("UnequipButton").gameObject;

            // Uses the selected row. If the player is short it opens the bank and closes the mod
            // menu; otherwise it requests the purchase by price id. Refresh hides the whole panel
            // for unowned modifiers without a price, so this lookup is reached for priced rows.
            modBuyButtonObject.GetComponent<Button>().onClick.AddListener(() =>
            {
                var item = this.items[lastActiveIndex];
                var stats = modStats[item.id];
                if (MainMenuApplication.Instance.Model.UserInfoModel.SoftCurrency < stats.softCurrencyAmount)
                {
                    MainMenuApplication.Instance.View.BankView.Open(BankView.ProductCategory.SoftCurrency);
                    arsenalNew.HideModMenu();
                }
                else
                {
                    MainMenuApplication.Instance.Controller.ArsenalController.RequestModPurchase(stats.priceId);
                }
            });

            modEquipButtonObject.GetComponent<Button>().onClick.AddListener(() =>
            {
                // Uses the first loadout and the first possession of lastWeapon, together with the
                // selected modifier possession.
                var loadoutpossessionId = LobbyNet.instance.Users.loadout.First();
                var weaponpossessionId = LobbyNet.instance.Users.possession.First(p => p.item == lastWeapon);
                MainMenuApplication.Instance.Controller.ArsenalController.RequestEquipWeaponModifier(loadoutpossessionId, weaponpossessionId, lastModifierPossession);
            });

            modUnequipButtonObject.GetComponent<Button>().onClick.AddListener(() =>
            {
                var loadoutpossessionId = LobbyNet.instance.Users.loadout.First();
                var weaponpossessionId = LobbyNet.instance.Users.possession.First(p => p.item == lastWeapon);

                MainMenuApplication.Instance.Controller.ArsenalController.RequestUnequipWeaponModifier(loadoutpossessionId, weaponpossessionId, lastModifierPossession);
            });

            // The panel and the list both start hidden.
            modBuyObject.SetActive(false);

            Enabled = false;
        }

        public void ShowModifiers(ulong weapon, WeaponModifierSlot slot)
        {
            lastWeapon = weapon;

            // Rows from the previous call are destroyed before new ones are built.
            foreach (var item in items)
                Object.Destroy(item.gameObject);

            items.Clear();

            var fits = LobbyNet.instance.Items.weaponModifierFit.data;

            var weaponName = LobbyNet.instance.Items.item.GetCopy(weapon).name;
            lastActiveIndex = 0;
            var index = 0;
            for (var i = 0; i < LobbyNet.instance.Items.weaponModifierFit.Count; i++)
            {
                var weaponModifierFit = fits[i];

                if (weaponModifierFit.weapon != weapon)
                    continue;

                var modifier = LobbyNet.instance.Items.weaponModifier.GetCopy(weaponModifierFit.modifier);
                if (modifier.slot != slot)
                    continue;

                var isEquipped = false;
                // A possession id of 0 means the modifier is not owned, and then it cannot count
                // as equipped.
                var modifierPossessionId = LobbyNet.instance.Users.possession.First(p => p.item == weaponModifierFit.modifier);
                if (modifierPossessionId != 0)
                    isEquipped = LobbyNet.instance.Users.fittedWeaponModifier.Any(p => p.modifierPossession == modifierPossessionId);

                var modItemName = LobbyNet.instance.Items.item.GetCopy(weaponModifierFit.modifier).name;
                DefaultMods.Mod[] mods;
                // Modifiers listed as defaults for this weapon's name get no row.
                if (DefaultMods.defaultMods.TryGetValue(weaponName, out mods) && mods.Any(m => m.name == modItemName))
                    continue;

                // Instantiated under root with worldPositionStays false, so the row takes the
                // list's layout.
                var itemCopy = Object.Instantiate(itemPrefab, root, false);

                //Не показывать, иначе внешний вид слотов отличается от внешнего вида предметов из инвентаря
                for (var j = 0; j < itemCopy.transform.childCount; j++)
                {
                    itemCopy.transform.GetChild(j).gameObject.SetActive(false);
                }

                var nameAndLevelTransform = itemCopy.transform.Find("NameAndLevel");
                // The name text is still filled in even though its parent stays hidden.
                nameAndLevelTransform.gameObject.SetActive(false);
                itemCopy.transform.Find("Level").gameObject.SetActive(false);

                nameAndLevelTransform.Find("NameText").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue(modItemName);
              
                var iconTransform = itemCopy.transform.Find("IconFillZone");
                iconTransform.gameObject.SetActive(true);
                var iconImage = iconTransform.Find("Icon").GetComponent<Image>();
                iconImage.sprite = UnityEngine.Resources.Load<Sprite>(ResourceUtility.GetPathForResource(modItemName, ResourceType.WeaponMod, ResourceFormat.Sprite));
                iconImage.color = new Color(1f, 1f, 1f, 1f);

                var button = itemCopy.transform.Find("Button");
                button.gameObject.SetActive(true);
                // The index is copied so each handler keeps its own row. index counts only rows
                // actually added: if fits 0 and 2 are kept, they become rows 0 and 1.
                var closureIndex = index;
                button.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // These public fields record the last clicked modifier and slot.
                    lastModifierId = weaponModifierFit.modifier;
                    lastModifierSlot = modifier.slot;
                    arsenalNew.AttachMod(weaponModifierFit.modifier, modifier.slot);
                    ChangeSelectedItem(closureIndex);
                });

                var item = new Item
                {
                    id = weaponModifierFit.modifier,
                    gameObject = itemCopy,
                    activeImage = itemCopy.transform.Find("IconActive").gameObject,
                    leaseImage = itemCopy.transform.Find("IconActiveLease").gameObject,
                    costObject = itemCopy.transform.Find("CostObject").gameObject
                };

                // Rows for modifiers the player does not own show their price. Modifiers without
                // an entry in modStats show no price.
                ModStats modStat;
                if (modifierPossessionId == 0 && modStats.TryGetValue(weaponModifierFit.modifier, out modStat))
                {
                    item.costObject.SetActive(true);

                    var itemCostText = item.costObject.transform.FindChildComponent<Text>("CostText");
                    itemCostText.text = modStat.softCurrencyAmount.ToString();
                }

                items.Add(item);

                // An equipped row becomes the selection and shows the lease image. If several rows
                // are equipped the last one wins; if none is, the selection stays at 0.
                if (isEquipped)
                {
                    lastActiveIndex = index;
                    item.leaseImage.SetActive(true);
                }

                index++;
            }
        }

        /// <summary>
        /// Clears both highlights on the previous row before switching to the new one.
        /// </summary>
        private void ChangeSelectedItem(int index)
        {
            items[lastActiveIndex].activeImage.SetActive(false);
            items[lastActiveIndex].leaseImage.SetActive(false);
            lastActiveIndex = index;

            Refresh();
        }

        public void Refresh()
        {
            // Reads items[lastActiveIndex], so it expects at least one row from ShowModifiers.
            var currentItem = items[lastActiveIndex];
            var possessionId = LobbyNet.instance.Users.possession.First(p => p.item == currentItem.id);
            ModStats modStat;
            bool priced = modStats.TryGetValue(currentItem.id, out modStat);
            if (possessionId == 0 && priced)
            {
                currentItem.costObject.SetActive(true);
                var itemCostText = currentItem.costObject.transform.FindChildComponent<Text>("CostText");
                itemCostText.text = modStat.softCurrencyAmount.ToString();
            }
            else
            {
                currentItem.costObject.SetActive(false);
            }

            // Unowned rows show the active image and owned rows show the lease image.
            currentItem.activeImage.SetActive(possessionId == 0);
            currentItem.leaseImage.SetActive(possessionId != 0);

            costObject.SetActive(possessionId == 0);
            modBuyButtonObject.SetActive(possessionId == 0);

            // For an owned modifier, its possession is remembered for the equip handlers. Exactly
            // one of equip or unequip is shown, depending on whether it is fitted.
            if (possessionId != 0)
            {
                lastModifierPossession = possessionId;
                modBuyButtonObject.SetActive(false);

                IsEquipped = LobbyNet.instance.Users.fittedWeaponModifier.Any(p => p.modifierPossession == possessionId);
                modEquipButtonObject.SetActive(!IsEquipped);
                modUnequipButtonObject.SetActive(IsEquipped);

                modBuyObject.SetActive(true);
            }
            else
            {
                IsEquipped = false;
                modEquipButtonObject.SetActive(false);
                modUnequipButtonObject.SetActive(false);

                // An unowned modifier with no price hides the panel entirely; a priced one shows
                // its cost.
                if (!priced)
                {
                    modBuyObject.SetActive(false);
                }
                else
                {
                    modBuyObject.SetActive(true);
                    costText.text = modStat.softCurrencyAmount.ToString();
                }
            }
        }

        /// <summary>
        /// A struct copy of the row, but its GameObject fields still point at the scene objects, so
        /// toggling them through a copy changes the row.
        /// </summary>
        private struct Item
        {
            public ulong id;
            public GameObject gameObject;
            public GameObject activeImage;
            public GameObject leaseImage;
            public GameObject costObject;
        }

        private struct ModStats
        {
            public ulong priceId;
            public int softCurrencyAmount;
            public WeaponModifierSlot slot;
        }
    }
}
