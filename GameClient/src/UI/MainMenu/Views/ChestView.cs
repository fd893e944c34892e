/*
 * Shows up to three extractor chest slots for the current player and refreshes them once a second
 * from the lobby's active-extractor, possession and item tables. Show builds the prefab on first
 * use and runs Init, which wires the slots and scans the catalog for one extractor to offer for
 * hard currency and one that is locked behind a level. Update then fills each occupied slot by its
 * slot index and resets the free ones. It writes the offer price into slot 2 and the level text
 * into slot 1 until the player owns those items. Notify hides and shows the panel by counting the
 * other screens that cover it.
 */
using System;
using System.Linq;
using Common;
using static Common.Lobby.Protocol.L2C;
using UnityEngine;
using UnityEngine.UI;
using GameClient.Analytics;
using GameClient.Network;
using GameClient.Resources;
using GameClient.UI.MainMenu;
using Object = UnityEngine.Object;

namespace GameClient.UI.MainMenu.Views
{
    public sealed class ChestView : HierarchicalObject, IColleague<MainMenuInfo>, IUpdatable
    {
        /// <summary>
        /// UI handles for one slot, taken from the children of an "ExtractorN" object in Init;
        /// time, open and empty are the slot's toggled sub-panels.
        /// </summary>
        private struct Chest
        {
            public Image image;
            public DownloadableIcon downloadableIcon;
            public Button button;
            public GameObject time;
            public GameObject open;
            public GameObject empty;
            public Text timeText;
            public Text emptyText;
        }
        
        private IMediator<MainMenuInfo> mediator;
        private Transform prefab;
        private MainMenuInfo info;
        private int blockingObjectsAmount;
        private IObjectConcealer mainConcealer;
        
        private Chest[] chests;
        
        /// <summary>
        /// Catalog id of the extractor offered for hard currency; 0 means no offer, and Update
        /// clears it once the player owns the item.
        /// </summary>
        private ulong extractorToBy;
        /// <summary>
        /// Catalog id of the extractor locked by player level; 0 means none. Its required level is
        /// held in extractorLevelRequirement.
        /// </summary>
        private ulong extractorToDeserve;
        private int extractorHardCurrencyRequirement;
        private ulong extractorPrice;
        private int extractorLevelRequirement;
        private Text buyText;
        private GameObject buyImage;
        private Button buyButton;
        private Image buyButtonImage;
        private Text levelUpText;
        
        /// <summary>
        /// Seconds since the last refresh. Show sets it to the interval so the first Update after
        /// showing refreshes at once.
        /// </summary>
        private float time;
        private const float TIMER_UPDATE_INTERVAL = 1;
        
        
        public ChestView(IMediator<MainMenuInfo> mediator)
        {
            this.mediator = mediator;
            prefab = UnityEngine.Resources.Load<Transform>("Prefabs/UI/MainMenu/ChestView");
        }
        
