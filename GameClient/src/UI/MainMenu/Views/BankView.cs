/*
 * Builds and runs the main-menu shop window. Its GameObject is cloned from a Resources prefab on
 * first Show, faded in and out by a concealer, and destroyed once a fade-out finishes, so a later
 * Show builds it again. Three tabs, one per ProductCategory, refill one shared product list
 * through the nested ContentManager. ContentManager pools product rows, keeps one row selected
 * through a toggle group and rebinds the buy button to that row. Tab selection, premium selection
 * and activation, and the window's open or closed state go out through the mediator as fields of a
 * MainMenuInfo, cleared before each send. Incoming Notify calls close the window, and purchase and
 * activation results arrive as public callbacks that log, unlock and show messages or forward to
 * BankController.
 */
using System;
using System.Collections.Generic;
using GameClient.UI.MainMenu.Controllers;
using GameClient.UI.MainMenu.Models;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using GameClient.Audio;
using GameClient.Resources;

namespace GameClient.UI.MainMenu.Views
{
#pragma warning disable 1591
    /// <summary>
    /// Colleague of the main-menu mediator: it receives MainMenuInfo through Notify and publishes
    /// its own events by filling info.bankInfo and calling mediator.Send with itself as sender.
    /// </summary>
    public sealed class BankView : HierarchicalObject, IColleague<MainMenuInfo>
    {
        /// <summary>
        /// Keys of the bookmarks dictionary; the enum names also build localization keys in
        /// BindInteractiveElements, so renaming a value changes which description text is looked
        /// up.
        /// </summary>
        public enum ProductCategory
        {
            HardCurrency,
            SoftCurrency,
            Premium
        }

        /// <summary>
        /// Template loaded once in the constructor; every Instantiate clones it, so the window can
        /// be destroyed and rebuilt any number of times.
        /// </summary>
        private Transform prefab;
        private IObjectConcealer mainConcealer;
        /// <summary>
        /// Shared outgoing message object; each Send method clears its bank fields through
        /// ClearExchangeInfo and then sets only the fields for its own event.
        /// </summary>
        private MainMenuInfo info;
        private IMediator<MainMenuInfo> mediator;
        private ContentManager contentManager;
        private Button buyButton;
        /// <summary>
        /// Filled in BindGameObjects with one entry per category; it is empty until the window is
        /// first built, which is why lookups such as bookmarks[category] in Show must come after
        /// Instantiate.
        /// </summary>
        private Dictionary<ProductCategory, BookmarkView> bookmarks = new Dictionary<ProductCategory, BookmarkView>();
        /// <summary>
        /// Tab to turn on at the next Show; SetCategory stores it here while the window does not
        /// exist.
        /// </summary>
        private ProductCategory category;
        /// <summary>
        /// One-shot close callback set by the two-argument Open and consumed when the fade-out
        /// completes.
        /// </summary>
        private Action onWindowClose;

        public BankView(IMediator<MainMenuInfo> mediator)
        {
            this.mediator = mediator;
            prefab = UnityEngine.Resources.Load<Transform>("Prefabs/UI/MainMenu/BankView");
        }

        /// <summary>
        /// True once the window object exists, not whether it is faded in: a built window that is
        /// mid-fade or hidden still reports true until Destroy clears it.
        /// </summary>
        public bool IsVisible
        {
            get { return transform != null; }
        }

        /// <summary>
        /// Closes the shop when the battle button was pressed; otherwise closes it when the quests,
        /// main or tutorial activity reports a change to any state other than NotActive. The bank's
        /// own bankInfo.activityInfo is not among those checked.
        /// </summary>
        public void Notify(MainMenuInfo info)
        {
            if (info.toBattleButtonClicked)
            {
                Hide();
                return;
            }

            ProcessActivityInfo(info.questsInfo.activityInfo);
            ProcessActivityInfo(info.activityInfo);
            ProcessActivityInfo(info.tutorialInfo.activityInfo);
        }

        /// <summary>
        /// Without a window the category is only remembered for the next Show; with one, Open also
        /// fades the window in if it is hidden.
        /// </summary>
        public void SetCategory(ProductCategory category)
        {
            if (transform == null)
            {
                this.category = category;
                return;
            }

            Open(category);
        }

