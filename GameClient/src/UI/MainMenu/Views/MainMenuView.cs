/*
 * Builds and coordinates the main menu: on Awake it instantiates the menu's panel prefabs as its
 * children, creates the plain-object views, and binds itself as their mediator. After that it
 * relays each MainMenuInfo a colleague sends to the set of other colleagues that must react.
 * Control enters through Unity's Awake and Update, and colleagues call back into Send, which picks
 * recipients only by which colleague sent the message. Awake also puts up the lock window while
 * match info is requested; Update lifts it once the lobby reports the request done, and requests a
 * return to battle once if the lobby says the player is in a match. TimeSpanToString formats
 * durations with the localized unit texts read during Awake.
 */
using UnityEngine;
using GameClient.UI.MainMenu.Views.MatchResults;
using GameClient.UI.MainMenu.Views.Arsenal;
using GameClient.UI.MainMenu.Views.MatchSearching;
using GameClient.Network;
using GameClient.Analytics;
using Animator = UnityEngine.Animator;
using GameClient.UI.MainMenu.Views.Notifications;
using GameClient.UI.MainMenu.Models;

namespace GameClient.UI.MainMenu.Views
{
    /// <summary>
    /// Subclasses extend BindGameObjects and Send; MainMenuViewMobile adds the user info and ads
    /// panels this way, and the base binding leaves userInfoView for them to assign.
    /// </summary>
    public abstract class MainMenuView: MonoBehaviour, IMediator<MainMenuInfo>
    {
        //fields
        private const string BASE_PREFABS_PATH = "Prefabs/UI/MainMenu/BasePrefabs/";
		/// <summary>
		/// Reassigned in BindGameObjects from the MainMenuPrefabsContainer component on the same
		/// GameObject, so any value set before Awake is replaced.
		/// </summary>
		public MainMenuPrefabsContainer PrefabsContainer;

        protected EquipmentPreviewView equipmentPreviewView;
        private BankView bankView;
        private TopPanelView topPanelView;
        protected UserInfoView userInfoView;
        private LockWindowView lockView;
        private MessagesPanelView messagesPanelView;
        private PremiumPanelView premiumPanelView;
        protected MatchResultsView matchResultsView;
        private MatchSearchingScreen matchSearchingView;
        private ArsenalNew arsenalNewView;
        private ArsenalWindowView arsenalView;
        private TooltipsPanelView tooltipsPanelView;
        protected ToBattleButtonView toBattleButtonView;
        protected QuestPreview questPreiew;
        protected QuestView questView;
        protected ChestView chestView;
        private MainMenuAwardsManager rewardsScreen;
        private ChestOpenAnimationController chestAnimation;
        private Tutorial tutorial;
        private Notifications.Notifications notifications;
        /// <summary>
        /// Set once a return-to-battle request has been sent, by Awake or by Update, so that
        /// request goes out at most once for the life of this view.
        /// </summary>
        private bool isReconnectMessageCreated = false;

        /// <summary>
        /// Becomes true the first time Update sees no pending match info request and disables the
        /// lock window, so the disable is not repeated every frame.
        /// </summary>
        private bool lockAfterMatchInfoSearchingDisabled = false;
        
        /// <summary>
        /// Bound in BindGameObjects from the same GameObject; SetAllPanelsDisabled clears its
        /// parameters and Awake rebinds it.
        /// </summary>
        private Animator animator;

        //properties
        public EquipmentPreviewView EquipmentPreviewView { get { return equipmentPreviewView; } }

        public BankView BankView { get { return bankView; } }

        public TopPanelView TopPanelView { get { return topPanelView; } }

        public UserInfoView UserInfoView { get { return userInfoView; } }

        public LockWindowView LockView { get { return lockView; } }

        public MessagesPanelView MessagesPanelView { get { return messagesPanelView; } }

        protected AnimationEffectsManager effectsManager { get; set; }

        public AnimationEffectsManager EffectsManager { get { return effectsManager; } }

        public PlayerModel3DView PlayerModel3DView { get; protected set; }

        public PremiumPanelView PremiumPanelView { get { return premiumPanelView; } }

        public MatchResultsView MatchResultsView { get { return matchResultsView; } }

