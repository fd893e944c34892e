/*
 * Shows a hold-to-pick-up indicator for drops near the local avatar. Init must run first: it
 * prepares a query over drops and their transforms and stores a static per-frame updater. Each
 * Update runs that updater on this component, which sets canPickup, holdTime and keyPressed, then
 * fades the canvas and fills the progress image from holdTime.
 */
using Common;
using Common.Game;
using ES;
using GameClient.Resources;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;

namespace GameClient.UI.HUD {
    public class PickupIndicator : MonoBehaviour {
        private const float HoldDuration = 2.5f;
        private const float HideSpeed = 2.5f;

        /// <summary>
        /// Static, so every indicator shares the one updater that Init builds; it is null until
        /// Init is called.
        /// </summary>
        private static System.Action<PickupIndicator> UpdatePickupIndicators;

        private CanvasGroup canvasGroup;
        private Image progressImage;

        private bool canPickup;

        public float holdTime;
        /// <summary>
        /// True on a frame in which holdTime had already passed HoldDuration when the scan began;
        /// it is reset every frame.
        /// </summary>
        public bool keyPressed;

        public static PickupIndicator instance;

        public static void Init(QueryExecutor queryExecutor) {
            UpdatePickupIndicators = MakeProcessorUpdatePickupIndicators(queryExecutor);
        }

        static System.Action<PickupIndicator> MakeProcessorUpdatePickupIndicators(QueryExecutor queryExecutor) {
            var query = new Query().Join<GameStateTables>().
                Components<Drop, Transformation>(ts => ts.drop, ts => ts.transformation).Prepare(queryExecutor);

            return (self) => {
                self.canPickup = false;
                self.keyPressed = false;

                var tables = GameMatch.instance.gamestate.tables;

                // Without a local avatar nothing can be picked up, and the hold timer restarts.
                ulong localTeam = 0;
                Common.Game.Avatar localAvatar;
                if (tables.avatar.TryGetCopy(GameMatch.instance.localAvatarID, out localAvatar)) {
                    localTeam = (ulong)localAvatar.team;
                }
                else {
                    self.canPickup = false;
                    self.holdTime = 0;
                    return;
                }

                var held = false;

                query.Exec(tables, (ulong dropId, ref Drop drop, ref Transformation transform) => {
                    // Only drops of the local team or of team 0 are considered.
                    if (drop.team == localTeam || drop.team == 0) {
                        Transformation localTransform;
                        if (tables.transformation.TryGetCopy(GameMatch.instance.localAvatarID, out localTransform)) {
                            var avatarPositionH = localTransform.position;
                            avatarPositionH.Y = 0.0f;
                            var dropPositionH = transform.position;
                            dropPositionH.Y = 0.0f;

                            // In range means within 0.9 horizontally and within 1.8 vertically,
                            // and the player does not own the drop. The vertical test uses the raw
                            // Y values because avatarPositionH and dropPositionH were flattened.
                            if (BEPUutilities.Vector3.Distance(avatarPositionH, dropPositionH) <= GameState.pickupDistanceH && Mathf.Abs(localTransform.position.Y - transform.position.Y) < GameState.pickupDistanceV && drop.owner!=GameMatch.instance.localAvatarID) {
                                self.canPickup = true;
                                // This is checked before the current frame's increment, so
                                // keyPressed lags one frame behind holdTime.
                                if (self.holdTime > HoldDuration) {
                                    self.keyPressed = true;
                                }

                                if (CrossPlatformInputManager.GetButton("FirstAidKit")) {
                                    self.holdTime += Time.unscaledDeltaTime;
                                    held = true;
                                }
                            }
                        }
                    }
                });

                // Releasing the button, or being out of range of every drop, restarts the hold
                // from zero.
                if (!held) {
                    self.holdTime = 0;
                }
            };
        }

        void Awake() {
            canvasGroup = GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0;

            // Needs a CanvasGroup on this object and a child named Progress that has an Image.
            progressImage = transform.FindChild("Progress").GetComponent<Image>();

            instance = this;
        }

        void Update() {
            // Uses canPickup from the previous frame, because the updater runs after this check;
            // SetActive is only called when the value changes.
            if (GameClient.Managers.GuiManager.Instance.pickupButton.activeSelf != canPickup) {
                GameClient.Managers.GuiManager.Instance.pickupButton.SetActive(canPickup);
            }

            UpdatePickupIndicators(this);

            // At 2.5 per second, a full fade in or out takes 0.4 s of unscaled time. The fill
            // shows holdTime against HoldDuration, so 1.25 s of holding appears as 0.5.
            var delta = canPickup ? HideSpeed : -HideSpeed;
            canvasGroup.alpha = Mathf.Clamp01(canvasGroup.alpha + delta * Time.unscaledDeltaTime);

            progressImage.fillAmount = Mathf.Clamp01(holdTime / HoldDuration);
        }
    }
}