        /// <summary>
        /// Builds the window on demand, fades it in and announces it as active only if it was
        /// hidden, then turns on the stored tab. Turning the tab on runs the listeners from
        /// BindInteractiveElements, which fill the list, set the description and send the category.
        /// </summary>
        public void Show()
        {
            if (transform == null)
            {
                Instantiate();
            }

            // The check keeps repeated Show calls from sending a second Active notice while the
            // window is already visible.
            if (!mainConcealer.IsVisible)
            {
                mainConcealer.Show();
                SendActivityChanged(true);
            }

            bookmarks[category].IsOn = true;
        }

        public void Open(ProductCategory category)
        {
            this.category = category;
            Show();
        }

        /// <summary>
        /// The callback is stored after Open, so it survives the Show inside Open and runs once
        /// when this window later finishes fading out.
        /// </summary>
        public void Open(ProductCategory category, Action onWindowClose)
        {
            Open(category);
            this.onWindowClose = onWindowClose;
        }

        /// <summary>
        /// Does nothing if the window was never built or is already hidden, so duplicate Hide calls
        /// from Notify or the close button send no extra NotActive notice.
        /// </summary>
        public void Hide()
        {
            if (transform == null || !mainConcealer.IsVisible)
            {
                return;
            }

            mainConcealer.Hide();
            SendActivityChanged(false);
        }

        /// <summary>
        /// Called after a premium product has been activated: it unlocks the menu, shows a
        /// localized confirmation whose single button plays a click and closes the message, then
        /// rebuilds the premium list with the activated product selected.
        /// </summary>
        public void ShowPremiumActivated(PremiumProductPriceInfo productInfo)
        {
            BankPanelModel model = MainMenuApplication.Instance.Model.BankPanelModel;
            MessagesPanelView messagesView = MainMenuApplication.Instance.View.MessagesPanelView;
            MainMenuApplication.Instance.View.LockView.Disable();

            string header = LocalizationManager.instance.GetLocalizedValue("PremiumActivatedHeader");
            string message = LocalizationManager.instance.GetLocalizedValue("PremiumActivatedText");
            MessagesPanelView.ButtonParams button = new MessagesPanelView.ButtonParams
            {
                text = LocalizationManager.instance.GetLocalizedValue("Great"),
                action = () =>
                {
                    AudioManager.PlayUISound(MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.buttonClick));
                    messagesView.HideMessage();
                }
            };
            messagesView.ShowMessage(header, message, button);

            // Passing productInfo makes FillProductsInfo turn on the row whose
            // AlternativeCurrencyPriceId matches it, after first selecting row 0.
            contentManager.FillProductsInfo(model.PremiumProductPriceInfo, productInfo);
        }

        /// <summary>
        /// Logs the failed price id under the bank tag, unlocks the menu and shows the general
        /// error message, which has no buttons.
        /// </summary>
        public void ShowPremiumActivationFailed(ulong priceId)
        {
            ClientMonitor.logger.Error(Common.Debug.LogTag.BANK, "Premium activation failed, priceId = " + priceId);

            MainMenuApplication.Instance.View.LockView.Disable();
            string header = LocalizationManager.instance.GetLocalizedValue("ErrorMessageGeneralHeader");
            string message = LocalizationManager.instance.GetLocalizedValue("ErrorMessageGeneralText");
            MainMenuApplication.Instance.View.MessagesPanelView.ShowMessage(header, message);
        }

        /// <summary>
        /// Runs when user data changes; only the premium list shows amounts read from the model
        /// through GetItemPossessionAmount, so only that tab is set on again when it is already on.
        /// </summary>
        public void OnUserInfoRefresh()
        {
            // No tabs exist until the window is built; a closed window's tabs are destroyed.
            if (transform == null || bookmarks.Count == 0)
            {
                return;
            }

            if (bookmarks[ProductCategory.Premium].IsOn)
            {
                bookmarks[ProductCategory.Premium].IsOn = true;
            }
        }

        /// <summary>
        /// Creates the window object and wires it; BindGameObjects must run first because
        /// BindInteractiveElements adds listeners to the bookmarks and the ContentManager it
        /// creates.
        /// </summary>
        private void Instantiate()
        {
            transform = UnityEngine.Object.Instantiate<Transform>(prefab);
            // Unity names a clone with a "(Clone)" suffix; copying the prefab name keeps the
            // object name the same as the prefab's.
            transform.name = prefab.name;
            SetParent(MainMenuApplication.Instance.transform);
            BindGameObjects();
            BindInteractiveElements();
        }

