using Common.Game.Input;
using UnityEngine;

namespace GameClient
{
    /// <summary>
    /// Turns the player's input into the match's local input each frame: look axes into yaw and
    /// pitch (with the sensitivity and inversion settings), move axes into the move buttons, a
    /// full forward push into running when joystick sprint is on. A running close-combat prompt
    /// takes over the input.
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
            var buttons = input.buttons & ~(Buttons.Forward | Buttons.Backward | Buttons.Left | Buttons.Right | Buttons.Run);
            if (vertical > 0) buttons |= Buttons.Forward;
            if (vertical < 0) buttons |= Buttons.Backward;
            if (horizontal < 0) buttons |= Buttons.Left;
            if (horizontal > 0) buttons |= Buttons.Right;
            if (joySprint && vertical >= 1f) buttons |= Buttons.Run;
            input.buttons = buttons;
        }
    }
}
