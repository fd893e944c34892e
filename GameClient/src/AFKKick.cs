/*
 * Watches player inactivity during a running match and returns the client to the main menu when no
 * input arrives within the idle period. Each frame, the deadline is pushed forward while there is
 * no match, while the debug stats view is shown, or once the match has finished. Otherwise, a
 * countdown window shows in the last few seconds with a localized label that agrees in number with
 * the remaining seconds. Mouse motion above one unit on either axis, or any key press, resets the
 * deadline. On expiry, the static flag is set, a "matchFinish" event with reason "afk" is sent,
 * and the main menu loads.
 */
using UnityEngine;
using GameClient.Analytics;
using GameClient.Loaders;
using GameClient.Managers;
using GameClient.UI.HUD;

namespace GameClient
{
    public class AFKKick : MonoBehaviour
    {
        /// <summary>
        /// Absolute deadline in Time.time seconds, not a countdown.
        /// </summary>
        private float kickTime;
        /// <summary>
        /// Five minutes, in seconds.
        /// </summary>
        private float idleTime = 5 * 60;
        private float warningTime = 5;
        /// <summary>
        /// Static and never cleared in this file, so once set it stops the checks in every
        /// instance.
        /// </summary>
        public static bool kickForBeingIdle = false;

        private void Awake()
        {
            kickTime = Time.time + idleTime;
        }

        private void Update()
        {
            if (kickForBeingIdle)
                return;

            if (GameMatch.instance == null || (GuiManager.Instance != null && GuiManager.Instance.ShowDbgStats) || GameMatch.instance.IsFinished())
            {
                kickTime = Time.time + idleTime;
                return;
            }

            if (kickTime <= Time.time)
            {
                kickForBeingIdle = true;
                ClientAnalytics.instance.SendEvent(new GameEvent("matchFinish")
                    .AddParam("reason", "afk")
                    .AddParam("duration", GameMatch.instance.GetMatchSeconds()));

                SceneLoader.LoadScene("MainMenu", SceneLoader.SceneType.MainMenu);
            }
            else
            {
                float remainedTime = kickTime - Time.time;
                bool show = remainedTime <= warningTime;
                if (show)
                {
                    KickWindow.Enable();

                    // Truncates toward zero, so 4.7 seconds left shows as 4.
                    int value = (int)remainedTime;
                    // Despite its name, this holds the last digit: for 12 it is 2.
                    int tens = value % 10;
                    // True when the tens digit is 1. For 12, 12 - 2 = 10 gives true, and for 22
                    // the result is 20, giving false.
                    bool isTeen = (value % 100 - tens) == 10;
                    string message = LocalizationManager.instance.GetLocalizedValue("KickWarning");
                    string timeLabel;
                    // The last digit picks the label key: 1 gives "Секунду", 2 to 4 give
                    // "Секунды", and anything else gives "Секунд". Values 11 to 14 fall back to
                    // "Секунд" through isTeen.
                    switch (tens)
                    {
                        case 1:
                            timeLabel = isTeen ? LocalizationManager.instance.GetLocalizedValue("Секунд") : LocalizationManager.instance.GetLocalizedValue("Секунду");
                            break;
                        case 2:
                        case 3:
                        case 4:
                            timeLabel = isTeen ? LocalizationManager.instance.GetLocalizedValue("Секунд") : LocalizationManager.instance.GetLocalizedValue("Секунды");
                            break;
                        default:
                            timeLabel = LocalizationManager.instance.GetLocalizedValue("Секунд");
                            break;
                    }
                    KickWindow.SetText(string.Format("{0} {1} {2}", message, value, timeLabel));
                }
                else
                    KickWindow.Disable();

                float mx = Input.GetAxis("Mouse X");
                float my = Input.GetAxis("Mouse Y");

                // The threshold of 1.0 ignores small mouse jitter.
                if (Mathf.Abs(mx) > 1.0f || Mathf.Abs(my) > 1.0f || Input.anyKeyDown)
                {
                    kickTime = Time.time + idleTime;
                }
            }
        }
    }
}