        /// <summary>
        /// Hides the bank only for an actual transition into a state other than NotActive, e.g.
        /// stateChanged true with Active; an unchanged state or a switch to NotActive leaves it
        /// open.
        /// </summary>
        private void ProcessActivityInfo(ActivityInfo info)
        {
            if (!info.stateChanged || info.state == ActivityState.NotActive)
            {
                return;
            }

            Hide();
        }

        /// <summary>
        /// Wires the close button and the tabs. Each tab gets its own list-filling listener, and
        /// every tab gets a shared listener that sets the description and notifies the mediator
        /// when the tab turns on.
        /// </summary>
        private void BindInteractiveElements()
        {
            var bankController = MainMenuApplication.Instance.Controller.BankController;
            BankPanelModel model = MainMenuApplication.Instance.Model.BankPanelModel;

            buyButton = transform.FindChildComponent<Button>("BuyButton*");
            Button closeButton = transform.FindChildComponent<Button>("CloseButton*");
            closeButton.onClick.AddListener(Hide);

            // These fill listeners ignore isOn, so they refill the list whenever their tab's
            // toggle state changes, including when it turns off.
            bookmarks[ProductCategory.HardCurrency].AddListener((bool isOn) =>
                {
                    contentManager.FillProductsInfo(model.HardCurrencyProductsInfo);
                });

            bookmarks[ProductCategory.SoftCurrency].AddListener((bool isOn) =>
                {
                    contentManager.FillProductsInfo(model.SoftCurrencyProductsInfo);
                });

            bookmarks[ProductCategory.Premium].AddListener((bool isOn) =>
                {
                    contentManager.FillProductsInfo(model.PremiumProductPriceInfo);
                });

            // Each lambda captures its own bookmark entry, so Key identifies the tab that fired.
            foreach (var bookmark in bookmarks)
            {
                bookmark.Value.AddListener((bool isOn) =>
                    {
                        if (isOn)
                        {
                            // The key is the enum name plus a suffix, e.g. SoftCurrency gives
                            // "SoftCurrencyDescriptionBank".
                            contentManager.SetDescription(LocalizationManager.instance.GetLocalizedValue(bookmark.Key + "DescriptionBank"));
                            SendCategorySelected(bookmark.Key);
                        }
                    });
            }
        }

        /// <summary>
        /// Tells the mediator which tab is now shown; with no mediator it only logs a warning.
        /// </summary>
        private void SendCategorySelected(ProductCategory category)
        {
            if (mediator == null)
            {
                Debug.LogWarning("Mediator == null, info can not be sent");
                return;
            }

            // Clearing first means receivers see isCategorySelected as the only active bank flag
            // in this message.
            ClearExchangeInfo();
            info.bankInfo.isCategorySelected = true;
            info.bankInfo.selectedCategory = category;
            mediator.Send(info, this);
        }

        /// <summary>
        /// Resets the per-event flags and ids of bankInfo; selectedCategory and activityInfo.state
        /// keep their last values, and the cleared flags tell receivers whether those values belong
        /// to the current message.
        /// </summary>
        private void ClearExchangeInfo()
        {
            info.bankInfo.premiumItemActivated = 0;
            info.bankInfo.premiumItemSelected = 0;
            info.bankInfo.isCategorySelected = false;
            info.bankInfo.activityInfo.stateChanged = false;
        }

