using System.Collections.Generic;
using Common.Game.Input;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

namespace GameClient
{
    /// <summary>
    /// Turns the player's input into the match's local input each frame: look axes into yaw and
    /// pitch (with the sensitivity and inversion settings), move axes into the move buttons, a
    /// full forward push into running when joystick sprint is on, the HUD's held buttons into
    /// their buttons. A running close-combat prompt takes over the input.
    /// </summary>
    public class InputController : MonoBehaviour
    {
        public static InputController instance;
        public static float sensitivityX = 1f;
        public static float sensitivityY = 1f;
        public static bool invertMouse;
        public static bool joySprint;

        private const float MaxPitch = 89f;

        private void Awake()
        {
            instance = this;
        }

        private void Update()
        {
            var gameMatch = GameMatch.instance;
            if (gameMatch == null || gameMatch.localInput == null)
            {
                return;
            }

            var input = gameMatch.localInput;
            var qteController = gameMatch.GetAvatarManager().LocalQteController;
            if (qteController != null && qteController.UpdateQteInput(input))
            {
                return;
            }

            input.yaw = Common.Utility.TruncateAngle(input.yaw + Input.GetAxis("Mouse X") * sensitivityX);
            input.pitch = Mathf.Clamp(input.pitch + Input.GetAxis("Mouse Y") * sensitivityY * (invertMouse ? 1f : -1f), -MaxPitch, MaxPitch);

            var horizontal = Input.GetAxis("Horizontal");
            var vertical = Input.GetAxis("Vertical");
            var buttons = Buttons.Zero;
            if (vertical > 0) buttons |= Buttons.Forward;
            if (vertical < 0) buttons |= Buttons.Backward;
            if (horizontal < 0) buttons |= Buttons.Left;
            if (horizontal > 0) buttons |= Buttons.Right;
            if (joySprint && vertical >= 1f) buttons |= Buttons.Run;
            foreach (var button in HudButtons)
            {
                if (CrossPlatformInputManager.GetButton(button.Key))
                {
                    buttons |= button.Value;
                }
            }
            input.buttons = buttons;
            // A tap while dead asks for the respawn; the worker sends it once and clears it.
            if (gameMatch.localAvatarID == 0 && gameMatch.GetRespawnTime() == 0 && (buttons & Buttons.Shoot) != 0)
            {
                input.respawn = true;
            }
        }

        /// <summary>
        /// The HUD's touch buttons by the virtual button names their handlers press.
        /// </summary>
        private static readonly KeyValuePair<string, Buttons>[] HudButtons =
        {
            new KeyValuePair<string, Buttons>("Shoot", Buttons.Shoot),
            new KeyValuePair<string, Buttons>("Aim", Buttons.Aim),
            new KeyValuePair<string, Buttons>("Reload", Buttons.Reload),
            new KeyValuePair<string, Buttons>("Grenade", Buttons.Consume0),
            new KeyValuePair<string, Buttons>("Knife", Buttons.Knife),
            new KeyValuePair<string, Buttons>("Sprint", Buttons.Run),
            new KeyValuePair<string, Buttons>("Crouch", Buttons.Crouch),
            new KeyValuePair<string, Buttons>("FirstAidKit", Buttons.Pickup),
        };
    }
}