        public MatchSearchingScreen MatchSearchingView { get { return matchSearchingView; } }

        public ArsenalNew ArsenalNewView { get { return arsenalNewView; } }

        public ArsenalWindowView ArsenalView { get { return arsenalView; } }

        public TooltipsPanelView TooltipsPanelView { get { return tooltipsPanelView; } }
        
        /// <summary>
        /// Unit suffixes filled by GetLocalizedTexts during Awake; until then they are null, and
        /// string.Format writes nothing in their place.
        /// </summary>
        private string secondsLocalizedText;

        private string minutesLocalizedText;

        private string hoursLocalizedText;

        private string daysLocalizedText;

        //methods

        public void SetAllPanelsDisabled()
        {
            // Calls SetBool(false) by name for every parameter the animator declares, turning
            // every panel flag off at once; needs the animator bound during Awake.
            foreach (AnimatorControllerParameter par in animator.parameters)
            {
                animator.SetBool(par.name, false);
            }
        }

        /// <summary>
        /// The largest non-zero unit picks the pair: days with hours, else hours with minutes, else
        /// minutes with seconds, each padded to two digits. Example: 2 days 5 hours 10 minutes
        /// gives "02", the days text, a space, "05" and the hours text, dropping the minutes. Slots
        /// {2} and {3} place the unit texts after the two numbers.
        /// </summary>
        public string TimeSpanToString(System.TimeSpan timeSpan)
        {
            if (timeSpan.Days > 0)
            {
                return string.Format("{0:00}{2} {1:00}{3}", timeSpan.Days, timeSpan.Hours, daysLocalizedText, hoursLocalizedText);  
            }
            if (timeSpan.Hours > 0)
            {
                return string.Format("{0:00}{2} {1:00}{3}", timeSpan.Hours, timeSpan.Minutes, hoursLocalizedText, minutesLocalizedText);
            }
            return string.Format("{0:00}{2} {1:00}{3}", timeSpan.Minutes, timeSpan.Seconds, minutesLocalizedText, secondsLocalizedText);
        }

