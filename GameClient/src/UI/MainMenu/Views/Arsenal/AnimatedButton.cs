/*
 * Wraps a toggle and its selected icon, both found under the given transform. Turning the toggle
 * on plays a select animation, and turning it off hides the icon and stops the animation.
 * needInvokeCallback guards the animation's completion callback, so the icon is shown only if the
 * toggle is still on and no disable has happened since the animation started.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views.Arsenal {

	/// <summary>
	/// Toggle armory category.
	/// </summary>
	public abstract class AnimatedButton {

		protected Toggle toggle { get; private set; }
		private Image selectedIcon;
		private AnimationEffectsHandler playingAnim;
		private bool needInvokeCallback = false;

        public AnimatedButton(Transform bTransform) {
			this.selectedIcon = bTransform.FindChildComponent<Image> ("toggle*/selected*");
			this.toggle = bTransform.FindChildComponent<Toggle> ("toggle*");
		}

		public void PlaySelectAnim() {
			playingAnim = MainMenuApplication.Instance.View.EffectsManager.PlayAnim("ArsenalTabSelect", selectedIcon.transform, () => {
                if(needInvokeCallback && toggle.isOn) {
                    selectedIcon.enabled = true;
                    playingAnim = null;
                    needInvokeCallback = false;
                }
			});
            needInvokeCallback = true;
		}

		public void SetToggleCallback(System.Action<bool> callback) {
			// Clears earlier listeners, so repeated calls leave exactly one callback on the
			// toggle.
			toggle.onValueChanged.RemoveAllListeners();
			toggle.onValueChanged.AddListener((isOn)=>{
				callback(isOn);
				if (isOn) {
                    PlaySelectAnim();
                } else {
                    SetSelectedAnimDisabled();
				}
			});
		}

		public void SetSelectedAnimDisabled() {
			// Clearing the flag makes any pending completion callback do nothing, even if the
			// animation still finishes.
			selectedIcon.enabled = needInvokeCallback = false;
			if (playingAnim != null) {
				playingAnim.Stop();
				playingAnim = null;
			}
		}

		public bool GetIsSelected() {
			return toggle.isOn;
		}

		public void SetUnselected() {
			toggle.isOn = false;
		}

		public void SetToggleGroup(ToggleGroup group) {
			toggle.group = group;
		}

		public void SetSelected() {
            SetSelectedAnimDisabled();
            // Setting isOn to a value it already has does not fire onValueChanged, so the event is
            // invoked directly to rerun the callback and the animation.
            if(toggle.isOn) {
                toggle.onValueChanged.Invoke(true);
            } else {
                toggle.isOn = true;
            }
		}
	}
}