        /// <summary>
        /// Creates the ContentManager, the three tabs, the fade concealer and the tab label colors
        /// for a freshly cloned window.
        /// </summary>
        private void BindGameObjects()
        {
            BankController bankController = MainMenuApplication.Instance.Controller.BankController;
            contentManager = new ContentManager(transform, mediator, bankController,
                MainMenuApplication.Instance.Model.BankPanelModel);
            // ContentManager raises these from premium row toggles and buy clicks; BankView turns
            // them into mediator messages.
            contentManager.OnPremiumItemSelected += SendPremiumItemSelected;
            contentManager.OnPremiumItemActivated += SendPremiumItemActivated;

            // The HardCurrency tab is the Gold child and SoftCurrency the Silver child of the
            // Slots container.
            bookmarks[ProductCategory.HardCurrency] = new BookmarkView(transform.Find("Slots*/Gold*"));
            bookmarks[ProductCategory.SoftCurrency] = new BookmarkView(transform.Find("Slots*/Silver*"));
            bookmarks[ProductCategory.Premium] = new BookmarkView(transform.Find("Slots*/Premium*"));

            // Below level 3 the premium tab is hidden but still kept in the dictionary, so
            // bookmarks[ProductCategory.Premium] lookups elsewhere still work; e.g. level 2 hides
            // it, level 3 shows it.
            int level = MainMenuApplication.Instance.Model.UserInfoModel.UserLevel;
            if (level < 3)
            {
                bookmarks[ProductCategory.Premium].Hide();
            }

            // The concealer fades the whole window; when its hide completes, the close callback
            // runs and the window object is destroyed, so the next Show rebuilds it.
            var mainConcealer = new AlphaScaleConcealer(transform.gameObject);
            mainConcealer.SetUpdater(MainMenuApplication.Instance);
            mainConcealer.OnHiddenDown.AddListener(() =>
            {
                if (onWindowClose != null)
                {
                    // The field is cleared before the call, so a callback that reopens the bank
                    // with a new callback keeps that new one instead of having it wiped
                    // afterwards.
                    Action callback = onWindowClose;
                    onWindowClose = null;
                    callback.Invoke();
                }

                Destroy();
            });

            this.mainConcealer = mainConcealer;
            // The new window starts hidden, so the IsVisible check in Show passes and fades it in
            // and sends the Active notice.
            this.mainConcealer.Hide();

            // Every tab label is white when its tab is enabled and a light grey (175, 176, 177,
            // opaque) when disabled.
            foreach (var bookmark in bookmarks.Values)
            {
                bookmark.EnabledLabelColor = Color.white;
                bookmark.DisabledLabelColor = new Color32(175, 176, 177, byte.MaxValue);
            }
        }

        /// <summary>
        /// Forwards a premium row selection; the id is the row's AlternativeCurrencyId as passed by
        /// ContentManager.
        /// </summary>
        private void SendPremiumItemSelected(ulong itemId)
        {
            if (mediator == null)
            {
                Debug.LogWarning("Mediator == null, so info can not be sent");
                return;
            }

            ClearExchangeInfo();
            info.bankInfo.premiumItemSelected = itemId;
            mediator.Send(info, this);
        }

        private void SendPremiumItemActivated(ulong itemId)
        {
            if (mediator == null)
            {
                Debug.LogWarning("Mediator == null, so info can not be sent");
                return;
            }

            ClearExchangeInfo();
            info.bankInfo.premiumItemActivated = itemId;
            mediator.Send(info, this);
        }

        /// <summary>
        /// Announces opening or closing to the mediator; unlike the other senders it returns
        /// without a warning when no mediator is set.
        /// </summary>
        private void SendActivityChanged(bool isActive)
        {
            if (mediator == null)
            {
                return;
            }

            ClearExchangeInfo();
            info.bankInfo.activityInfo.stateChanged = true;
            info.bankInfo.activityInfo.state = isActive ? ActivityState.Active : ActivityState.NotActive;
            mediator.Send(info, this);
        }

        /// <summary>
        /// Payment callback for a completed order: logs the order id under the payment tag and
        /// hands completion to BankController.
        /// </summary>
        public void OnOrderSuccess(string orderId)
        {
            ClientMonitor.logger.Trace(Common.Debug.LogTag.PAYMENT, "JS callback OnOrderSuccess, orderId=" + orderId);
            MainMenuApplication.Instance.Controller.BankController.OnPurchaseSuccess();
        }

        /// <summary>
        /// Payment callback for a failed order: logs the error code and reports failure to
        /// BankController.
        /// </summary>
        public void OnOrderFail(string errorCode)
        {
            ClientMonitor.logger.Trace(Common.Debug.LogTag.PAYMENT, "JS callback OnOrderFail: errorCode=" + errorCode);
            MainMenuApplication.Instance.Controller.BankController.OnPurchaseFail();
        }

