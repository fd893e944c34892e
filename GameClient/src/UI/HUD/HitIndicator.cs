/*
 * Flashes a hit marker when the game state's hit-indicator table holds a newer entry than the last
 * one shown, then fades it out. Awake hides the marker and builds its sound, and Update checks the
 * table every frame.
 */
using UnityEngine;
using Common.Game;
using GameClient.Audio;

namespace GameClient.UI.HUD
{
    public class HitIndicator : MonoBehaviour
    {
        private const float HideSpeed = 1f;

        /// <summary>
        /// createdTime of the last entry acted on, so one entry flashes and plays its sound only
        /// once.
        /// </summary>
        private float lastIndicatorTime;
        private CanvasGroup canvasGroup;
        private AudioEvent2D hitIndicatorSound;

        private void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0f;
            hitIndicatorSound = new AudioEvent2D(
                new MultipleAudioHandle(
                    AudioClipStore.Add("hit_indicator", Resources.ResourceType.General, 1, false), 
                    MixerGroupManager.GetGroup(MixerGroupManager.Group.HitIndicator)));
        }

        private void Update()
        {
            if (GameMatch.instance.localAvatarID != 0)
            {
                GameStateTables gameStateTables = GameMatch.instance.gamestate.tables;
                // Reacts only when the table holds exactly one entry.
                if (gameStateTables.hitIndicator.count == 1 &&
                    gameStateTables.hitIndicator.data[0].createdTime > lastIndicatorTime)
                {
                    lastIndicatorTime = gameStateTables.hitIndicator.data[0].createdTime;
                    canvasGroup.alpha = 1f;
                    if (!gameStateTables.hitIndicator.data[0].muted)
                    {
                        hitIndicatorSound.AudioHandle.Play(true);
                    }
                }
            }
            
            // Fades on unscaled time, so the fade still runs when the time scale is zero. At
            // HideSpeed 1, a full flash fades out in one second.
            canvasGroup.alpha = Mathf.Clamp01(canvasGroup.alpha - HideSpeed * Time.unscaledDeltaTime);
        }
    }
}