        //methods Interfaces
        public virtual void Send(MainMenuInfo info, IColleague<MainMenuInfo> colleague)
        {
            // Routes by reference identity of the sender. Branches are checked in order and only
            // the first match runs, so a sender that matches none, such as a colleague added by a
            // subclass, gets no routing here. Every recipient gets the same info value the sender
            // passed.
            if (colleague == arsenalNewView)
            {
                equipmentPreviewView.Notify(info);
                toBattleButtonView.Notify(info);
                questPreiew.Notify(info);
                chestView.Notify(info);
                userInfoView.Notify(info);
                tutorial.Notify(info);
                notifications.Notify(info);
            }
            else if (colleague == equipmentPreviewView)
            {
                arsenalNewView.Notify(info);
                notifications.Notify(info);
            }
            else if (colleague == bankView)
            {
                equipmentPreviewView.Notify(info);
                toBattleButtonView.Notify(info);
                questPreiew.Notify(info);
                chestView.Notify(info);
                userInfoView.Notify(info);
                questView.Notify(info);
                arsenalNewView.Notify(info);
                tutorial.Notify(info);
                notifications.Notify(info);
            }
            else if (colleague == toBattleButtonView)
            {
                // Battle button clicks, sent by ToBattleButtonView.SendButtonClicked, reach only
                // the tutorial.
                tutorial.Notify(info);
            }
            else if (colleague == matchResultsView)
            {
                // Coroutines running on MainMenuApplication are stopped before the menu reacts to
                // match results, so nothing started earlier on it keeps running; the match
                // searching branch does the same.
                MainMenuApplication.Instance.StopAllCoroutines();
                equipmentPreviewView.Notify(info);
                toBattleButtonView.Notify(info);
                questPreiew.Notify(info);
                chestView.Notify(info);
                questView.Notify(info);
                chestAnimation.Notify(info);
            }
            else if (colleague == matchSearchingView)
            {
                MainMenuApplication.Instance.StopAllCoroutines();
                arsenalNewView.Notify(info);
                equipmentPreviewView.Notify(info);
                bankView.Notify(info);
                toBattleButtonView.Notify(info);
                questPreiew.Notify(info);
                questView.Notify(info);
                chestView.Notify(info);
                tutorial.Notify(info);
            }
            else if (colleague == userInfoView)
            {
                // Reached only when a subclass has bound userInfoView and set this as its
                // mediator, as MainMenuViewMobile does.
                equipmentPreviewView.Notify(info);
                toBattleButtonView.Notify(info);
                questPreiew.Notify(info);
                chestView.Notify(info);
                bankView.Notify(info);
                questView.Notify(info);
                rewardsScreen.Notify(info);
                tutorial.Notify(info);
                arsenalNewView.Notify(info);
                notifications.Notify(info);
            }
            else if (colleague == questPreiew)
            {
                questView.Notify(info);
                notifications.Notify(info);
            }
            else if (colleague == questView)
            {
                arsenalNewView.Notify(info);
                equipmentPreviewView.Notify(info);
                toBattleButtonView.Notify(info);
                questPreiew.Notify(info);
                chestView.Notify(info);
                bankView.Notify(info);
                rewardsScreen.Notify(info);
                tutorial.Notify(info);
                notifications.Notify(info);
            }
            else if (colleague == chestView)
            {
                // A chest message goes only to the chest animation; messages the animation itself
                // sends are fanned out by the next branch.
                chestAnimation.Notify(info);
            }
            else if (colleague == chestAnimation)
            {
                equipmentPreviewView.Notify(info);
                toBattleButtonView.Notify(info);
                questPreiew.Notify(info);
                chestView.Notify(info);
                userInfoView.Notify(info);
                rewardsScreen.Notify(info);
                tutorial.Notify(info);
                notifications.Notify(info);
            }
            else if (colleague == rewardsScreen)
            {
                chestAnimation.Notify(info);
                tutorial.Notify(info);
            }
            else if (colleague == tutorial)
            {
                // The tutorial is the only sender whose messages reach topPanelView and
                // matchSearchingView.
                equipmentPreviewView.Notify(info);
                toBattleButtonView.Notify(info);
                chestView.Notify(info);
                questPreiew.Notify(info);
                topPanelView.Notify(info);
                matchSearchingView.Notify(info);
                rewardsScreen.Notify(info);
                bankView.Notify(info);
            }
            else if (colleague == topPanelView)
            {
                // Top panel messages reach only the notifications.
                notifications.Notify(info);
            }
        }

        //methods MonoBehaviour
        private void Awake()
        {
            // Binding must come first, because PlayerModel3DView, the animator and lockView are
            // all assigned there; Rebind is called after the prefabs are parented, so the animator
            // binds to the new hierarchy.
            BindGameObjects();
            this.PlayerModel3DView.Init();
            animator.Rebind();

            GetLocalizedTexts();

            // The lock window covers the menu until Update sees that the lobby's current-match
            // info request has finished.
            LockView.Enable(LocalizationManager.instance.GetLocalizedValue("MatchInfoRequesting"), 0.5f);

            // A player still in a match is sent back to battle at once, and the flag stops Update
            // from sending the request again.
            if (LobbyNet.instance.InMatch)
            {
                isReconnectMessageCreated = true;
                LobbyNet.instance.SendToBattleRequest("");
            }
        }

        private void GetLocalizedTexts()
        {
            secondsLocalizedText = LocalizationManager.instance.GetLocalizedValue("SecondsShort");
            minutesLocalizedText = LocalizationManager.instance.GetLocalizedValue("MinutesShort");
            hoursLocalizedText = LocalizationManager.instance.GetLocalizedValue("HoursShort");
            daysLocalizedText = LocalizationManager.instance.GetLocalizedValue("DaysShort");
        }