        public void OnOrderCancel(string str)
        {
            ClientMonitor.logger.Trace(Common.Debug.LogTag.PAYMENT, "JS callback OnOrderCancel");
            MainMenuApplication.Instance.Controller.BankController.OnPurchaseSuccess();
        }

        /// <summary>
        /// Fills the product list area of one window instance: it pools product rows, builds the
        /// rows for a category, keeps the buy button, cost labels and description in step with the
        /// selected row, and raises premium events for BankView.
        /// </summary>
        private sealed class ContentManager
        {
            /// <summary>
            /// Bounds in seconds for the random delay held in timeLeftToPlayNextAnim.
            /// </summary>
            private const float MIN_DELAY_BETWEEN_ANIMATION = 1.5f;
            private const float MAX_DELAY_BETWEEN_ANIMATION = 12f;

            private IMediator<MainMenuInfo> mediator;
            /// <summary>
            /// Highlight color for digits and prices, written into rich-text tags as "#F5B61DFF" by
            /// the hex formatting below.
            /// </summary>
            private readonly Color32 digitsColor = new Color32(0xF5, 0xB6, 0x1D, 0xff);
            private Text descriptionLabel;
            private float timeLeftToPlayNextAnim;
            private PrefabButtonsManager<BankProduct> prefabs;
            private Transform productsContainter;
            private BankController controller;
            private BankPanelModel model;
            private ToggleGroup toggleGroup;
            private Button buyButton;
            private Text buyButtonLabel;
            private Text costLabel;
            private Text costLabelStatic;
            private Image costCurrencyImage;

            /// <summary>
            /// Localized format string whose {0} receives the number of a premium item the user
            /// holds, read once at construction.
            /// </summary>
            private string youHaveXLocalized;

            public ContentManager(Transform bankTransform, IMediator<MainMenuInfo> mediator,
                BankController controller, BankPanelModel model)
            {
                this.controller = controller;
                this.model = model;
                this.mediator = mediator;
                productsContainter = bankTransform.transform.FindChildComponent<Transform>("ContentScrollView*/Content*");
                toggleGroup = productsContainter.GetComponent<ToggleGroup>();
                Transform poolContainer = bankTransform.transform.Find("ContentScrollView*/PrefabsPool*");
                buyButton = bankTransform.FindChildComponent<Button>("BuyButton*");
                costLabel = bankTransform.FindChildComponent<Text>("Description*/CostContainer*/Cost*");
                costLabelStatic = bankTransform.FindChildComponent<Text>("Description*/CostStatic*");
                buyButtonLabel = bankTransform.FindChildComponent<Text>("BuyButton*/Text*");
                costCurrencyImage = bankTransform.FindChildComponent<Image>("Description*/CostContainer*/CurrencyImage*");
                descriptionLabel = bankTransform.FindChildComponent<Text>("Description*/Text*");

                InitPrefabsManager(poolContainer);
                // Unity's float Random.Range includes both ends, so the delay lies between 1.5 and
                // 12 seconds.
                timeLeftToPlayNextAnim = UnityEngine.Random.Range(MIN_DELAY_BETWEEN_ANIMATION, MAX_DELAY_BETWEEN_ANIMATION);

                youHaveXLocalized = LocalizationManager.instance.GetLocalizedValue("YouHaveXBank");
            }

            public Action<ulong> OnPremiumItemSelected { get; set; }

            public Action<ulong> OnPremiumItemActivated { get; set; }

            /// <summary>
            /// Rebuilds the list for a currency category. Row 0 is selected only when no
            /// itemToSelect is given; otherwise later rows are selected when their ProductId
            /// matches itemToSelect.
            /// </summary>
            public void FillProductsInfo(List<CurrencyProductPriceInfo> products, CurrencyProductPriceInfo itemToSelect = null)
            {
                ClearContent();
                // An empty list leaves no row to select, so the buy button is disabled and
                // labelled "Buy" with no cost shown.
                if (products.Count == 0)
                {
                    SetBuyButtonInteractable(false);
                    costLabel.text = String.Empty;
                    buyButtonLabel.text = LocalizationManager.instance.GetLocalizedValue("Buy");
                    return;
                }

                AddCurrencyProduct(products[0], itemToSelect == null);
                if (itemToSelect == null)
                {
                    // A blank instance replaces null so the ProductId comparison in the loop needs
                    // no null check.
                    itemToSelect = new CurrencyProductPriceInfo();
                }

                for (int i = 1; i < products.Count; i++)
                {
                    AddCurrencyProduct(products[i], itemToSelect.ProductId == products[i].ProductId);
                }
            }

