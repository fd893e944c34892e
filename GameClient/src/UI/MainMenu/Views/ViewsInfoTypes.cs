/*
 * Value-type records describing what the player did in each main menu view, with MainMenuInfo
 * bundling one sub-record per view. Being structs, they are copied by value on assignment, and
 * every field starts at its default (false, zero or null), so a freshly created record reports no
 * action. ActivityInfo recurs inside most records to carry whether the activity state changed and
 * its new value.
 */
namespace GameClient.UI.MainMenu.Views
{
	public struct MainMenuInfo
	{
		public ArsenalInfo arsenalInfo;
		public EquipmentPreviewInfo equipmentPreviewInfo;
		public bool toBattleButtonClicked;
		public ActivityInfo activityInfo;
		public ReceivedAwardInfo receivedAwardInfo;
		public ActiveExtractorInfo activeExtractorInfo;
		public TutorialInfo tutorialInfo;
		public ProfileWindowInfo profileWindowInfo;
		public AwardManagerInfo awardWindowInfo;
		public MatchResultsViewInfo matchResultsInfo;
		public ChestAnimationInfo chestAnimationInfo;
		public MatchSearchingInfo matchSearchingInfo;
		public QuestsViewInfo questsInfo;
		public TopPanelInfo topPanelInfo;
		public BankInfo bankInfo;
	}

	public struct ActivityInfo
	{
		/// <summary>
		/// A zeroed record has stateChanged false and state Active, since Active is the enum's zero
		/// value.
		/// </summary>
		public bool stateChanged;
		public ActivityState state;
	}

	// identify player's actions in TutorialView
	public struct TutorialInfo
	{
		public ActivityInfo activityInfo;
		public int step;
		public bool stepCompleted;
	}

	public struct ArsenalInfo
	{
		public ActivityInfo activityInfo;
		public bool toLeaguesClicked;
		/// <summary>
		/// A default record leaves this at 0, the same as league 0.
		/// </summary>
		public ulong leagueToSelect;
		public ItemCategory categorySelected;
		public EquipItemInfo itemSelected;
		public bool itemUpgraded;
		public bool itemEquipped;
		public bool itemBought;
		public bool categoryExpanded;
	}

	// identify player's actions in EquipmentPreviewView
	public struct EquipmentPreviewInfo
	{
		public ActivityInfo activityInfo;
		public EquipItemInfo itemSelected;
		public bool arsenalButtonClicked;
	}

	// identify player's actions in InfoWindow
	public struct ProfileWindowInfo
	{
		public bool windowSwitched;
		public UserInfoViewMobile.WindowType currentWindow;
	}

	public struct MatchResultsViewInfo
	{
		public bool awardShown;
		public ActivityInfo activityInfo;
	}

	public struct ChestAnimationInfo
	{
		public bool matchAwardChestShown;
	}

	public struct AwardManagerInfo
	{
		public ActivityInfo activityInfo;
	}

	public struct TopPanelInfo
	{
		public ActivityInfo activityInfo;
	}

	public struct QuestsViewInfo
	{
		public ActivityInfo activityInfo;
		/// <summary>
		/// Separate from activityInfo, so the preview's state is tracked independently.
		/// </summary>
		public ActivityInfo previewActivityInfo;
		public ulong questSelected;
		public bool openButtonClicked;
		public ulong questAwardReceived;
	}

	public struct MatchSearchingInfo
	{
		public bool leaveMessageCreated;
		public bool leaveButtonClicked;
	}
	public struct BankInfo
	{
		public ActivityInfo activityInfo;
		public bool isCategorySelected;
		/// <summary>
		/// In a default record isCategorySelected is false and this holds the enum's zero value.
		/// </summary>
		public BankView.ProductCategory selectedCategory;
		public ulong premiumItemSelected;
		public ulong premiumItemActivated;
	}

}
