/*
 * Asks the lobby for made-up names as soon as the window wakes, and fills the name buttons when
 * they arrive. Pressing OK locks the view and sends the field's text. On success it reloads the
 * profile, then refreshes the user info and closes. The lock is lifted on both outcomes.
 */
using GameClient.Network;
using UnityEngine;
using UnityEngine.UI;
using static Common.Lobby.Protocol.L2C;

namespace GameClient.UI.MainMenu.Views
{
    /// <summary>
    /// The name-change window: shows names the lobby makes up, puts a pressed one in the input field, where the
    /// player may type another, and sets the field's name. The lobby's refusal shows the general error message.
    /// </summary>
    public sealed class NameChange : MonoBehaviour
    {
        private InputField nameInput;
        private Transform randomNames;

        private void Awake()
        {
            nameInput = transform.FindChildComponent<InputField>("NameInput*");
            randomNames = transform.Find("RandomNames*");
            transform.FindChildComponent<Button>("OkButton*").onClick.AddListener(SetName);
            transform.FindChildComponent<Button>("CloseButton*").onClick.AddListener(() => Destroy(gameObject));
            LobbyNet.instance.GetRandomNames(ShowRandomNames);
        }

        /// <summary>One button a name; buttons beyond the names given are hidden.</summary>
        private void ShowRandomNames(string[] names)
        {
            for (int i = 0; i < randomNames.childCount; i++)
            {
                Transform nameButton = randomNames.GetChild(i);
                // With three names and five buttons, buttons 0 to 2 show and 3 and 4 are hidden.
                // Names beyond the button count are not shown.
                nameButton.gameObject.SetActive(i < names.Length);
                if (i < names.Length)
                {
                    // Declared inside the loop body so each listener captures its own name.
                    // Capturing i instead would leave every listener reading the index the loop
                    // ended on.
                    string randomName = names[i];
                    nameButton.FindChildComponent<Text>("Text*").text = randomName;
                    nameButton.GetComponent<Button>().onClick.AddListener(() => nameInput.text = randomName);
                }
            }
        }

        private void SetName()
        {
            var application = MainMenuApplication.Instance;
            application.View.LockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageGeneral"), 0.5f);
            LobbyNet.instance.SetName(nameInput.text, result =>
            {
                if (result != TransactionResult.Result.Success)
                {
                    application.View.LockView.Disable();
                    application.View.MessagesPanelView.ShowMessage(LocalizationManager.instance.GetLocalizedValue("ErrorMessageGeneralHeader"),
                        LocalizationManager.instance.GetLocalizedValue("ErrorMessageGeneralText"));
                    // The window stays open after a refusal, so the player can edit the name and
                    // press OK again.
                    return;
                }
                // The lock is lifted and the window closed only after the profile request calls
                // back, so the lock covers both round trips.
                LobbyNet.instance.RequestProfile(() =>
                {
                    application.View.LockView.Disable();
                    application.Controller.UserInfoController.RefreshUserInfo();
                    Destroy(gameObject);
                });
            });
        }
    }
}