        public void Update()
        {
            // Runs every frame but does work at most once per interval. It also does nothing while
            // chests is null, which is before Init and after the concealer's hidden-down handler
            // clears it.
            time += Time.deltaTime;
            if (time < TIMER_UPDATE_INTERVAL || chests == null)
            {
                return;
            }
            time = 0;
            // Bit mask of the slots filled this tick. Occupied slots 0 and 2 give 0b101 = 5, so
            // only slot 1 is reset to empty by the loop further down.
            int set = 0;
            for (int i = 0; i < LobbyNet.instance.Users.activeExtractor.count; i++)
            {
                var extractor = LobbyNet.instance.Users.activeExtractor.data[i];
                if (extractor.account != LobbyNet.instance.CurrentProfile.UserId)
                {
                    continue;
                }
                ulong id = LobbyNet.instance.Users.activeExtractor.ids[i];
                // The server end time is moved into client time before subtracting. For example,
                // an end time T, a difference of +30 s and a clock at T minus 2 min leave 2.5
                // minutes.
                TimeSpan remainTime = extractor.endTime + LobbyNet.instance.ClientServerTimeDiff  - DateTime.Now;
                set |= 1 << extractor.slot;
                chests[extractor.slot].empty.SetActive(false);
                string name = LobbyNet.instance.Items.item.GetCopy(extractor.extract).name;
                chests[extractor.slot].image.enabled = true;
                chests[extractor.slot].image.raycastTarget = true;
                chests[extractor.slot].downloadableIcon.DownloadIcon(name, ResourceType.Chest);
                chests[extractor.slot].open.SetActive(true);
                if (remainTime <= TimeSpan.Zero)
                {
                    chests[extractor.slot].time.SetActive(false);
                    // The listeners are cleared first because this runs every second. Otherwise
                    // one more click handler would pile up on the button at each tick.
                    chests[extractor.slot].button.onClick.RemoveAllListeners();
                    chests[extractor.slot].button.GetComponent<ButtonAudioPlayer>().AddListener();
                    // id and extractor are declared inside the loop body, so each handler keeps
                    // its own slot's values. A click stores them in info and sends info to the
                    // mediator.
                    chests[extractor.slot].button.onClick.AddListener(() =>
                    {
                        info.activeExtractorInfo = new ActiveExtractorInfo {Id = id, Extractor = extractor};
                        mediator.Send(info, this);
                    });
                }
                else
                {
                    chests[extractor.slot].button.onClick.RemoveAllListeners();
                    chests[extractor.slot].button.GetComponent<ButtonAudioPlayer>().AddListener();
                    chests[extractor.slot].button.onClick.AddListener(() =>
                    {
                        info.activeExtractorInfo = new ActiveExtractorInfo {Id = id, Extractor = extractor};
                        mediator.Send(info, this);
                    });
                    chests[extractor.slot].time.SetActive(true);
                    // Under five minutes the slot shows the "Free" label instead of a countdown.
                    // The 2.5 minute example above shows "Free", while 6 minutes shows the
                    // formatted span.
                    string timeStr = remainTime.TotalMinutes < 5 ? "Free" : MainMenuApplication.Instance.View.TimeSpanToString(remainTime);
                    chests[extractor.slot].timeText.text = timeStr;
                }
            }
            // Resets every slot whose bit is unset, for all three slots. Slot 2 becomes a purchase
            // button whenever an offer exists.
            for (int i = 0; i < 3; i++)
            {
                if ((set & (1 << i)) == 0)
                {
                    chests[i].image.enabled = false;
                    chests[i].empty.SetActive(true);
                    chests[i].open.SetActive(false);
                    chests[i].time.SetActive(false);
                    chests[i].emptyText.text = LocalizationManager.instance.GetLocalizedValue("EmptyExtractorHeader");
                    chests[i].button.onClick.RemoveAllListeners();
                    chests[i].button.GetComponent<ButtonAudioPlayer>().AddListener();
                    if (i == 2 && extractorToBy != 0)
                    {
                        chests[i].button.onClick.AddListener(BuyExtractor);
                    }
                }
            }
            
            if (extractorToBy != 0)
            {
                // First returns a row id and 0 when nothing matches, so a non-zero result means
                // the player owns the item, as Init counts it: an amount above zero.
                if (LobbyNet.instance.Users.possession.First(p =>
                {
                    return p.item == extractorToBy && p.account == LobbyNet.instance.CurrentProfile.UserId && p.amount > 0;
                }) != 0)
                {
                    extractorToBy = 0;
                    if (buyImage)
                    {
                        buyImage.SetActive(false);
                        buyImage = null;
                    }
                    if (buyButtonImage)
                    {
                        buyButtonImage.color = new Color(buyButtonImage.color.r, buyButtonImage.color.g, buyButtonImage.color.b, 1);
                        buyButtonImage = null;
                    }
                    buyText = null;
                    buyButton = null;
                }
                else
                {
                    // This runs after the reset loop, so the price text replaces the
                    // "EmptyExtractorHeader" text just written to slot 2. With a requirement of 50
                    // it reads the localized "buy_for" plus " 50".
                    buyText.text = LocalizationManager.instance.GetLocalizedValue("buy_for") + " " + extractorHardCurrencyRequirement;
                    buyImage.SetActive(true);
                    buyButtonImage.enabled = true;
                    buyButtonImage.raycastTarget = true;
                    // The slot image stays enabled and raycastable but gets alpha 0. The slot is
                    // invisible yet still catches the clicks that go to BuyExtractor.
                    buyButtonImage.color = new Color(buyButtonImage.color.r, buyButtonImage.color.g, buyButtonImage.color.b, 0);
                }
            }
            
            if (extractorToDeserve != 0)
            {
                if (LobbyNet.instance.Users.possession.First(p =>
                {
                    return p.item == extractorToDeserve && p.account == LobbyNet.instance.CurrentProfile.UserId && p.amount > 0;
                }) != 0)
                {
                    extractorToDeserve = 0;
                    return;
                }
                // Slot 1's empty text is overwritten after the reset loop in the same way. It
                // shows the level from Init, for example 10.
                levelUpText.text = string.Format(LocalizationManager.instance.GetLocalizedValue("LockedUntilLevelX"), extractorLevelRequirement);
            }
        }        
        
