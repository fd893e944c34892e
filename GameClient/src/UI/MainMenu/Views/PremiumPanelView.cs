/*
 * Drives the premium block of the top panel. Start binds the buy button and the state object, then
 * applies the premium time left from the model. While premium is active, Update refreshes the
 * timer text about once a second; otherwise the buy button is shown or hidden by player level.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views
{
	public sealed class PremiumPanelView : MonoBehaviour
	{
		#region Fields
		private Button buyButton;
		private Text timerLabel;

		private IObjectConcealer buyButtonConcealer;
		private IObjectConcealer stateObjectConcealer;

		private string hoursText;
		private string minutesText;
		private string secondsText;
		private string daysText;
		private string premiumText;
		private string activateText;

		/// <summary>
		/// Accumulates frame time between refreshes of the timer.
		/// </summary>
		private float updateTimer = 0f;
		private const float UPDATE_TIMER_DELTA_TIME = 1f;
		private bool isPremiumEnabled;
		#endregion

		#region MonoBehaviour lifecycle
		// Use this for initialization
		private void Start()
		{
			BindGameObjects();
			BindInteractiveComponents();

			SetState(MainMenuApplication.Instance.Model.PremiumPanelModel.GetPremiumTimeLeft());
		}

		// Update is called once per frame
		private void Update()
		{
			if (!isPremiumEnabled)
			{
				return;
			}

			// For example, at 60 frames per second the sum passes 1 second after 61 frames; it is
			// then reset to 0, so any overshoot is dropped.
			if ((updateTimer += Time.deltaTime) > UPDATE_TIMER_DELTA_TIME)
			{
				updateTimer = 0.0f;
				SetState(MainMenuApplication.Instance.Model.PremiumPanelModel.GetPremiumTimeLeft());
			}
		}
		#endregion

		#region Methods
		private void BindGameObjects()
		{
			// The paths are resolved under the top panel view, not under this component's own
			// transform.
			Transform parent = MainMenuApplication.Instance.View.TopPanelView.transform;

			buyButton = parent.FindChildComponent<Button>("NameObject*/PlayerName*/Premium/Button");
			buyButtonConcealer = new SimpleObjectConcealer(buyButton.gameObject);

			stateObjectConcealer = new SimpleObjectConcealer(parent.Find("NameObject*/PlayerName*/Premium/StateObject").gameObject);
			timerLabel = parent.FindChildComponent<Text>("NameObject*/PlayerName*/Premium/StateObject/TimerText");
		}

		private void BindInteractiveComponents()
		{
			buyButton.onClick.AddListener(() =>
				{
					MainMenuApplication.Instance.View.BankView.Open(BankView.ProductCategory.Premium);
				});
		}

		/// <summary>
		/// Public so other code can apply a new time left directly; a positive value also switches
		/// Update polling back on.
		/// </summary>
		public void SetState(TimeSpan timeLeft)
		{

			if (timeLeft > TimeSpan.Zero)
			{
				buyButtonConcealer.Hide();
				stateObjectConcealer.Show();
				isPremiumEnabled = true;

				string timeLeftMessage = MainMenuApplication.Instance.View.TimeSpanToString(timeLeft);

				timerLabel.text = premiumText + " " + timeLeftMessage;
			}
			else
			{
				// Players below level 3 see no buy button at all.
				if (MainMenuApplication.Instance.Model.UserInfoModel.UserLevel < 3)
				{
					buyButtonConcealer.Hide();
				}
				else
				{
					buyButtonConcealer.Show();
				}
				stateObjectConcealer.Hide();
				// Stops the polling in Update until SetState receives a positive time again.
				isPremiumEnabled = false;
			}
		}
		#endregion
	}
}
