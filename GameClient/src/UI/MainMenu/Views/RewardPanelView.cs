/*
 * Drives the reward panel: Awake resolves child widgets by wildcard paths, and the public methods
 * fill item grids and flip animator booleans that open or close the custom, match and level-up
 * reward views. The Button on the panel's own GameObject acts as the shared confirm action; the
 * battle reward's OK button forwards to it. For custom rewards its listener is replaced only after
 * the animator has finished the open animation, through a coroutine that each Show call cancels
 * and restarts.
 */
using System.Collections;
using System.Collections.Generic;
using static Common.Lobby.Protocol.L2C;
using GameClient.UI.MainMenu.Controllers;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views
{
	public sealed class RewardPanelView : MonoBehaviour, IReferencingObject
	{
		private RewardPanelController controller;

		Animator animator;
		Button getCustomAwardButton;
		Button malevichButton;
		Button getLevelUpAwardButton;
		Button getButtonRewardButton;
		Text levelBeforeRewardText;
		Text receivedSoftCurrencyText;
		Text matchesCountText;
		Text winsCountText;
		Text levelUpReceivedLevelText;
		Text matchAwardReceivedLevelText;
		Text xpAmountText;
		Scrollbar levelProgressBar;
		GameObject itemPrefab;
		Transform battleRewardGrid;
		Transform customRewardGrid;

		public void InitReferences()
		{
			controller = MainMenuApplication.Instance.Controller.RewardPanelController;
		}

		void Awake()
		{
			animator = GetComponent<Animator>();

			receivedSoftCurrencyText = UiExtensions.FindChildComponent<Text>(transform, "BattleReward*/Texts*/Currency*/SoftCurrencyText*");
			levelBeforeRewardText = UiExtensions.FindChildComponent<Text>(transform, "BattleReward*/Level*");
			levelProgressBar = UiExtensions.FindChildComponent<Scrollbar>(transform, "BattleReward*/Scrollbar*");

			getCustomAwardButton = UiExtensions.FindChildComponent<Button>(transform, "CustomReward*/GetCustomRewardButton*");
			// Loaded once here and cloned for every reward entry by AddItemToAward.
			itemPrefab = UnityEngine.Resources.Load<GameObject>("Prefabs/UI/MainMenu/RewardItem");
			battleRewardGrid = UiExtensions.FindChildComponent<Transform>(transform, "BattleReward*/ItemsScrollRect*/ItemsGrid*");
			customRewardGrid = UiExtensions.FindChildComponent<Transform>(transform, "CustomReward*/ItemsScrollView*/ItemsGrid*");
			matchesCountText = UiExtensions.FindChildComponent<Text>(transform, "BattleReward*/Texts*/MatchesCountText*");
			winsCountText = UiExtensions.FindChildComponent<Text>(transform, "BattleReward*/Texts*/WinsCount*");
			xpAmountText = UiExtensions.FindChildComponent<Text>(transform, "BattleReward*/Xp*/Text*");

			getLevelUpAwardButton = UiExtensions.FindChildComponent<Button>(transform, "LevelUpReward*/GetRewardButton*");
			levelUpReceivedLevelText = UiExtensions.FindChildComponent<Text>(transform, "LevelUpReward*/ReceivedLevelText*");
			matchAwardReceivedLevelText = UiExtensions.FindChildComponent<Text>(transform, "BattleReward*/Texts*/ReceivedLevelsText*");

			getButtonRewardButton = UiExtensions.FindChildComponent<Button>(transform, "BattleReward*/OkButton*");

			// The panel root's own Button; its click listeners are swapped per reward by
			// ReinitMalevichCallback and ShowLevelUpAward.
			malevichButton = GetComponent<Button>();

			BindInteractiveElements();
		}

		void BindInteractiveElements()
		{
			getCustomAwardButton.onClick.AddListener(() => { animator.SetBool("CustomAward", false); });
			// Binds to this event's Invoke, so the OK button always fires whatever listeners the
			// panel button holds at click time, including ones set later.
			getButtonRewardButton.onClick.AddListener(malevichButton.onClick.Invoke);
		}

		#region public

		/// <summary>
		/// StopAllCoroutines cancels a still-pending callback swap from an earlier Show call, so
		/// only the newest callback is installed; the grid is cleared before the new items are
		/// added.
		/// </summary>
		public void ShowCustomAward(ItemPossession[] award, System.Action onOkButtonClick)
		{
			StopAllCoroutines();
			ClearCustomRewardGrid();

			foreach (var item in award)
				AddItemCustomReward(item);

			animator.SetBool("CustomAward", true);

			ReinitMalevichCallback(onOkButtonClick);
		}

		public void ShowCustomAward(BuyBundleResult buyBundles, System.Action onOkButtonClick)
		{
			StopAllCoroutines();
			ClearCustomRewardGrid();

			foreach (var item in buyBundles.ItemAmountType)
			{
				// Bundle results carry only item id and amount, so each entry is turned into an
				// ItemPossession from the catalogue lookup with a possession id of 0.
				var itemPossession = new ItemPossession(ItemsManager.Instance.GetItemInfoById(item.item), item.amount, 0);
				AddItemCustomReward(itemPossession);
			}

			animator.SetBool("CustomAward", true);

			ReinitMalevichCallback(onOkButtonClick);
		}

		public void ShowCustomAward(TakeExtractedContentResult buyBundles, System.Action onOkButtonClick)
		{
			StopAllCoroutines();
			ClearCustomRewardGrid();

			foreach (var item in buyBundles.ItemAmountType)
			{
				var itemPossession = new ItemPossession(ItemsManager.Instance.GetItemInfoById(item.item), item.amount, 0);
				AddItemCustomReward(itemPossession);
			}

			animator.SetBool("CustomAward", true);

			ReinitMalevichCallback(onOkButtonClick);
		}

		/// <summary>
		/// Unlike the custom award, the callback is installed on both buttons at once without
		/// waiting for an animation, and any previous listeners on them are removed.
		/// </summary>
		public void ShowLevelUpAward(int receivedLevel, System.Action onOkButtonClick)
		{
			StopAllCoroutines();

			levelUpReceivedLevelText.text = receivedLevel.ToString();
			animator.SetBool("LevelUpAward", true);

			malevichButton.onClick.RemoveAllListeners();
			malevichButton.onClick.AddListener(() => { onOkButtonClick(); });

			getLevelUpAwardButton.onClick.RemoveAllListeners();
			getLevelUpAwardButton.onClick.AddListener(() => { onOkButtonClick(); });
		}

		public void MatchAwardClose()
		{
			animator.SetBool("MatchAward", false);
		}

		public void CloseCustomAward()
		{
			animator.SetBool("CustomAward", false);
		}

		/// <summary>
		/// Also clears MatchAward, so closing the level-up view closes the match view as well.
		/// </summary>
		public void LevelUpAwardClose()
		{
			animator.SetBool("LevelUpAward", false);
			animator.SetBool("MatchAward", false);
		}

		#endregion

		#region private

		void AddItemToMatchAward(ItemPossession itemPossession)
		{
			AddItemToAward(itemPossession, battleRewardGrid);
		}

		void AddItemCustomReward(ItemPossession itemPossession)
		{
			AddItemToAward(itemPossession, customRewardGrid);
		}

		void ClearMatchAwardGrid()
		{
			ClearItemsGrid(battleRewardGrid);
		}

		void ClearCustomRewardGrid()
		{
			ClearItemsGrid(customRewardGrid);
		}

		/// <summary>
		/// SetParent with worldPositionStays false keeps the prefab's local layout under the grid;
		/// the entry then gets its icon download, amount text and localized name.
		/// </summary>
		void AddItemToAward(ItemPossession itemPossession, Transform itemsGrid)
		{
			var instantieatedItem = Instantiate(itemPrefab);
			instantieatedItem.transform.SetParent(itemsGrid, false);

            UiExtensions.FindChildComponent<DownloadableIcon>(instantieatedItem.transform, "ImageFill*/Image*").DownloadIcon(itemPossession);
            UiExtensions.FindChildComponent<Text>(instantieatedItem.transform, "CounterText*").text = itemPossession.Amount.ToString();
            UiExtensions.FindChildComponent<Text>(instantieatedItem.transform, "NameText*").text = LocalizationManager.instance.GetLocalizedValue(itemPossession.Name);
		}

		/// <summary>
		/// Destroy is deferred to the end of the frame, so this loop over children is not
		/// disturbed, and old entries stay until then beside any added in the same frame.
		/// </summary>
		void ClearItemsGrid(Transform itemsGrid)
		{
			foreach (Transform item in itemsGrid)
				Destroy(item.gameObject);
		}

		/// <summary>
		/// Progress bar size is the fraction of XP earned toward the next level, e.g. 250 of 1000
		/// gives 0.25; a zero requirement shows a full bar instead of dividing by zero.
		/// </summary>
		void SetUserXpProgressbar(float xpToShow, float xpForNextLevel)
		{
			if (xpForNextLevel == 0)
				levelProgressBar.size = 1;
			else
				levelProgressBar.size = (xpToShow) / (xpForNextLevel);
		}

		void ReinitMalevichCallback(System.Action action)
		{
			StartCoroutine(InitMalevichCallbackAfterCustomRewardAnim(action));
		}

		/// <summary>
		/// Waits until layer 0 reaches the LevelUpOpen state, then until normalizedTime is no
		/// longer below that state's length, and only then replaces the panel button's listeners
		/// with the callback.
		/// </summary>
		IEnumerator InitMalevichCallbackAfterCustomRewardAnim(System.Action action)
		{
			while (!animator.GetCurrentAnimatorStateInfo(0).IsName("LevelUpOpen"))
				yield return null;

			while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < animator.GetCurrentAnimatorStateInfo(0).length)
				yield return null;

			malevichButton.onClick.RemoveAllListeners();
			malevichButton.onClick.AddListener(() => { action(); });
		}

		/// <summary>
		/// Merges items by Id: a repeat sums the amounts, e.g. an existing 2 plus a new 3 gives 5,
		/// and keeps the newer item's PossessionId; a first occurrence is stored as is.
		/// </summary>
		void AddItemsToMatchAwardSum(List<ItemPossession> items, ref Dictionary<ulong, ItemPossession> matchAwardSum)
		{
			foreach (var item in items)
			{
				if (matchAwardSum.ContainsKey(item.Id))
					matchAwardSum[item.Id] = new ItemPossession(item, item.Amount + matchAwardSum[item.Id].Amount, item.PossessionId);
				else
					matchAwardSum[item.Id] = item;
			}
		}

		#endregion

		private void st()
		{
			animator.SetBool("CustomAward", false);
		}
	}
}