        /// <summary>
        /// Registers this view with the updater, which is how Update gets called.
        /// </summary>
        public void SetUpdater(IObservable<IUpdatable> updater)
        {
            updater.AddObserver(this);
        }
        
        public void Show()
        {
            var userLeague = MainMenuApplication.Instance.Model.UserInfoModel.League;
            // Below league 2 the panel is neither built nor shown.
            if (userLeague < 2)
            {
                return;
            }
            // The prefab is instantiated lazily on the first Show. Init runs once per instance, so
            // the catalog scan reflects the data at that moment.
            if (transform == null)
            {
                transform = Object.Instantiate(prefab);
                SetParent(MainMenuApplication.Instance.transform);
                Init();
            }
            time = TIMER_UPDATE_INTERVAL;
            if (mainConcealer.IsVisible)
            {
                return;
            }
            mainConcealer.Show();
        }

        public void Hide()
        {
            // Does nothing if the panel was never built or is already hidden.
            if (transform == null || !mainConcealer.IsVisible)
            {
                return;
            }
            mainConcealer.Hide();
        }

        public void Notify(MainMenuInfo info)
        {
            // Going to battle hides the panel without touching the blocking counter.
            if (info.toBattleButtonClicked)
            {
                Hide();
                return;
            }
            // Each screen's activity change moves the shared blocking counter. The tutorial is
            // handled last and never changes the count.
            ProcessActivityInfo(info.bankInfo.activityInfo);
            ProcessActivityInfo(info.arsenalInfo.activityInfo);
            ProcessActivityInfo(info.questsInfo.activityInfo);
            ProcessActivityInfo(info.matchResultsInfo.activityInfo);
            ProcessActivityInfo(info.activityInfo);
            ProcessTutorialInfo(info.tutorialInfo);
        }
        
        private void ProcessTutorialInfo(TutorialInfo info)
        {
            if (!info.activityInfo.stateChanged)
            {
                return;
            }
            // When the tutorial ends, the panel is shown only if no other screen still covers it.
            // When the tutorial starts, the panel hides.
            if (info.activityInfo.state == ActivityState.NotActive)
            {
                if (blockingObjectsAmount == 0)
                {
                    Show();
                }
            }
            else
            {
                Hide();
            }
        }

        /// <summary>
        /// Counts the screens currently covering the panel. Each one that closes decrements the
        /// count, and the panel reappears when it reaches zero. The count is clamped at zero so
        /// extra "not active" events cannot push it negative.
        /// </summary>
        private void ProcessActivityInfo(ActivityInfo info)
        {
            if (!info.stateChanged)
            {
                return;
            }

            if (info.state == ActivityState.NotActive)
            {
                if (--blockingObjectsAmount <= 0)
                {
                    Show();
                    blockingObjectsAmount = 0;
                }
            }
            else
            {
                // For example, bank opens (1), arsenal opens (2), bank closes (1, still hidden),
                // arsenal closes (0, shown).
                Hide();
                blockingObjectsAmount++;
            }
        }
        
