/*
 * Runs a step-by-step main-menu tutorial. It reacts to MainMenuInfo notifications from a mediator
 * and places a radio message, a text box and an arrow popup over the menu UI. Progress lives in
 * PlayerPreferences.MainMenuTutorStep: 0 ends the tutorial, steps 1 to 4 each guide one task, and
 * step 5 makes the next activity change claim a reward. Notify always handles the chest animation,
 * which activates the tutorial and starts the current step through ProcessTutorialStep, and the
 * to-battle button; only after activation does it route window, arsenal, profile and award info to
 * their handlers. Flags such as itemReceived, itemEquipped, itemUpgraded and stepCompleted track
 * what the player has done in the running step, and outgoing state goes through one shared
 * exchangeInfo whose flags are cleared right after each Send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using GameClient.Network;
using GameClient.Storage;
using GameClient.UI.MainMenu.Models;
using GameClient.UI.MainMenu.Views;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu
{
  /// <summary>
  /// Colleague in a mediator setup: it takes menu state through Notify and reports tutorial state
  /// back through the mediator given to SetMediator.
  /// </summary>
  public class Tutorial : IColleague<MainMenuInfo>
  {
    public Tutorial()
    {
      // The popups exist from construction on, so every handler can Show, Hide or reposition them
      // without creating them first; MainMenuApplication.Instance must already exist here.
      CreatePopups();
    }

    /// <summary>
    /// The item the running step steers the player to; it is set by step 3, step 4 and
    /// GetIsDefaultWeaponUpgraded. It is matched by Name against received items and by Id against
    /// the arsenal selection.
    /// </summary>
    public static EquipItemInfo TargetItem { get; set; }

    /// <summary>
    /// Must be set before a step starts or a battle click arrives; ProcessTutorialStep only logs a
    /// warning and returns when it is missing.
    /// </summary>
    public void SetMediator(IMediator<MainMenuInfo> mediator)
    {
      this.mediator = mediator;
    }

    public void Notify(MainMenuInfo info)
    {
      // ReSharper disable PossibleNullReferenceException
      ProcessChestAnimationInfo(info.chestAnimationInfo);
      // Handled before the activation check, so with step 0 or a completed step the battle click
      // is passed on even when the tutorial never activated.
      ProcessToBattleButtonInfo(info);

      // Until a match-award chest has been shown, no other tutorial UI reacts.
      if (!activated)
        return;
      
      // The four activity sources share blockingObjectsCount: each Active adds one and each
      // NotActive removes one, so guidance only comes back once every window that opened has
      // closed again.
      ProcessActivityInfo(info.bankInfo.activityInfo);
      ProcessActivityInfo(info.questsInfo.activityInfo);
      ProcessActivityInfo(info.arsenalInfo.activityInfo);
      ProcessActivityInfo(info.activityInfo);
      ProcessArsenalInfo(info.arsenalInfo);
      ProcessProfileInfo(info.profileWindowInfo);             
      ProcessReceivedAwardInfo(info.receivedAwardInfo);
      ProcessAwardManagerInfo(info.awardWindowInfo);

      ProcessMatchSearchingInfo(info.matchSearchingInfo);
    }

    /// <summary>
    /// Only matters for steps 1 to 4. A leave message tears down every overlay, including a pending
    /// continue button. A click on the leave button after activation restarts the current step from
    /// the top.
    /// </summary>
    private void ProcessMatchSearchingInfo(MatchSearchingInfo info)
    {
      if (PlayerPreferences.MainMenuTutorStep < 1 || PlayerPreferences.MainMenuTutorStep > 4)
        return;

      if (info.leaveMessageCreated)
      {
        // Unity's overloaded equality counts an object already destroyed by its own click as null,
        // so such a button is skipped here.
        if(continueButton != null)
          UnityEngine.Object.Destroy(continueButton);
        textBox.Destroy();
        arrowPopup.Destroy();
        radioMessage.Destroy();
      }
      else if (info.leaveButtonClicked && activated)
      {
        ProcessTutorialStep();
      }
    }

    /// <summary>
    /// Every notification that shows the chest re-runs the current step, not just the first one.
    /// </summary>
    private void ProcessChestAnimationInfo(ChestAnimationInfo info)
    {
      if (!info.matchAwardChestShown)
        return;

      activated = true;
      ProcessTutorialStep();
    }

    private void ProcessAwardManagerInfo(AwardManagerInfo info)
    {
      // In step 3, once the league award item has been received, closing the award window points
      // the player at the close button with no text, leading them out of the profile.
      if(!info.activityInfo.stateChanged || PlayerPreferences.MainMenuTutorStep != 3 || !itemReceived || profileClosed)
        return;

      if (info.activityInfo.state == ActivityState.NotActive)
      {
        InstatiateArrowForCloseButton(string.Empty);
      }
    }

    /// <summary>
    /// Step 3 only: scans the received items for the first whose name matches TargetItem.Name. An
    /// empty or null list returns early and changes nothing.
    /// </summary>
    private void ProcessReceivedAwardInfo(ReceivedAwardInfo info)
    {
      if(PlayerPreferences.MainMenuTutorStep != 3 || TargetItem == null || info.receivedItems == null ||
         info.receivedItems.Length == 0)
        return;

      for (int a = 0; a < info.receivedItems.Length; a++)
      {
        if (info.receivedItems[a].name == TargetItem.Name)
        {
          // Recording the award hides the guidance; the next arrow is chosen when the award window
          // closes or the profile window switches.
          itemReceived = true;
          arrowPopup.Hide();
          textBox.Hide();

          return;
        }
      }
    }

    /// <summary>
    /// In step 3, while the step is not yet done, each profile window switch re-aims the arrow: at
    /// the close button once the award is in hand, at the award itself on the leagues map, or
    /// otherwise at the leagues map entry.
    /// </summary>
    private void ProcessProfileInfo(ProfileWindowInfo info)
    {
      if(stepCompleted || !info.windowSwitched || PlayerPreferences.MainMenuTutorStep != 3)
        return;

      if (itemReceived)
      {
        InstatiateArrowForCloseButton(string.Empty);
        return;
      }
          
      if (info.currentWindow == UserInfoViewMobile.WindowType.LeaguesMap)
      {
        InstantiateTakeAwardArrow();
      }
      else
      {
        InstantiateOpenLeaguesMapArrow();
      }
    }

    /// <summary>
    /// A battle click with step 0 or a completed step forwards the original info so the battle flow
    /// goes on. Steps 2 to 4 hold the player back with a radio message and show the step's guidance
    /// after Continue. Any other step that is not completed ignores the click.
    /// </summary>
    private void ProcessToBattleButtonInfo(MainMenuInfo info)
    {
      if(!info.toBattleButtonClicked)
        return;
      
      if (PlayerPreferences.MainMenuTutorStep == 0 || stepCompleted)
      {
        mediator.Send(info, this);
      }
      else if (PlayerPreferences.MainMenuTutorStep == 2)
      {
        InstantiateRadioMessage(LocalizationManager.instance.GetLocalizedValue("ImproveYourWeapon"), () =>
        {
          InstantiateOpenArsenalArrow();
          // The NotActive sent after the message closes pairs with the Active that
          // InstantiateRadioMessage sends when the message appears.
          SendTutorialActivity(2, ActivityState.NotActive);
        });
      }
      else if (PlayerPreferences.MainMenuTutorStep == 3)
      {
        InstantiateRadioMessage(LocalizationManager.instance.GetLocalizedValue("GetYourAwardFirst"), () =>
        {
          SendTutorialActivity(3, ActivityState.NotActive);


          // In step 3 the guidance depends on whether the award is already in hand: the arsenal to
          // equip it, or the profile to collect it.
          if (itemReceived)
          {
            InstantiateOpenArsenalArrow();
          }
          else
          {
            InstantiateOpenProfileArrow();
          }
        });
      }
      else if (PlayerPreferences.MainMenuTutorStep == 4)
      {
        InstantiateRadioMessage(LocalizationManager.instance.GetLocalizedValue("BuyNewClothesFirst"), () =>
        {
          SendTutorialActivity(4, ActivityState.NotActive);          
          InstantiateOpenArsenalArrow();
        });
      }
    }

    /// <summary>
    /// Changes with no state switch are ignored, and so is everything at step 0. With a completed
    /// step any window change just hides the guidance; otherwise the handler counts blocking
    /// windows and re-aims the arrow when the last one closes.
    /// </summary>
    private void ProcessActivityInfo(ActivityInfo info)
    {
      if(!info.stateChanged || PlayerPreferences.MainMenuTutorStep == 0)
        return;

      if (stepCompleted)
      {
        arrowPopup.Hide();
        textBox.Hide();

        if(PlayerPreferences.MainMenuTutorStep == 5)
        {
          // The step goes back to 0 before the award is requested, so later activity changes stop
          // at the step 0 check above and never request the award a second time.
          PlayerPreferences.MainMenuTutorStep = 0;
          TryTakeTutorialAward();
        }
      }
      else
      {
        if (info.state == ActivityState.Active)
        {
          // Any window opening hides the hints so they don't float over it.
          ++blockingObjectsCount;
          textBox.Hide();
          arrowPopup.Hide();
        }
        else
        {
          --blockingObjectsCount;

          // Guidance returns only when the last blocking window has closed; a count above zero
          // means some window is still open.
          if (blockingObjectsCount == 0)
          {
            if(PlayerPreferences.MainMenuTutorStep >= 2 && PlayerPreferences.MainMenuTutorStep <= 4)
            {
              // Step 3 with the award received but not equipped goes to the arsenal; steps 2 and 4
              // go there while any of upgraded, received or equipped is still false. For example,
              // step 4 starts with itemUpgraded true and itemReceived false, so the arsenal arrow
              // shows. Step 3 without the award goes to the profile instead.
              if ((PlayerPreferences.MainMenuTutorStep == 3 && itemReceived && !itemEquipped) ||
                  ((PlayerPreferences.MainMenuTutorStep == 2 || PlayerPreferences.MainMenuTutorStep == 4) && (!itemUpgraded || !itemReceived || !itemEquipped)))
              {
                InstantiateOpenArsenalArrow();
              }
              else if (PlayerPreferences.MainMenuTutorStep == 3 && !itemReceived)
              {
                InstantiateOpenProfileArrow();
              }
            }

            // A value of 2 is set by ProcessArsenalInfo when step 2's upgrade is done. Closing the
            // arsenal then shows the closing message, and only its Continue sets stepCompleted.
            // Resetting the value to 0 keeps the message from showing twice.
            if (showFinalRadioMessage == 2)
            {
              SendTutorialActivity(2, ActivityState.Active);
              arrowPopup.Hide();
              InstantiateRadioMessage(LocalizationManager.instance.GetLocalizedValue("TutorStep2Finished"), () =>
              {
                  SendTutorialActivity(2, ActivityState.NotActive);
                  this.stepCompleted = true;
              });
              showFinalRadioMessage = 0;            
            }
          }    
        }
      }
    }

    /// <summary>
    /// Ignored once the step is done, when neither an item nor a category is selected, and outside
    /// steps 2 to 4. It records progress into the flags and then guides the player in order: select
    /// the target item, buy or equip it, upgrade it, then close the arsenal.
    /// </summary>
    private void ProcessArsenalInfo(ArsenalInfo info)
    {
      if(stepCompleted || (info.itemSelected == null && info.categorySelected == ItemCategory.Unspecified))
        return;

      if(PlayerPreferences.MainMenuTutorStep < 2 || PlayerPreferences.MainMenuTutorStep > 4)
        return;
      
      // An upgrade counts only for the target item, while an equip or a purchase is recorded
      // whichever item it concerns.
      if(info.itemUpgraded && info.itemSelected.Id == TargetItem.Id)
        itemUpgraded = true;

      if (info.itemEquipped)
        itemEquipped = true;

      if (info.itemBought)
        itemReceived = true;

      // Until the target itself is selected, the player is walked through categories to it.
      if (info.itemSelected == null || info.itemSelected.Id != TargetItem.Id)
      { 
        ShowToSelectArsenalItem(TargetItem, info.categorySelected, info.categoryExpanded);
        return;
      }

      if (!itemEquipped)
      {
        ShowToEquipArsenalItem();
        
        return;
      }

      if (!itemUpgraded)
      {
        InstantiateArrowForUpgradeButton();
      }
      else
      {
        string text = string.Empty;

        // stepCompleted must be true before SendTutorialStepCompleted, which reports the field's
        // value. For step 2 the field is set back to false after the send, so ProcessActivityInfo
        // keeps counting windows and shows the final message when the arsenal closes.
        stepCompleted = true;
        SendTutorialStepCompleted(PlayerPreferences.MainMenuTutorStep);
        
        if (PlayerPreferences.MainMenuTutorStep == 2)
        {
          showFinalRadioMessage = 2;
          stepCompleted = false;
          text = LocalizationManager.instance.GetLocalizedValue("CloseArsenal");
        }

        // Moves 2 to 3, 3 to 4, and 4 to 5; step 5 is the one that triggers the reward in
        // ProcessActivityInfo.
        PlayerPreferences.MainMenuTutorStep++;
        // Step 2 labels the close arrow with the CloseArsenal text; other steps pass an empty
        // text, which hides the text box.
        InstatiateArrowForCloseButton(text);
      }
    }   

    /// <summary>
    /// ItemCategory is handled as bit flags. For an item whose Category is Armor|X, mainCategory
    /// becomes X and prevCategory becomes Armor. If Armor is selected and expanded, the arrow
    /// points at X; if X is selected, it points at the item; otherwise it points at Armor.
    /// </summary>
    private void ShowToSelectArsenalItem(EquipItemInfo item, ItemCategory selectedCategory,
      bool mainCategoryExpanded)
    {
      ItemCategory mainCategory;

      if ((item.Category & ItemCategory.Armor) == ItemCategory.Armor)
      {
        // XOR clears the Armor bit here because the check above proved it is set.
        mainCategory = item.Category ^ ItemCategory.Armor;
      }
      else if ((item.Category & ItemCategory.PrimaryWeapon) == ItemCategory.PrimaryWeapon)
      {
        mainCategory = item.Category ^ ItemCategory.PrimaryWeapon;
      }
      else
      {
        // For an item that is neither armor nor primary weapon, Consumables is taken as the inner
        // category.
        mainCategory = ItemCategory.Consumables;
      }

      // XOR-ing back gives the bits that were removed, that is, the parent category the player has
      // to open first.
      ItemCategory prevCategory = mainCategory ^ item.Category;

      if (selectedCategory == prevCategory && mainCategoryExpanded)
      {
        InstantiateArrowForArsenalCategory(mainCategory);
      }
      else if (selectedCategory == mainCategory)
      {
        InstantiateArrowForArsenalItem(item.Id);
      }
      else
      {
        InstantiateArrowForArsenalCategory(prevCategory);
      }
    }

    /// <summary>
    /// Until the item is owned, the buy button is shown; once owned, the equip button.
    /// </summary>
    private void ShowToEquipArsenalItem()
    {
      if (!itemReceived)
        InstantiateArrowForArsenalBuy();
      else
        InstantiateArrowForEquipButton();
    }

    #region Process Tutorial Step

    /// <summary>
    /// Dispatches on the stored step; steps above 4 do nothing here. Handlers that skip ahead set
    /// the step and call back here, so one call can pass several steps, for example from 1 to 2
    /// when the player has rating and on to 3 when the default weapon is already upgraded.
    /// </summary>
    private void ProcessTutorialStep()
    {
      if (mediator == null)
      {
        Debug.LogWarning("mediator == null! The info will be not sent");
        return;
      }

      ClientMonitor.logger.Trace(Common.Debug.LogTag.Mediator, "Process tutorial step " + PlayerPreferences.MainMenuTutorStep);

      switch (PlayerPreferences.MainMenuTutorStep)
      {
        case 0: SendTutorialActivity(0, ActivityState.NotActive); break;
        case 1: ProcessTutorialStep1(); break;
        case 2: ProcessTutorialStep2(); break;
        case 3: ProcessTutorialStep3(); break;
        case 4: ProcessTutorialStep4(); break;
      }
    }

    private void ProcessTutorialStep1()
    {
      itemUpgraded = true;
      itemReceived = true;
      UserInfoModel userInfoModel = MainMenuApplication.Instance.Model.UserInfoModel;

      // A player with any experience or rating has already played, so the intro messages are
      // skipped.
      if (userInfoModel.Experience > 0 || userInfoModel.Rating > 0)
      {
        PlayerPreferences.MainMenuTutorStep = 2;
        ProcessTutorialStep();
      }
      else
      {
        // Two radio messages are chained, each opened from the previous one's Continue. After the
        // second, the step is stored as 2 and marked completed, so step 2 only begins on a later
        // ProcessTutorialStep call.
        InstantiateRadioMessage(LocalizationManager.instance.GetLocalizedValue("TutorialRadioMsg1Step1"), () =>
        {
          InstantiateRadioMessage(LocalizationManager.instance.GetLocalizedValue("TutorialRadioMsg2Step1"), () =>
          {
            PlayerPreferences.MainMenuTutorStep = 2;
            stepCompleted = true;
            SendTutorialActivity(1, ActivityState.NotActive);
            SendTutorialStepCompleted(1);
          });
        });
      }
    }

    private void ProcessTutorialStep2()
    {      
      // The weapon is already owned, so step 2's only open task is the upgrade, tracked by
      // itemUpgraded.
      itemReceived = true;
      itemUpgraded = false;

      // With zero rating, step 2 is skipped for now: no guidance shows and battle clicks pass.
      if (MainMenuApplication.Instance.Model.UserInfoModel.Rating == 0)
      {
        SkipTutorOnCurrentIteraion();
      }
      else
      {
        if (GetIsDefaultWeaponUpgraded())
        {
          PlayerPreferences.MainMenuTutorStep = 3;
          ProcessTutorialStep();
        }
        else
        {
          InstantiateRadioMessage(LocalizationManager.instance.GetLocalizedValue("TutorialRadioMsg1Step2"), () =>
          {
            SendTutorialActivity(2, ActivityState.NotActive);
            InstantiateOpenArsenalArrow();
          });
        }
      }
    }

    /// <summary>
    /// Reports the tutorial inactive and marks the step completed without changing the stored step
    /// number.
    /// </summary>
    private void SkipTutorOnCurrentIteraion()
    {
      SendTutorialActivity(PlayerPreferences.MainMenuTutorStep, ActivityState.NotActive);
      stepCompleted = true;
    }

    private void ProcessTutorialStep3()
    {      
      // Step 3 asks for no upgrade, so itemUpgraded starts true; the award item still has to be
      // received.
      itemUpgraded = true;
      itemReceived = false;

      // The award state and TargetItem both come from index 2 of the league award data, so the
      // name check in ProcessReceivedAwardInfo compares against that award's item.
      LeagueAwardState state = ItemsManager.Instance.GetLeagueAwardState(2);
      TargetItem = ItemsManager.Instance.LeagueIncreaseAwardInfo[2].item;

      if (state == LeagueAwardState.Available)
      {
        InstantiateRadioMessage(LocalizationManager.instance.GetLocalizedValue("LeagueAwardAvailable"), () =>
        {
          SendTutorialActivity(3, ActivityState.NotActive);
          InstantiateOpenProfileArrow();
        });
      }
      else if (state == LeagueAwardState.Received)
      {
        PlayerPreferences.MainMenuTutorStep = 4;
        ProcessTutorialStep();
      }
      else
      {
        // When the award is neither available nor received, the step is marked done for this run
        // but the stored step stays 3.
        stepCompleted = true;
        SendTutorialActivity(3, ActivityState.NotActive);
      }
    }

    private void ProcessTutorialStep4()
    {
      var possession = ItemsManager.Instance.SearchItemInCollection<EquipItemPossession>(2000200194, LobbyNet.instance.CurrentProfile.EquipItemPossessions);

      // A player who already owns at least one of the item has nothing left to do, so the tutorial
      // ends at step 0.
      if (possession != null && possession.Amount>0)
      {
        PlayerPreferences.MainMenuTutorStep = 0;
        SendTutorialActivity(4, ActivityState.NotActive);
        return;
      }

      // Step 4 asks for no upgrade, so itemUpgraded starts true; the item must be bought, so
      // itemReceived starts false.
      itemUpgraded = true;
      itemReceived = false;
      TargetItem = ItemsManager.Instance.SearchItemInCollection<EquipItemInfo>(2000200194, ItemsManager.Instance.EquipItems);

      // Below the item's level requirement the step is skipped for now, since the item could not
      // be used yet.
      if(MainMenuApplication.Instance.Model.UserInfoModel.UserLevel < TargetItem.LevelRequirement)
      {
        SkipTutorOnCurrentIteraion();
      }
      else
      {
        InstantiateRadioMessage(LocalizationManager.instance.GetLocalizedValue("TimeToGetNewArmor"), () =>
        {
          SendTutorialActivity(4, ActivityState.NotActive);
          InstantiateOpenArsenalArrow();
        });
      }
    }

    /// <summary>
    /// stateChanged is true only during this Send, so the shared exchangeInfo does not carry the
    /// event into later sends.
    /// </summary>
    private void SendTutorialActivity(int step, ActivityState state)
    {
      exchangeInfo.tutorialInfo.activityInfo.stateChanged = true;
      exchangeInfo.tutorialInfo.activityInfo.state = state;
      exchangeInfo.tutorialInfo.step = step;
      mediator.Send(exchangeInfo, this);
      exchangeInfo.tutorialInfo.activityInfo.stateChanged = false;
    }

    private void SendTutorialStepCompleted(int step)
    {
      // Reports the current value of stepCompleted, then clears the flag on the shared object
      // after the send.
      exchangeInfo.tutorialInfo.stepCompleted = stepCompleted;
      mediator.Send(exchangeInfo, this);
      exchangeInfo.tutorialInfo.stepCompleted = false;
    }

    #endregion

    private void CreatePopups()
    {
      // Each popup gets MainMenuApplication.Instance as its updater.
      radioMessage = new RadioMessagePopup();
      radioMessage.SetUpdater(MainMenuApplication.Instance);

      textBox = new TextBox();
      textBox.SetUpdater(MainMenuApplication.Instance);

      arrowPopup = new ArrowPopup();
      arrowPopup.SetUpdater(MainMenuApplication.Instance);
    }

    private void InstantiateContinueButton(Action onClick)
    {
      // The continue button is a full-screen invisible button: a click anywhere runs onClick, then
      // removes the button.
      Button button = new GameObject("ContinueButton", typeof (Button), typeof (Image)).GetComponent<Button>();

      continueButton = button.gameObject;

      // The Image stays but is made transparent, so the button still catches clicks while drawing
      // nothing.
      button.GetComponent<Image>().color = Color.clear;
      button.transform.SetParent(MainMenuApplication.Instance.transform, false);

      RectTransform rt = (RectTransform) button.transform;
      // Anchors from 0 to 1 with a zero sizeDelta stretch the RectTransform over the whole parent.
      rt.anchorMin = Vector2.zero;
      rt.anchorMax = Vector2.one;
      rt.sizeDelta = Vector2.zero;

      button.onClick.AddListener(() =>
      {
        if (onClick != null)
          onClick();

        // Only this button's object is destroyed, after the callback runs. A callback that opens
        // another radio message, as in step 1, sets up a new button that survives.
        UnityEngine.Object.Destroy(button.gameObject);
      });
    }

    /// <summary>
    /// Returns false only when a default-set primary weapon is owned at level 1, and then also
    /// copies its equipped state into itemEquipped. Returning true makes step 2 move on to step 3.
    /// </summary>
    private bool GetIsDefaultWeaponUpgraded()
    {
      EquipItemPossession[] possessions = LobbyNet.instance.CurrentProfile.EquipItemPossessions.ToArray();
      EquipItemPossession defaultWeaponPossession = null;

      // Finds the first default item set entry that the player owns in the primary weapon slot.
      // First returns 0 if no entry matches.
      LobbyNet.instance.Items.defaultItemSet.First(item =>
      {
        defaultWeaponPossession =
          ItemsManager.Instance.SearchItemInCollection<EquipItemPossession>(item.item, possessions);

        return defaultWeaponPossession != null && defaultWeaponPossession.Slot == EquipmentSlot.PrimaryWeapon;
      });

      // The owned weapon becomes the target, so ProcessArsenalInfo compares the arsenal selection
      // against its Id.
      TargetItem = defaultWeaponPossession;

      if (defaultWeaponPossession != null && defaultWeaponPossession.Level == 1)
      {
        itemEquipped = defaultWeaponPossession.IsEquipped;

        return false;
      }
      else
      {
        return true;
      }
    }

    /// <summary>
    /// Shows the message at the lower right with a "click to continue" hint, reports the tutorial
    /// Active, hides the arrow and lays the full-screen continue button over everything. Continue
    /// hides both texts and then runs onContinue, which usually shows the next arrow.
    /// </summary>
    private void InstantiateRadioMessage(string text, Action onContinue)
    {     
      radioMessage.SetParent(MainMenuApplication.Instance.transform);   
      radioMessage.SetObjectAlignment(TextAnchor.LowerRight);
      radioMessage.SetText(text);
      radioMessage.SetAnchoredPosition(new Vector2(-20f, 100f));  
      radioMessage.Show();

      textBox.SetParent(MainMenuApplication.Instance.transform);
      textBox.SetObjectAlignment(TextAnchor.LowerRight);
      textBox.SetText(LocalizationManager.instance.GetLocalizedValue("ClickToContinue"));
      // The shared text box is shown here without background or frame; every arrow method turns
      // both back on when it reuses the box.
      textBox.BackgroundEnabled = false;
      textBox.FrameEnabled = false;
      textBox.SetTextSettings(TextAnchor.LowerRight,HorizontalWrapMode.Overflow,VerticalWrapMode.Overflow);
      textBox.SetBackgroundSettings(ContentSizeFitter.FitMode.PreferredSize,ContentSizeFitter.FitMode.PreferredSize);
      textBox.SetAnchoredPosition(new Vector2(-300f, 50f));
      textBox.Show();

      SendTutorialActivity(0, ActivityState.Active);
      arrowPopup.Hide();

      radioMessage.SetText(text);

      InstantiateContinueButton(() =>
      {
        textBox.Hide();
        radioMessage.Hide();

        if (onContinue != null)
          onContinue();
      });
    }

    /// <summary>
    /// Every hint method reuses the single arrowPopup and textBox, reparenting and repositioning
    /// them, so only one hint shows at a time. SetAsLastSibling draws both above the other children
    /// of the menu root.
    /// </summary>
    private void InstantiateOpenArsenalArrow()
    {
      arrowPopup.SetParent(MainMenuApplication.Instance.transform);
      arrowPopup.SetDirection(MovementDirection.Left);
      arrowPopup.SetObjectAlignment(TextAnchor.UpperLeft, false);
      arrowPopup.SetAnchoredPosition(new Vector2(625f, -835f));

      textBox.SetParent(MainMenuApplication.Instance.transform);
      textBox.SetObjectAlignment(TextAnchor.UpperLeft);
      textBox.SetBackgroundSettings(ContentSizeFitter.FitMode.PreferredSize, ContentSizeFitter.FitMode.PreferredSize);
      textBox.SetTextSettings(TextAnchor.MiddleCenter, HorizontalWrapMode.Overflow, VerticalWrapMode.Overflow);
      textBox.SetText(LocalizationManager.instance.GetLocalizedValue("OpenArsenal"));
      textBox.SetAnchoredPosition(new Vector2(814f, -985f));
      textBox.BackgroundEnabled = true;
      textBox.FrameEnabled = true;

      arrowPopup.Show();
      textBox.Show();

      arrowPopup.SetAsLastSibling();
      textBox.SetAsLastSibling();
    }

    private void InstantiateArrowForUpgradeButton()
    {
      arrowPopup.SetParent(MainMenuApplication.Instance.transform);
      arrowPopup.SetDirection(MovementDirection.Left);
      arrowPopup.SetObjectAlignment(TextAnchor.LowerRight);
      arrowPopup.SetAnchoredPosition(new Vector2(-700f, 400f));      

      textBox.SetParent(MainMenuApplication.Instance.transform);
      textBox.SetObjectAlignment(TextAnchor.LowerRight);
      textBox.SetBackgroundSettings(ContentSizeFitter.FitMode.PreferredSize, ContentSizeFitter.FitMode.PreferredSize);
      textBox.SetTextSettings(TextAnchor.MiddleLeft, HorizontalWrapMode.Overflow, VerticalWrapMode.Overflow);
      textBox.SetText(LocalizationManager.instance.GetLocalizedValue("ClickToUpgrade"));
      textBox.BackgroundEnabled = true;
      textBox.FrameEnabled = true;
      textBox.SetAnchoredPosition(new Vector2(-300f, 95f));

      arrowPopup.Show();
      textBox.Show();
    }

    /// <summary>
    /// The arsenal item is found by a GameObject named with the id's decimal text. If none exists,
    /// a warning is logged and the earlier hint stays as it was.
    /// </summary>
    private void InstantiateArrowForArsenalItem(ulong itemId)      
    {
      GameObject parentObject = GameObject.Find(itemId.ToString());

      if (parentObject == null)
      {
        Debug.LogWarning("parentObject was not found, can not create arrow for the default weapon");
        return;
      }  

      Transform parentForArrow = parentObject.transform;

      arrowPopup.SetParent(parentForArrow);
      arrowPopup.SetDirection(MovementDirection.Left);
      arrowPopup.SetObjectAlignment(TextAnchor.MiddleRight);
      arrowPopup.SetAnchoredPosition(Vector2.zero);

      textBox.SetParent(parentForArrow);
      textBox.SetObjectAlignment(TextAnchor.LowerRight, false);
      textBox.SetTextSettings(TextAnchor.UpperLeft, HorizontalWrapMode.Overflow, VerticalWrapMode.Overflow);
      textBox.SetText(LocalizationManager.instance.GetLocalizedValue("SelectItem"));
      textBox.SetAnchoredPosition(new Vector2(0f, -30f));
      textBox.BackgroundEnabled = true;
      textBox.FrameEnabled = true;

      textBox.Show();
      arrowPopup.Show();
    }

    /// <summary>
    /// Points at the close button at the upper right. An empty or null text hides the text box and
    /// shows only the arrow.
    /// </summary>
    private void InstatiateArrowForCloseButton(string text)
    {
      arrowPopup.SetParent(MainMenuApplication.Instance.transform);
      arrowPopup.SetDirection(MovementDirection.Right);
      arrowPopup.SetObjectAlignment(TextAnchor.UpperRight);
      arrowPopup.SetAnchoredPosition(new Vector2(-170f, -125f));      
      arrowPopup.Show();
    
      if (string.IsNullOrEmpty(text))
      {
        textBox.Hide();
      }
      else
      {
        textBox.SetParent(MainMenuApplication.Instance.transform);
        textBox.SetObjectAlignment(TextAnchor.UpperRight);
        textBox.SetBackgroundSettings(ContentSizeFitter.FitMode.PreferredSize, ContentSizeFitter.FitMode.PreferredSize);
        textBox.SetTextSettings(TextAnchor.UpperRight, HorizontalWrapMode.Overflow, VerticalWrapMode.Overflow);
        textBox.SetText(text);
        textBox.BackgroundEnabled = true;
        textBox.FrameEnabled = true;
        textBox.SetAnchoredPosition(new Vector2(-120f, -325f));
        textBox.Show();
      }
    }

    /// <summary>
    /// Points at the profile entry with the OpenLeaguesScreen hint; both popups are raised above
    /// sibling UI.
    /// </summary>
    private void InstantiateOpenProfileArrow()
    {
      arrowPopup.SetParent(MainMenuApplication.Instance.transform);
      arrowPopup.SetDirection(MovementDirection.Up);
      arrowPopup.SetObjectAlignment(TextAnchor.UpperCenter);
      arrowPopup.SetAnchoredPosition(new Vector2(-205f, -310f));

      textBox.SetParent(MainMenuApplication.Instance.transform);
      textBox.SetObjectAlignment(TextAnchor.UpperCenter);
      textBox.SetBackgroundSettings(ContentSizeFitter.FitMode.PreferredSize, ContentSizeFitter.FitMode.PreferredSize);
      textBox.SetTextSettings(TextAnchor.MiddleCenter, HorizontalWrapMode.Overflow, VerticalWrapMode.Overflow);
      textBox.SetText(LocalizationManager.instance.GetLocalizedValue("OpenLeaguesScreen"));
      textBox.BackgroundEnabled = true;
      textBox.FrameEnabled = true;
      textBox.SetAnchoredPosition(new Vector2(-100f, -470f));

      arrowPopup.Show();
      textBox.Show();

      arrowPopup.SetAsLastSibling();
      textBox.SetAsLastSibling();
    }

    /// <summary>
    /// Parents the arrow to the object named LeagueAward2 on the leagues map; no text is shown,
    /// only the arrow.
    /// </summary>
    private void InstantiateTakeAwardArrow()
    {
      Transform parentForArrow = GameObject.Find("LeagueAward2").transform;

      arrowPopup.SetParent(parentForArrow);
      arrowPopup.SetDirection(MovementDirection.Right);
      arrowPopup.SetObjectAlignment(TextAnchor.LowerCenter);
      arrowPopup.SetAnchoredPosition(new Vector2(-290f, -60f));

      textBox.Hide();
      arrowPopup.Show();
    }

    /// <summary>
    /// Points at the leagues map entry inside the profile window with the OpenLeaguesMapScreen
    /// hint.
    /// </summary>
    private void InstantiateOpenLeaguesMapArrow()
    {
      arrowPopup.SetParent(MainMenuApplication.Instance.transform);
      arrowPopup.SetDirection(MovementDirection.Up);
      arrowPopup.SetObjectAlignment(TextAnchor.UpperCenter);
      arrowPopup.SetAnchoredPosition(new Vector2(-450f, -410f));

      textBox.SetParent(MainMenuApplication.Instance.transform);
      textBox.SetObjectAlignment(TextAnchor.UpperCenter);
      textBox.SetBackgroundSettings(ContentSizeFitter.FitMode.PreferredSize, ContentSizeFitter.FitMode.PreferredSize);
      textBox.SetTextSettings(TextAnchor.MiddleCenter, HorizontalWrapMode.Overflow, VerticalWrapMode.Overflow);
      textBox.SetText(LocalizationManager.instance.GetLocalizedValue("OpenLeaguesMapScreen"));
      textBox.BackgroundEnabled = true;
      textBox.FrameEnabled = true;
      textBox.SetAnchoredPosition(new Vector2(-350f, -610f));

      textBox.Show();
      arrowPopup.Show();
    }

    private void InstantiateArrowForEquipButton()
    {
      // A slash in GameObject.Find makes it search by hierarchy path, so this only matches a
      // Button child of EquipInfoObject.
      GameObject button = GameObject.Find("EquipInfoObject/Button");

      if (button == null)
      {
        Debug.LogWarning("/EquipInfoObject/Button does not found, so can not create arrow for equip button!");
        return;
      }

      arrowPopup.SetParent(button.transform);
      arrowPopup.SetDirection(MovementDirection.Up);
      arrowPopup.SetObjectAlignment(TextAnchor.MiddleCenter);
      arrowPopup.SetAnchoredPosition(new Vector2(0f, -170f));      

      textBox.SetParent(button.transform);
      textBox.SetObjectAlignment(TextAnchor.LowerCenter, false);
      textBox.SetBackgroundSettings(ContentSizeFitter.FitMode.PreferredSize, ContentSizeFitter.FitMode.PreferredSize);
      textBox.SetTextSettings(TextAnchor.MiddleLeft, HorizontalWrapMode.Overflow, VerticalWrapMode.Overflow);
      textBox.SetText(LocalizationManager.instance.GetLocalizedValue("EquipItem"));
      textBox.BackgroundEnabled = true;
      textBox.FrameEnabled = true;
      textBox.SetAnchoredPosition(new Vector2(0f, -300f));

      arrowPopup.Show();
      textBox.Show();
    }

    private void InstantiateArrowForArsenalCategory(ItemCategory category)
    {
      // First tries a child with the category's name under an object with the same name, and then
      // the plain name, so both layouts of a category button are found.
      GameObject categoryButton = GameObject.Find(string.Format("{0}/{1}", category.ToString(), category.ToString()));

      if (categoryButton == null)
      {
        categoryButton = GameObject.Find(category.ToString());
      }

      if (categoryButton == null)
      {
        Debug.LogWarning(category.ToString() + " gameObject doe's not found, so can not instantiate arrow for this category");
        return;
      }

      arrowPopup.SetParent(categoryButton.transform);
      arrowPopup.SetDirection(MovementDirection.Left);
      arrowPopup.SetObjectAlignment(TextAnchor.MiddleRight);      
      arrowPopup.SetAnchoredPosition(Vector2.zero);

      textBox.SetParent(categoryButton.transform);
      textBox.SetObjectAlignment(TextAnchor.MiddleRight, false);
      textBox.SetBackgroundSettings(ContentSizeFitter.FitMode.PreferredSize, ContentSizeFitter.FitMode.PreferredSize);
      textBox.SetTextSettings(TextAnchor.MiddleCenter, HorizontalWrapMode.Overflow, VerticalWrapMode.Overflow);
      // The localized category name is put into the SelectXCategory format string as its first
      // argument.
      textBox.SetText(string.Format(LocalizationManager.instance.GetLocalizedValue("SelectXCategory"), LocalizationManager.instance.GetLocalizedValue(category.ToString())));
      textBox.BackgroundEnabled = true;
      textBox.FrameEnabled = true;
      textBox.SetAnchoredPosition(new Vector2(300f, 0f));


      arrowPopup.Show();
      textBox.Show();
    }

    /// <summary>
    /// Points at the buy button at the lower right with the BuyAnItem hint.
    /// </summary>
    private void InstantiateArrowForArsenalBuy()
    {
      arrowPopup.SetParent(MainMenuApplication.Instance.transform);
      arrowPopup.SetDirection(MovementDirection.Right);
      arrowPopup.SetObjectAlignment(TextAnchor.LowerRight);
      arrowPopup.SetAnchoredPosition(new Vector2(-400f, 0f));

      textBox.SetParent(MainMenuApplication.Instance.transform);
      textBox.SetObjectAlignment(TextAnchor.LowerRight);
      textBox.SetBackgroundSettings(ContentSizeFitter.FitMode.PreferredSize, ContentSizeFitter.FitMode.PreferredSize);
      textBox.SetTextSettings(TextAnchor.MiddleCenter, HorizontalWrapMode.Overflow, VerticalWrapMode.Overflow);
      textBox.SetText(LocalizationManager.instance.GetLocalizedValue("BuyAnItem"));
      textBox.SetAnchoredPosition(new Vector2(-416f, 197f));
      textBox.BackgroundEnabled = true;
      textBox.FrameEnabled = true;

      arrowPopup.Show();
      textBox.Show();
    }

    /// <summary>
    /// Finds the bundle category by name, then its first membership, then that bundle's price
    /// content, and requests a purchase at the first price with OnTutorialAwardPurchased as the
    /// callback.
    /// </summary>
    private void TryTakeTutorialAward()
    {
      // First returns 0 (no row) if no bundle category has this name; no membership is in category 0, so the
      // lookup below then only warns.
      ulong tutorAwardCatId =
        LobbyNet.instance.Items.bundleCategory.First(
          entry => entry.name == "menu_tutor_award");

      BundleCategoryMembership awardCatMembership = new BundleCategoryMembership();

      if (
        !
          LobbyNet.instance.Items.bundleCategoryMembership.TryCopyFirst(
            entry => entry.category == tutorAwardCatId, out awardCatMembership))
      {
        // With no membership found, the award is not requested, and the step has already been set
        // to 0.
        Debug.LogWarning("Can not find menu tutorial award category membership!");
        return;
      }

      List<PriceContent> content = ItemsManager.Instance.GetPriceContentByBundleId(awardCatMembership.bundle);

      LobbyNet.instance.RequestPurchase(content[0].price, OnTutorialAwardPurchased, null, 1);
    }

    /// <summary>
    /// Refreshes the user info, then fills the shared receivedAwardInfo with a localized header and
    /// the purchased items and sends it through the mediator.
    /// </summary>
    private void OnTutorialAwardPurchased(Common.Lobby.Protocol.L2C.BuyBundleResult result)
    {
      MainMenuApplication.Instance.Controller.UserInfoController.RefreshUserInfo();
        
      exchangeInfo.receivedAwardInfo.awardNameHeader = LocalizationManager.instance.GetLocalizedValue("MenuTutorAwardHeader");
      exchangeInfo.receivedAwardInfo.SetConent(result.ItemAmountType);
      mediator.Send(exchangeInfo, this);

      // Clear received award info for next notifications
      exchangeInfo.receivedAwardInfo.receivedItems = null;
    }

    /// <summary>
    /// Set once the match-award chest has been shown; until then Notify stops after the chest and
    /// battle-button handling.
    /// </summary>
    private bool activated = false;
    private bool tutorActive = false;
    private IMediator<MainMenuInfo> mediator;
    /// <summary>
    /// The one outgoing message object reused by every send; handlers set a flag, send, then clear
    /// it.
    /// </summary>
    private MainMenuInfo exchangeInfo;
    private RadioMessagePopup radioMessage;
    private ArrowPopup arrowPopup;
    private TextBox textBox;
    /// <summary>
    /// The current full-screen continue button, kept so a leave message can remove it.
    /// </summary>
    private GameObject continueButton;
    /// <summary>
    /// Progress flags for the running step; each step handler sets its own starting values.
    /// </summary>
    private bool itemUpgraded;
    private bool itemReceived;
    private bool itemEquipped;
    private bool profileClosed = false;
    /// <summary>
    /// 2 means step 2's closing message is pending until the arsenal closes; 0 means none.
    /// </summary>
    private int showFinalRadioMessage = 0;
    /// <summary>
    /// True once the running step is done or skipped: battle clicks pass, and window changes only
    /// hide guidance.
    /// </summary>
    private bool stepCompleted = false;
    /// <summary>
    /// Number of windows reported Active and not yet reported NotActive.
    /// </summary>
    private int blockingObjectsCount = 0;   
  }
}