            /// <summary>
            /// Rebuilds the premium list. Row 0 is selected first; if a later row matches
            /// itemToSelect by AlternativeCurrencyPriceId it is turned on too, and the toggle group
            /// leaves that later row as the selected one.
            /// </summary>
            public void FillProductsInfo(List<PremiumProductPriceInfo> products,
                PremiumProductPriceInfo itemToSelect = null)
            {
                ClearContent();
                if (products.Count == 0)
                {
                    SetBuyButtonInteractable(false);
                    costLabel.text = String.Empty;
                    buyButtonLabel.text = LocalizationManager.instance.GetLocalizedValue("Activate");
                    return;
                }

                // The empty case already returned above, so this test is true whenever it is
                // reached.
                if (products.Count != 0)
                {
                    AddPremiumProduct(products[0], true);
                }
                else
                {
                    ClientMonitor.logger.Warning(Common.Debug.LogTag.BANK, "There aren't bundles to buy premium");
                }

                if (itemToSelect == null)
                {
                    itemToSelect = new PremiumProductPriceInfo();
                }

                for (int i = 1; i < products.Count; i++)
                {
                    AddPremiumProduct(products[i], itemToSelect.AlternativeCurrencyPriceId == products[i].AlternativeCurrencyPriceId);
                }
            }

            public void SetDescription(string description)
            {
                descriptionLabel.text = description;
            }

            /// <summary>
            /// Takes a pooled row, names it by product id, parents it under the list and sets its
            /// label, colored price and icon. Its toggle listener rebinds the buy button to this
            /// product when the row turns on.
            /// </summary>
            private void AddCurrencyProduct(CurrencyProductPriceInfo priceInfo, bool select = false)
            {
                BankProduct product = prefabs.Take();
                product.SetObjectName(priceInfo.ProductId.ToString());
                // Passing false keeps the row's local layout values instead of preserving its
                // world position while reparenting.
                product.Transform.SetParent(productsContainter, false);
                product.ProductLabel.text = AddColorNodeToDigits(priceInfo.ProductName, digitsColor);

                // Produces e.g. "<color=#F5B61DFF>100</color> " followed by the localized currency
                // name; only the cost number is colored.
                product.CostLabel.text = String.Format("<color=#{2:X}{3:X}{4:X}{5:X}>{0}</color> {1}", priceInfo.Cost.ToString(),
                    priceInfo.LocalizedCurrencyName, digitsColor.r, digitsColor.g, digitsColor.b, digitsColor.a);
                product.Image.DownloadIcon(priceInfo.BundleName, ResourceType.ShopProducts);
                product.Toggle.onValueChanged.AddListener((bool isOn) =>
                    {
                        // Removing all listeners first leaves the buy button bound only to the
                        // product whose toggle changed last.
                        buyButton.onClick.RemoveAllListeners();
                        if (isOn)
                        {
                            product.SelectionConcealer.Show();
                            buyButton.onClick.AddListener(() =>
                                {
                                    MainMenuApplication.Instance.Controller.BankController.OnCurrencyBuyButtonClick(priceInfo.ProductId);
                                });
                            costLabel.text = String.Format("<color=#{2:X}{3:X}{4:X}{5:X}>{0}</color> {1}", priceInfo.Cost.ToString(),
                                priceInfo.LocalizedCurrencyName, digitsColor.r, digitsColor.g, digitsColor.b, digitsColor.a);
                            // Currency prices carry their currency name in the text, so the
                            // separate currency image is hidden here.
                            costCurrencyImage.gameObject.SetActive(false);
                            costLabelStatic.enabled = true;
                            SetBuyButtonInteractable(true);
                            buyButtonLabel.text = LocalizationManager.instance.GetLocalizedValue("Buy");
                        }
                        else
                        {
                            product.SelectionConcealer.Hide();
                            SetBuyButtonInteractable(false);
                            costLabel.text = String.Empty;
                        }
                    });
                // The group is set after the listener is added, so turning this row on notifies
                // the group and turns off the previously selected row.
                product.Toggle.group = toggleGroup;

                if (select)
                {
                    // A toggle that is already on raises no onValueChanged when set to true again,
                    // so the listener is invoked by hand to bind the buy button and labels.
                    if (product.Toggle.isOn)
                    {
                        product.Toggle.onValueChanged.Invoke(true);
                    }
                    else
                    {
                        product.Toggle.isOn = true;
                    }
                }
            }

