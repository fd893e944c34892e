/*
 * Runs the local player's side of a quick-time struggle with a zombie as a per-frame state
 * machine: Inactive, Starting, Process, Win or Lose, Ending, then Inactive again. It polls the
 * match's qteFight and qteResult tables, keyed by avatar id, to start a fight and to learn its
 * outcome. While active, it detaches the first-person camera under its own root and blends that
 * root onto the zombie's camera dummy. It holds the root there, then blends it back to the
 * player's camera root before reattaching. UpdateQteInput is called from outside with each local
 * input to aim yaw at the zombie and to send the Secondary button once enough clicks are counted.
 */
using Common;
using Common.Game;
using Common.Game.Input;
using GameClient.Audio;
using GameClient.Inventory.Loaders;
using GameClient.Managers.Game;
using System;
using UnityEngine;

namespace GameClient.Player
{
    /// <summary>
    /// Manages the first-person QTE state, input and camera
    /// </summary>
    public class QteController : MonoBehaviour
    {
        public GameObject AttackingZombie { get; private set; }
        public ulong AttackingZombieId { get; private set; }
        /// <summary>
        /// Number of left mouse clicks counted in Process before qteButtonPressed is set.
        /// </summary>
        public int QteKeyPressRequired = 2;

        /// <summary>
        /// Blend speeds in normalized units per second. At 8 the blend onto the zombie takes 0.125
        /// s; at 2.5 the blend back takes 0.4 s.
        /// </summary>
        private const float StartingQteSpeed = 8f;
        private const float QteWinTime = 1f;
        private const float EndingQteSpeed = 2.5f;

        private GameObject attackingZombieSkin;
        private Animator attackingZombieAnimator;
        private HandsLoader handsLoader;
        private Transform attackingZombieCameraRoot;
        private GameObject attackingZombieKnifeRoot;

        public QteState CurrentQteState { get; private set; }
        /// <summary>
        /// Progress of the current blend or hold, reset to 0 on each state entry.
        /// </summary>
        private float stateNormalizedTime = 0;
        private int qteKeyPressCount = 0;
        /// <summary>
        /// Camera pose captured when a blend begins, used as the Lerp/Slerp origin.
        /// </summary>
        private Vector3 lastPos;
        private Quaternion lastRot;

        private GameObject cameraQteRoot;
        private bool qteButtonPressed = false;
        private FirstPersonCamera firstPersonCamera;
        
        /// <summary>
        /// Invoked once, either by Cleanup at the end of a fight or by OnDestroy, and then cleared.
        /// </summary>
        private System.Action cleanupAction;

        public enum QteState
        {
            Inactive,
            Starting,
            Process,
            Win,
            Lose,
            Ending
        }

        void Awake()
        {
            firstPersonCamera = GetComponent<FirstPersonCamera>();
            cameraQteRoot = new GameObject("Camera QTE Root");
        }

        void OnDestroy()
        {
            if (handsLoader != null)
            {
                Destroy(handsLoader);
                handsLoader = null;
            }

            if (cameraQteRoot != null)
            {
                Destroy(cameraQteRoot);
                cameraQteRoot = null;
            }

            // Sets the zombie's first-person QTE layer back to zero weight in case this component
            // is destroyed mid-fight.
            if (attackingZombieAnimator != null)
            {
                var layerIndex = attackingZombieAnimator.GetLayerIndex("First person qte");
                attackingZombieAnimator.SetLayerWeight(layerIndex, 0f);
                attackingZombieAnimator = null;
            }

            if (cleanupAction != null)
            {
                cleanupAction();
                cleanupAction = null;
            }
        }
        
        /// <summary>
        /// Adds Buttons.Secondary once qteButtonPressed is set. While a zombie is attached, it also
        /// sets yaw toward the zombie and pitch to 0. Returns true in every state except Inactive.
        /// </summary>
        public bool UpdateQteInput(GameMatchBase.LocalInput input)
        {
            if (qteButtonPressed)
            {
                input.buttons |= Buttons.Secondary;
            }

            if (AttackingZombie != null)
            {
                // Only the yaw of this direction's look rotation is used, so a height difference
                // does not tilt the view.
                var zombieForward = AttackingZombie.transform.position - transform.position;
                zombieForward = zombieForward.normalized;
                var yaw = Quaternion.LookRotation(zombieForward).eulerAngles.y;
                input.yaw = Common.Utility.TruncateAngle(yaw);
                input.pitch = 0;
            }

            return CurrentQteState != QteState.Inactive;
        }
        
