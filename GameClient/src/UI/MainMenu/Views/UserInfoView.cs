/*
 * Shows the player's level, experience progress, name, currencies, rating and league rank inside
 * the scene's top panel. Awake finds the TopPanelView and resolves each Text and Image by a child
 * path under it. RefreshUserInfo then reads MainMenuApplication's user info model, the level
 * requirements and league table from ItemsManager, and the lobby profile, and writes them into
 * those fields. Update plays a league image blink through the menu's effects manager at random
 * intervals. Notify does nothing here and is virtual, as are the binding and refresh methods, for
 * subclasses to override.
 */
using UnityEngine.UI;
using UnityEngine;
using Common.Debug;

namespace GameClient.UI.MainMenu.Views
{
	public class UserInfoView: MonoBehaviour, IColleague<MainMenuInfo>
    {
        protected IMediator<MainMenuInfo> mediator;
        static string LEAGUE_IMAGE_BLICK_ANIM_NAME = "LeagueImageBlick";
        static string FIRST_LEAGUE_IMAGE_BLICK_ANIM_NAME = "LeagueImageBlick1";
        protected Text levelText; 
        protected Text nameText;
        protected Text hardCurrencyAmountText;
        protected Text softCurrencyAmountText;
        protected Text ratingText;
        protected Text topPanelRankText;
        protected Image leagueImage;
        protected Image xpProgressImage;
        /// <summary>
        /// The league number is appended to this prefix to form the sprite's Resources path.
        /// </summary>
        private const string LEAGUE_SPRITES_PATH = "Sprites/UI/HUD/MatchResult/League_0";
        /// <summary>
        /// Seconds left until the next blink; it is reset to a whole number from 5 to 9, because
        /// the int overload of Random.Range excludes its maximum.
        /// </summary>
        private float animationIntervalTimer;
        /// <summary>
        /// Level last written by RefreshUserInfo.
        /// </summary>
        public int DisplayedLevel { get; private set; }


        public virtual void Notify(MainMenuInfo info)
        {
        }

        public virtual void SetMediator(IMediator<MainMenuInfo> mediator)
        {
            this.mediator = mediator;
        }


        private void Awake()
        {
            // Needs a TopPanelView already in the scene; MainMenuView instantiates the top panel
            // in its base binding, before MainMenuViewMobile adds this panel.
            BindGameObjects(FindObjectOfType<TopPanelView>());
            animationIntervalTimer = Random.Range(5, 10);
        }

        protected virtual void BindGameObjects(TopPanelView topPanelView)
        {
            Transform parentTransform = topPanelView.transform;
            // Every path is resolved under the top panel's transform, not under this panel's own.
            levelText = parentTransform.FindChildComponent<Text>("LevelBg*/Text*");
            nameText = parentTransform.FindChildComponent<Text>("NameObject*/PlayerName*");
            hardCurrencyAmountText = parentTransform.FindChildComponent<Text>("HardPanel*/Amount*");
            softCurrencyAmountText = parentTransform.FindChildComponent<Text>("SoftPanel*/Amount*");
            ratingText = parentTransform.FindChildComponent<Text>("RatingPoints*/RatingText*");
            topPanelRankText = parentTransform.FindChildComponent<Text>("RatingPoints*/RankText*");
            leagueImage = parentTransform.FindChildComponent<Image>("RatingPoints*/Image*");
            xpProgressImage = parentTransform.FindChildComponent<Image>("XpProgressPanel*/Fill*");
        }

