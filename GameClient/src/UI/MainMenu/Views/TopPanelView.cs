/*
 * Top bar that opens the bank on its soft and hard currency buttons, opens the settings window on
 * the options button, and hides or shows itself as tutorial activity changes. Awake finds the
 * buttons by child path and builds a concealer for the panel's own GameObject; the mediator is
 * attached afterwards by the main menu view. Notify reads only the tutorial part of each message,
 * and on a state change the panel flips its visibility and sends its own activity state back
 * through the mediator.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views
{
	/// <summary>
	/// Top bar with the currency and options buttons. Its visibility follows the tutorial
	/// inversely, and it reports each change back through the mediator.
	/// </summary>
	public sealed class TopPanelView : MonoBehaviour, IColleague<MainMenuInfo>
    {
        private Button GetHardCurrencyButton;
        private Button GetSoftCurrencyButton;
        private PointerDownButton OptionsButton;
        private IObjectConcealer mainConcealer;

        private IMediator<MainMenuInfo> mediator;
        /// <summary>
        /// Reused for every send; this class writes only topPanelInfo.activityInfo and leaves every
        /// other field as it is.
        /// </summary>
        private MainMenuInfo exchangeInfo;


        public void SetMediator(IMediator<MainMenuInfo> mediator)
        {
            this.mediator = mediator;
        }

      

        private void Awake()
        {
            BindGameObjects();
            BindInteractiveComponents();

            // Strips Unity's clone suffix from the name.
            this.gameObject.name = gameObject.name.Replace("(Clone)", string.Empty);
        }
        
        private void BindInteractiveComponents()
        {
            // Both currency buttons go to the menu's shared BankView and pick the category to
            // open; only the category differs.
            GetSoftCurrencyButton.onClick.AddListener(() =>
            {
                MainMenuApplication.Instance.View.BankView.Open(BankView.ProductCategory.SoftCurrency);
            });
            GetHardCurrencyButton.onClick.AddListener(() =>
            {
                MainMenuApplication.Instance.View.BankView.Open(BankView.ProductCategory.HardCurrency);
            });

            OptionsButton.onClick.AddListener(SettingsWindow.CreateWindow);
        }

        private void BindGameObjects()
        {
            // These lookups run in Awake, during Instantiate, before SetMediator is called.
            GetSoftCurrencyButton = transform.FindChildComponent<Button>("SoftPanel*/BankButton*");

            GetHardCurrencyButton = transform.FindChildComponent<Button>("HardPanel*/BankButton*");

            OptionsButton = transform.FindChildComponent<PointerDownButton>("OptionsButton*");

            var concealer = new AlphaScaleConcealer(transform.gameObject, false);
            concealer.SetUpdater(MainMenuApplication.Instance);
            mainConcealer = concealer;
        }


        public void Notify(MainMenuInfo info)
        {
            ProcessTutorialInfo(info.tutorialInfo);
        }

        private void ProcessTutorialInfo(TutorialInfo info)
        {
            // Messages without a tutorial state change are ignored, so the panel neither toggles
            // nor reports again.
            if (!info.activityInfo.stateChanged)
                return;

            // Tutorial NotActive shows the panel and reports Active. Anything else hides it and
            // reports NotActive.
            if (info.activityInfo.state == ActivityState.NotActive)
            {
                mainConcealer.Show();
                SendActivityChanged(ActivityState.Active);
            }
            else
            {
                mainConcealer.Hide();
                SendActivityChanged(ActivityState.NotActive);
            }
        }

        private void SendActivityChanged(ActivityState state)
        {
            // Visibility has already changed by this point, so without a mediator the panel still
            // shows or hides but the change is not reported.
            if (mediator == null)
            {
                Debug.LogWarning("Mediator == null, info can not be sent!");
                return;
            }
            exchangeInfo.topPanelInfo.activityInfo.stateChanged = true;
            exchangeInfo.topPanelInfo.activityInfo.state = state;
            mediator.Send(exchangeInfo, this);
        }
    }
}