            /// <summary>
            /// Like AddCurrencyProduct but for premium items: the cost shows either the
            /// hard-currency price or how many of the item the user already holds, and the buy
            /// button activates rather than buys.
            /// </summary>
            private void AddPremiumProduct(PremiumProductPriceInfo priceInfo, bool select = false)
            {
                BankProduct product = prefabs.Take();
                product.Transform.SetParent(productsContainter, false);
                product.SetObjectName(priceInfo.AlternativeCurrencyId.ToString());
                product.ProductLabel.text = AddColorNodeToDigits(priceInfo.ProductName, digitsColor);
                product.Image.DownloadIcon(priceInfo.BundleName, ResourceType.ShopProducts);
                product.Toggle.group = toggleGroup;

                // Example: holding 2 shows the format string with "2", while holding 0 shows
                // HardCurrencyCost as the price.
                int alternativeCurrencyAmount = model.GetItemPossessionAmount(priceInfo.AlternativeCurrencyId);
                if (alternativeCurrencyAmount == 0)
                {
                    product.CostLabel.text = priceInfo.HardCurrencyCost.ToString();
                }
                else
                {
                    product.CostLabel.text =  String.Format(youHaveXLocalized, alternativeCurrencyAmount.ToString());
                }

                product.Toggle.onValueChanged.AddListener((bool isOn) =>
                    {
                        // As for currency rows, the buy button keeps only the listener of the row
                        // that changed last.
                        buyButton.onClick.RemoveAllListeners();
                        if (isOn)
                        {
                            product.SelectionConcealer.Show();
                            // The buy click calls the controller, raises OnPremiumItemActivated
                            // with the row's AlternativeCurrencyId, then plays the buy sound.
                            buyButton.onClick.AddListener(() =>
                                {
                                    MainMenuApplication.Instance.Controller.BankController.OnPremiumActivateClick(priceInfo);
                                    if (OnPremiumItemActivated != null)
                                    {
                                        OnPremiumItemActivated(priceInfo.AlternativeCurrencyId);
                                    }

                                    AudioManager.PlayUISound(MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.buy));
                                });
                            SetBuyButtonInteractable(true);
                            buyButtonLabel.text = LocalizationManager.instance.GetLocalizedValue("Activate");

                            // When the item is already held, activation costs nothing shown: the
                            // cost text is empty and the static cost label and currency image are
                            // hidden.
                            bool containsPremiumCurrency = alternativeCurrencyAmount != 0;
                            costLabel.text = containsPremiumCurrency ? String.Empty : priceInfo.HardCurrencyCost.ToString();
                            costLabelStatic.enabled = !containsPremiumCurrency;
                            costCurrencyImage.gameObject.SetActive(!containsPremiumCurrency);
                            if (OnPremiumItemSelected != null)
                            {
                                OnPremiumItemSelected(priceInfo.AlternativeCurrencyId);
                            }
                        }
                        else
                        {
                            SetBuyButtonInteractable(false);
                            product.SelectionConcealer.Hide();
                        }
                    });

                if (select)
                {
                    if (product.Toggle.isOn)
                    {
                        product.Toggle.onValueChanged.Invoke(true);
                    }
                    else
                    {
                        product.Toggle.isOn = true;
                    }
                }
            }

            /// <summary>
            /// Returns every row to the pool; the OnPrefabHide of each pooled row removes its old
            /// toggle listeners, so a reused row does not keep handlers from an earlier list.
            /// </summary>
            private void ClearContent()
            {
                prefabs.HideAll();
            }

