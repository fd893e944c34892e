/*
 * Public methods here are meant as targets for animation events on the same object's Animator:
 * they toggle the main menu lock view through the application singleton, or stop that Animator.
 */
using UnityEngine;

namespace GameClient.UI.MainMenu
{
    /// <summary>
    /// RequireComponent makes sure that Awake's GetComponent finds an Animator.
    /// </summary>
    [RequireComponent(typeof (Animator))]
    public class AnimatorEventFunctions : MonoBehaviour
    {
        private Animator animator;

        void Awake()
        {
            animator = GetComponent<Animator>();
        }

        public void PlaySound(MainMenuSoundNames.SoundType type)
        {
        }

        public void EnableLock()
        {
            MainMenuApplication.Instance.View.LockView.Enable();
        }

        public void DisableLock()
        {
            MainMenuApplication.Instance.View.LockView.Disable();
        }

        public void SetAnimatorDisabled()
        {
            // Nothing in this class turns the Animator back on.
            animator.enabled = false;
        }
    }
}