        void Update()
        {
            switch (CurrentQteState)
            {
                case QteState.Inactive:
                    UpdateInactive();
                    break;
                case QteState.Starting:
                    UpdateStarting();
                    break;
                case QteState.Process:
                    UpdateProcess();
                    break;
                case QteState.Win:
                    UpdateWin();
                    break;
                case QteState.Lose:
                    UpdateLose();
                    break;
                case QteState.Ending:
                    UpdateEnd();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Fight rows are looked up by the local avatar's id. A win is read from a result row under
        /// the local id, and a loss from a row under the attacker's id.
        /// </summary>
        private bool HasQteFight()
        {
            return GameMatch.instance.gamestate.tables.qteFight.Exists(GameMatch.instance.localAvatarID);
        }

        private bool HasQteWonResult()
        {
            return GameMatch.instance.gamestate.tables.qteResult.Exists(GameMatch.instance.localAvatarID);
        }

        private bool HasQteLossResult()
        {
            return GameMatch.instance.gamestate.tables.qteResult.Exists(AttackingZombieId);
        }

        private QteFight GetQteFight()
        {
            return GameMatch.instance.gamestate.tables.qteFight.GetCopy(GameMatch.instance.localAvatarID);
        }

        /// <summary>
        /// The fight continues only while its table row exists and the zombie's camera dummy is
        /// set. SetEndParams clears the dummy.
        /// </summary>
        private bool IsValidQte()
        {
            return HasQteFight() && attackingZombieCameraRoot != null;
        }

        private void UpdateInactive()
        {
            // If the fight row exists but the zombie's object is not found, this returns after
            // recording the id and retries on the next frame.
            if (!HasQteFight())
                return;

            var qteFight = GetQteFight();

            qteButtonPressed = false;
            AttackingZombieId = qteFight.attacker;
            AttackingZombie = GameMatch.instance.GetManager<ZombieManager>().TryGetZombieGameObject(AttackingZombieId);
            if (AttackingZombie == null)
                return;

            CurrentQteState = QteState.Starting;
            stateNormalizedTime = 0;
            qteKeyPressCount = 0;
            // The camera's world pose becomes the blend origin, and the QTE root starts at the
            // camera root's pose.
            lastPos = firstPersonCamera.WorldCameraObject.transform.position;
            lastRot = firstPersonCamera.WorldCameraObject.transform.rotation;
            cameraQteRoot.transform.position = firstPersonCamera.CameraRootTransform.position;
            cameraQteRoot.transform.rotation = firstPersonCamera.CameraRootTransform.rotation;

            firstPersonCamera.DetachCamera();
            firstPersonCamera.WorldCameraObject.transform.SetParent(cameraQteRoot.transform, false);

            // Assumes the zombie object has the dummy, Skin and hands loader children; a missing
            // one throws here.
            attackingZombieCameraRoot = Utility.FindChildRecursively(AttackingZombie.transform, "cameraRootDummy");
            attackingZombieSkin = AttackingZombie.transform.Find("Skin").gameObject;
            attackingZombieAnimator = attackingZombieSkin.GetComponent<Animator>();
            var layerIndex = attackingZombieAnimator.GetLayerIndex("First person qte");
            // Weight 1 turns on the zombie's first-person QTE layer; UpdateEnd and OnDestroy set
            // it back to 0.
            attackingZombieAnimator.SetLayerWeight(layerIndex, 1f);

            var handsItemModelLoader = AttackingZombie.GetComponent<HandsItemModelLoader>();
            // Setting ItemName and then reading ItemInstance gives the knife object, which is
            // shown for the fight and hidden again in SetEndParams.
            handsItemModelLoader.ItemName = "item_knife_default";
            attackingZombieKnifeRoot = handsItemModelLoader.ItemInstance;
            attackingZombieKnifeRoot.SetActive(true);
        }

        private void UpdateStarting()
        {
            if (!IsValidQte())
            {
                SetEndParams();
                return;
            }

            // Min clamps to exactly 1, so the Equals(1f) test below can succeed. At 60 fps each
            // frame adds about 0.133, so the blend completes on the eighth frame.
            stateNormalizedTime = Mathf.Min(stateNormalizedTime + StartingQteSpeed * Time.deltaTime, 1);
            cameraQteRoot.transform.position = Vector3.Lerp(lastPos, attackingZombieCameraRoot.position, stateNormalizedTime);
            cameraQteRoot.transform.rotation = Quaternion.Slerp(lastRot, attackingZombieCameraRoot.rotation, stateNormalizedTime);

            if (!stateNormalizedTime.Equals(1f))
                return;

            // The hands loader is added only once the camera reaches the dummy; SetEndParams
            // destroys it.
            handsLoader = attackingZombieSkin.gameObject.AddComponent<HandsLoader>();
            handsLoader.ItemName = "default";

            CurrentQteState = QteState.Process;
        }

        private void UpdateProcess()
        {
            if (!IsValidQte())
            {
                // The outcome arrives by the fight row disappearing. A result under the local id
                // means Win, one under the attacker's id means Lose, and neither ends the QTE at
                // once.
                if (HasQteWonResult())
                {
                    qteButtonPressed = false;
                    stateNormalizedTime = 0;
                    CurrentQteState = QteState.Win;
                }
                else if (HasQteLossResult())
                {
                    qteButtonPressed = false;
                    stateNormalizedTime = 0;
                    CurrentQteState = QteState.Lose;
                }
                else
                {
                    SetEndParams();
                }
                return;
            }

            cameraQteRoot.transform.position = attackingZombieCameraRoot.position;
            cameraQteRoot.transform.rotation = attackingZombieCameraRoot.rotation;

            var qteFight = GetQteFight();
            // Clicks are ignored from one unit before the fight's endTime. With endTime 10, clicks
            // count only while localTime is below 9.
            if (GameMatch.instance.localTime >= qteFight.endTime - 1)
                return;
            
            if (Input.GetMouseButtonDown(0))
                qteKeyPressCount++;

            // With the default of 2, the second click sets qteButtonPressed. It stays set until
            // Win, Lose or the end, so every later UpdateQteInput sends Secondary.
            if (qteKeyPressCount >= QteKeyPressRequired)
                qteButtonPressed = true;

        }

        private void UpdateWin()
        {
            if (!HasQteWonResult() || attackingZombieCameraRoot == null)
            {
                SetEndParams();
                return;
            }

            // Holds the camera on the zombie for about one second of accumulated deltaTime, then
            // ends.
            stateNormalizedTime += Time.deltaTime;
            cameraQteRoot.transform.position = attackingZombieCameraRoot.position;
            cameraQteRoot.transform.rotation = attackingZombieCameraRoot.rotation;

            if (stateNormalizedTime >= 1)
                SetEndParams();
        }

        private void UpdateLose()
        {
            if (!HasQteLossResult() || attackingZombieCameraRoot == null)
            {
                SetEndParams();
                return;
            }

            // The Lose hold has no time limit here. It lasts until the loss row disappears or the
            // dummy is gone.
            stateNormalizedTime += Time.deltaTime;
            cameraQteRoot.transform.position = attackingZombieCameraRoot.position;
            cameraQteRoot.transform.rotation = attackingZombieCameraRoot.rotation;
        }

        /// <summary>
        /// Setting an action also makes Cleanup create a death camera and skip the blend back.
        /// </summary>
        public void SetCleanupAction(System.Action cleanupAction)
        {
            this.cleanupAction = cleanupAction;
        }

        /// <summary>
        /// Moves to Ending and captures the camera's current pose as the origin of the blend back.
        /// It then drops the zombie references, hides the knife and destroys the hands loader. The
        /// animator reference is kept so that UpdateEnd can reset its layer.
        /// </summary>
        private void SetEndParams()
        {
            AttackingZombieId = 0;
            CurrentQteState = QteState.Ending;
            stateNormalizedTime = 0;
            qteKeyPressCount = 0;
            lastPos = firstPersonCamera.WorldCameraObject.transform.position;
            lastRot = firstPersonCamera.WorldCameraObject.transform.rotation;
            AttackingZombie = null;
            attackingZombieCameraRoot = null;
            attackingZombieKnifeRoot.SetActive(false);
            attackingZombieKnifeRoot = null;
            attackingZombieSkin = null;
            Destroy(handsLoader);

            // Called last, because Cleanup may replace the Ending state set above with Inactive.
            Cleanup();
        }

        private void UpdateEnd()
        {
            stateNormalizedTime = Mathf.Min(stateNormalizedTime + EndingQteSpeed * Time.deltaTime, 1);
            cameraQteRoot.transform.position = Vector3.Lerp(lastPos, firstPersonCamera.WorldCameraRoot.position, stateNormalizedTime);
            cameraQteRoot.transform.rotation = Quaternion.Slerp(lastRot, firstPersonCamera.WorldCameraRoot.rotation, stateNormalizedTime);

            if (!stateNormalizedTime.Equals(1f))
                return;

            // The layer is reset only after the camera is back, so the zombie keeps its QTE layer
            // during the blend.
            if (attackingZombieAnimator != null)
            {
                var layerIndex = attackingZombieAnimator.GetLayerIndex("First person qte");
                attackingZombieAnimator.SetLayerWeight(layerIndex, 0f);
            }
            attackingZombieAnimator = null;

            qteButtonPressed = false;
            // Reattaching only once the blend reaches 1 keeps the camera under cameraQteRoot while
            // it moves.
            firstPersonCamera.AttachCamera();
            CurrentQteState = QteState.Inactive;
        }

        private void Cleanup()
        {
            if (cleanupAction != null)
            {
                // A death camera is created only if the avatar manager has none. It is placed at
                // the pose captured by SetEndParams, and the audio listener is moved onto it.
                if (GameMatch.instance.GetAvatarManager().deathCamera == null)
                {
                    GameObject cameraNode = new GameObject("Death Camera");
                    AudioManager.ResetAudioListener();
                    FirstPersonCamera deathCamera = cameraNode.AddComponent<FirstPersonCamera>();
                    AudioManager.AttachAudioListener(cameraNode);
                    deathCamera.avatarHeight = 0;
                    cameraNode.transform.position = lastPos;
                    cameraNode.transform.rotation = lastRot;
                    GameMatch.instance.GetAvatarManager().deathCamera = cameraNode;
                }

                cleanupAction();
                cleanupAction = null;
                // Going straight to Inactive skips UpdateEnd, so on this path the first-person
                // camera is not reattached and the zombie's QTE layer weight is left unchanged.
                CurrentQteState = QteState.Inactive;
            }
        }
    }
}