        public virtual void RefreshUserInfo()
        {

            var userInfoModel = MainMenuApplication.Instance.Model.UserInfoModel;

            levelText.text = userInfoModel.UserLevel.ToString();
            DisplayedLevel = userInfoModel.UserLevel;

            var levelsReq = ItemsManager.Instance.LevelUpRequirements;
            // levelsReq[level] is the experience at which the current level began, and the next
            // entry is the target, or the same value at the last level. Example: entries 300 and
            // 500 for levels 3 and 4 with 400 experience give 100 of 200, a fill of 0.5.
            int xpRequirementToPrevLvl = levelsReq[userInfoModel.UserLevel].experienceRequirement;
            int xpRequirementToCurLvl = levelsReq.Length > userInfoModel.UserLevel + 1 ?
                levelsReq[userInfoModel.UserLevel + 1].experienceRequirement : xpRequirementToPrevLvl;

            int donePartXp = userInfoModel.Experience - xpRequirementToPrevLvl;
            int fullPartXp = xpRequirementToCurLvl - xpRequirementToPrevLvl;

            // At the last level with enough experience the bar is full; this also skips the
            // division, whose denominator is 0 there.
            if (levelsReq.Length <= userInfoModel.UserLevel + 1 && 
                userInfoModel.Experience >= levelsReq[userInfoModel.UserLevel].experienceRequirement)
            {
                xpProgressImage.fillAmount = 1;
            }
            else
            {
                xpProgressImage.fillAmount = ((float)donePartXp / (float)fullPartXp);
            }

            nameText.text = GameClient.Network.LobbyNet.instance.CurrentProfile.PlayerName;

            hardCurrencyAmountText.text = userInfoModel.HardCurrency.ToString();
            softCurrencyAmountText.text = userInfoModel.SoftCurrency.ToString();
            // In the last league only the rating is shown; otherwise it shows the rating over the
            // current league's increaseRating. Example: with three leagues, league 1 shows the
            // rating over league 1's increaseRating, and league 2 shows the rating alone.
            if (userInfoModel.League + 1 >= (ulong)ItemsManager.Instance.LeaguesInfo.Length)
            {
                ratingText.text = userInfoModel.Rating.ToString();
            }
            else
            {
                ratingText.text = string.Format("{0}/{1}", userInfoModel.Rating.ToString(), ItemsManager.Instance.LeaguesInfo[(int)userInfoModel.League].increaseRating.ToString());
            }
            // The rank text comes from the localization key "Rank_" followed by the league number.
            topPanelRankText.text = LocalizationManager.instance.GetLocalizedValue("Rank_" + userInfoModel.League.ToString());
            SetLeagueImage(userInfoModel.League, leagueImage);
        }

        protected virtual bool SetLeagueImage(ulong league, Image image)
        {
            // The old sprite is cleared first, so when no sprite resource exists for the league
            // the image stays empty and the method returns false.
            if (image.sprite != null)
            {
                image.sprite = null;
            }

            if (UnityEngine.Resources.Load<Sprite>(LEAGUE_SPRITES_PATH + league.ToString()) == null)
            {
                ClientMonitor.logger.Log(LogTag.MainMenu, "There isn't sprite for league " + league++.ToString() + " in resources!");
                return false;
            }

            image.sprite = UnityEngine.Resources.Load<Sprite>(LEAGUE_SPRITES_PATH + league.ToString());
            return true;
        }

        protected virtual void Update()
        {
            // Counts down by frame time; when the timer reaches zero it is reset before the
            // animation plays.
            if ((animationIntervalTimer -= Time.deltaTime) <= 0)
            {
                animationIntervalTimer = Random.Range(5, 10);
                // Leagues below 4 play the animation named by FIRST_LEAGUE_IMAGE_BLICK_ANIM_NAME,
                // all others the one named by LEAGUE_IMAGE_BLICK_ANIM_NAME.
                if (MainMenuApplication.Instance.Model.UserInfoModel.League < 4)
                {
                    MainMenuApplication.Instance.View.EffectsManager.PlayAnim(FIRST_LEAGUE_IMAGE_BLICK_ANIM_NAME, leagueImage.transform);
                    return;
                }
                MainMenuApplication.Instance.View.EffectsManager.PlayAnim(LEAGUE_IMAGE_BLICK_ANIM_NAME, leagueImage.transform);
            }
        }
    }
}