        //methods Binding
        protected virtual void BindGameObjects()
        {
            notifications = new Notifications.Notifications(this);            
            PrefabsContainer = GetComponent<MainMenuPrefabsContainer>();

            AddObject(PrefabsContainer.PlayerModelPreloader);
            // ArsenalNew is built on the instantiated arsenal prefab's transform and initialized
            // immediately, before the other panels are added.
            arsenalNewView = new ArsenalNew(AddObject(PrefabsContainer.arsenalNew).transform, this);
            arsenalNewView.Init();
            AddObject<PremiumPanelView>(PrefabsContainer.PremiumPanelView, out premiumPanelView);
            bankView = new BankView(this);
            AddObject<TopPanelView>(PrefabsContainer.TopPanelView, out topPanelView);
            topPanelView.SetMediator(this);
            AddObject<MatchResultsView>(PrefabsContainer.MatchResultsView, out matchResultsView);
            AddObject<MatchSearchingScreen>(PrefabsContainer.MatchSearchingView, out matchSearchingView);
            AddObject(PrefabsContainer.VersionPanel);
            AddObject<LockWindowView>(PrefabsContainer.LockView, out lockView);
            AddObject<MessagesPanelView>(PrefabsContainer.MessagesPanelView, out messagesPanelView);
            AddObject<ChestOpenAnimationController>(PrefabsContainer.ChestOpenAnimationView, out chestAnimation);
            chestAnimation.SetMediator(this);
            equipmentPreviewView = new EquipmentPreviewView(this);
            toBattleButtonView = new ToBattleButtonView(this);
            questPreiew = new QuestPreview(this);
            questView = new QuestView(this);
            chestView = new ChestView(this);
            rewardsScreen = new MainMenuAwardsManager(this);
            // Taken from the same GameObject; Awake calls Init on it right after binding.
            PlayerModel3DView = GetComponent<PlayerModel3DView>();
            // The arsenal window with its item lists, when the scene has one.
            arsenalView = GetComponentInChildren<ArsenalWindowView>(true);
            // The tooltips panel the scene holds under the menu.
            tooltipsPanelView = GetComponentInChildren<TooltipsPanelView>(true);
            animator = GetComponent<Animator>();
            // Creates a new GameObject with an AnimationEffectsManager attached and parents it
            // under the menu, keeping local values; UserInfoView plays its league animations
            // through EffectsManager.
            effectsManager = new GameObject("EffectsManager", new System.Type[] { typeof(AnimationEffectsManager) }).GetComponent<AnimationEffectsManager>();
            effectsManager.transform.SetParent(transform, false);
            matchResultsView.SetMediator(this);
            matchSearchingView.SetMediator(this);
            tutorial = new Tutorial();
            tutorial.SetMediator(this);
        }


        //methods Instantiating
        protected Transform AddObject(GameObject gameObject)
        {
            // Clones the prefab, names the clone after the prefab plus "*" in place of Unity's
            // "(Clone)" suffix, and parents it under the menu with worldPositionStays false, so
            // its local layout comes from the prefab. Each call appends a new last child.
            var newObject = Object.Instantiate(gameObject);
            newObject.name = gameObject.name + "*";
            newObject.transform.SetParent(transform, false);
            return newObject.transform;
        }

        /// <summary>
        /// Clones the prefab's whole GameObject through AddObject and returns the T found on the
        /// clone's root through the out parameter; when that component is absent the out value is
        /// null and a message is printed.
        /// </summary>
        protected void AddObject<T>(T prefab, out T componentToInit) where T: MonoBehaviour
        {
            if (prefab == null)
            {
                Debug.LogError("prefab == null");
            }
            var addedObject = AddObject(prefab.gameObject);
            componentToInit = addedObject.GetComponent<T>();
            if (componentToInit == null)
            {
                print("componentToInit == null");
            }
        }

        //Methods Update
        private void Update()
        {
            // The arsenal view is a plain object, so the menu calls its Update every frame.
            arsenalNewView.Update();
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                MainMenuApplication.Instance.CommonFunctions.SwitchQuitQuestion();
            }
            if (!lockAfterMatchInfoSearchingDisabled && !LobbyNet.instance.UncompletedCurrentMatchInfoRequest)
            {
                lockView.Disable();
                lockAfterMatchInfoSearchingDisabled = true;
            }
            
            // Covers the player entering a match after Awake; isReconnectMessageCreated, shared
            // with Awake, keeps this to a single request.
            if (LobbyNet.instance.InMatch && !isReconnectMessageCreated)
            {
                isReconnectMessageCreated = true;
                LobbyNet.instance.SendToBattleRequest("");
            }
        }
    }
}