            /// <summary>
            /// Wraps each run of digits in color tags. The string must be non-empty because str[0]
            /// and the last character are read directly. Example: "100 Gold" becomes
            /// "&lt;color=#F5B61DFF&gt;100 &lt;/color&gt;Gold", since the close tag goes after the
            /// first non-digit following the run.
            /// </summary>
            private string AddColorNodeToDigits(string str, Color32 color)
            {
                // {0:X} on a byte gives uppercase hex with no padding, e.g. 0xF5 gives "F5".
                string colorTag = String.Format("<color=#{0:X}{1:X}{2:X}{3:X}>", color.r, color.g, color.b, color.a);
                string colorCloseTag = "</color>";

                var buffer = new System.Text.StringBuilder();
                // The first character has no predecessor, so a leading digit run is opened here
                // rather than in the loop.
                if (Char.IsDigit(str[0]))
                {
                    buffer.Append(colorTag);
                }

                buffer.Append(str[0]);
                for (int i = 1; i < str.Length; ++i)
                {
                    // A digit after a non-digit starts a run: the opening tag goes before it.
                    if (Char.IsDigit(str[i]) && !Char.IsDigit(str[i - 1]))
                    {
                        buffer.Append(colorTag);
                        buffer.Append(str[i]);
                    }
                    else if (!Char.IsDigit(str[i]) && Char.IsDigit(str[i - 1]))
                    {
                        // A non-digit after a digit ends a run; the character is appended before
                        // the closing tag.
                        buffer.Append(str[i]);
                        buffer.Append(colorCloseTag);
                    }
                    else
                    {
                        buffer.Append(str[i]);
                    }
                }

                // A run that reaches the end of the string is closed here, e.g. "x5" ends as
                // "x<color=#F5B61DFF>5</color>".
                if (Char.IsDigit(str[str.Length - 1]))
                {
                    buffer.Append(colorCloseTag);
                }

                return buffer.ToString();
            }

            /// <summary>
            /// Child 0 of the pool container is the row template; the factory clones it whenever
            /// the pool needs a new row.
            /// </summary>
            private void InitPrefabsManager(Transform poolContainer)
            {
                GameObject bankProductPrefab = poolContainer.GetChild(0).gameObject;
                Func<BankProduct> factory = () =>
                {
                    var bankProduct = new BankProduct(MonoBehaviour.Instantiate(bankProductPrefab).transform);
                    return bankProduct;
                };

                prefabs = new PrefabButtonsManager<BankProduct>(poolContainer, factory);
            }

            /// <summary>
            /// Disabled state also dims the label to 25% alpha so it matches the non-interactable
            /// button.
            /// </summary>
            private void SetBuyButtonInteractable(bool interactable)
            {
                buyButton.interactable = interactable;
                buyButtonLabel.color = interactable ? Color.white : new Color(1f, 1f, 1f, 0.25f);
            }

            /// <summary>
            /// Pooled product row: holds references to the row's toggle, icon, labels and selection
            /// overlay, found once by child path.
            /// </summary>
            private sealed class BankProduct : IPrefabButton
            {
                /// <summary>
                /// Shows or hides the row's "Selection" child when the toggle turns on or off.
                /// </summary>
                public IObjectConcealer SelectionConcealer;
                private Transform bgTransform;

                public BankProduct(Transform transform)
                {
                    Transform = transform;
                    Toggle = transform.GetComponent<Toggle>();
                    Image = transform.FindChildComponent<DownloadableIcon>("ImageFillZone*/Image*");
                    CostLabel = transform.FindChildComponent<Text>("CostContainer*/CostText*");
                    ProductLabel = transform.FindChildComponent<Text>("AmountText*");
                    CurrencyImage = transform.FindChildComponent<Image>("CostContainer*/CurrencyImage*");
                    SelectionConcealer = new SimpleObjectConcealer(transform.Find("Selection").gameObject);
                }

                public Transform Transform { get; private set; }

                public Toggle Toggle { get; private set; }

                public DownloadableIcon Image { get; private set; }

                public Text CostLabel { get; private set; }

                public Image CurrencyImage { get; private set; }

                public Text ProductLabel { get; private set; }

                public void SetObjectName(string name)
                {
                    Transform.name = name;
                }

                /// <summary>
                /// Called when the row returns to the pool: it drops toggle listeners and group
                /// membership and hides the selection, so a reused row starts unselected and
                /// unbound.
                /// </summary>
                public void OnPrefabHide()
                {
                    Toggle.onValueChanged.RemoveAllListeners();
                    Toggle.group = null;
                    SelectionConcealer.Hide();
                }
            }
        }
    }
#pragma warning restore 1591
}