        private void Init()
        {
            var concealer = new AlphaRotateConcealer(transform.gameObject);
            concealer.SpawnDirection = MovementDirection.Right;
            concealer.SetUpdater(MainMenuApplication.Instance);
            // After the concealer finishes hiding, the instance is destroyed and chests is
            // cleared, so Update's guard stops touching the destroyed slots.
            concealer.OnHiddenDown.AddListener(() =>
            {
                Destroy();
                chests = null;
            });
            mainConcealer = concealer;
            // Starts hidden, so the Show that follows Init finds it not visible and calls
            // mainConcealer.Show.
            mainConcealer.Hide();
            SetUpdater(MainMenuApplication.Instance);
            chests = new Chest[3];
            for (var i = 0; i < 3; ++i)
            {
                var transf = transform.Find("Extractor" + i);
                chests[i].image = transf.GetComponent<Image>();
                chests[i].downloadableIcon = transf.GetComponent<DownloadableIcon>();
                chests[i].button = transf.GetComponent<Button>();
                chests[i].time = transf.Find("Time").gameObject;
                chests[i].open = transf.Find("Open").gameObject;
                chests[i].empty = transf.Find("Empty").gameObject;
                chests[i].timeText = chests[i].time.transform.Find("Text").GetComponent<Text>();
                chests[i].emptyText = chests[i].empty.transform.Find("Text").GetComponent<Text>();
                // Slot 1 holds the level-locked message and slot 2 the purchase offer; these
                // handles are what Update writes to.
                if (i == 1)
                {
                    levelUpText = chests[i].emptyText;
                }
                else if (i == 2)
                {
                    buyText = chests[i].emptyText;
                    buyImage = chests[i].empty.transform.Find("Image").gameObject;
                    buyButton = chests[i].button;
                    buyButtonImage = chests[i].image;
                }
            }

            bool buyListenerAdded = false;
            // Scans every catalog extractor and skips those the player already owns. Later matches
            // overwrite earlier ones, so the last qualifying extractor in catalog order wins for
            // each role.
            for (int i = 0; i < LobbyNet.instance.Items.extractor.count; i++)
            {
                ulong extractor = LobbyNet.instance.Items.extractor.ids[i];
                if (LobbyNet.instance.Users.possession.First(p =>
                    {
                        return p.item == extractor && p.account == LobbyNet.instance.CurrentProfile.UserId && p.amount > 0;
                    }) != 0)
                {
                    continue;
                }
                    
                BundleContent bi = new BundleContent();
                if (!LobbyNet.instance.Items.bundleContent.TryCopyFirst((b) =>
                {
                    return b.item == extractor;
                }, ref bi))
                {
                    continue;
                }
                ulong bundle = bi.bundle;
                int levelRequirement = 0;
                // Any level requirement row on the extractor's bundle marks the extractor as
                // level-locked. The shown level is amount + 1, so amount 9 shows level 10, and
                // amount 0 still gives 1 and counts as locked.
                for (int j = 0; j < LobbyNet.instance.Items.bundleRequirement.count; j++)
                {
                    Common.BundleRequirement br = LobbyNet.instance.Items.bundleRequirement.data[j];
                    if (br.item == ItemsManager.Instance.LevelId && br.bundle == bundle)
                    {
                        levelRequirement = br.amount + 1;
                        break;
                    }
                }
                if (levelRequirement > 0)
                {
                    extractorToDeserve = extractor;
                    extractorLevelRequirement = levelRequirement;
                    continue;
                }
                
                // First returns 0 when no price row matches the bundle, so such an extractor is
                // skipped.
                ulong priceIndex = LobbyNet.instance.Items.price.First(p => p.bundle == bundle);
                if (priceIndex == 0)
                {
                    continue;
                }

                for (int k = 0; k < LobbyNet.instance.Items.priceContent.count; k++)
                {
                    Common.PriceContent content = LobbyNet.instance.Items.priceContent.data[k];
                    // Only a price part paid in hard currency makes an offer; extractorPrice keeps
                    // the price id for the purchase request.
                    if (content.price == priceIndex && content.currency == ItemsManager.Instance.HardCurrencyId)
                    {
                        extractorToBy = extractor;
                        extractorHardCurrencyRequirement = content.amount;
                        extractorPrice = priceIndex;
                        // This listener is added once per Init. Update re-adds BuyExtractor each
                        // tick while slot 2 is empty and the offer stands.
                        if (!buyListenerAdded)
                        {
                            buyButton.onClick.AddListener(() =>
                            {
                                BuyExtractor();
                            });
                            buyListenerAdded = true;
                        }
                        break;
                    }
                }
            }
        }
        
        private void BuyExtractor()
        {
            // Without enough hard currency the bank opens on its hard-currency category instead of
            // buying.
            if (MainMenuApplication.Instance.Model.UserInfoModel.HardCurrency < extractorHardCurrencyRequirement)
            {
                MainMenuApplication.Instance.View.BankView.Open(BankView.ProductCategory.HardCurrency);
                return;
            }
            // The lock view blocks input while the purchase is pending. Every path below, success,
            // empty result or failure, disables it again.
            MainMenuApplication.Instance.View.LockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnExtractorBuy"), 0.5f);
            LobbyNet.instance.RequestPurchase(
                extractorPrice,
                result =>
                {
                    if (result.ItemAmountType.Length > 0)
                    {
                        // If the purchase granted items, the profile is reloaded and user info
                        // refreshed before the lock is lifted.
                        LobbyNet.instance.RequestProfile(() =>
                        {
                            MainMenuApplication.Instance.Controller.UserInfoController.RefreshUserInfo();
                            MainMenuApplication.Instance.View.LockView.Disable();
                        });
                    }
                    else
                    {
                        MainMenuApplication.Instance.View.LockView.Disable();
                    }
                },
                () => { MainMenuApplication.Instance.View.LockView.Disable(); });            
        }
    }
}
