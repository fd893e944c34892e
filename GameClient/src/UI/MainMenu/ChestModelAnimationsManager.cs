/*
 * Plays the chest's opening clip and raises OnAnimationComplete once Update sees it end or it is
 * skipped. The playing flag links them: PlayOpenAnimation sets it, while Complete and
 * SetDefaultState clear it.
 */
using System;
using UnityEngine;

namespace GameClient.UI.MainMenu
{
	/// <summary>The chest model's opening animation; OnAnimationComplete runs when it ends or is skipped.</summary>
	public class ChestModelAnimationsManager : MonoBehaviour
	{
		private const string OPEN_ANIMATION = "ChestOpen";

		public Action OnAnimationComplete { get; set; }

		private Animation chestAnimation;
		private bool playing;

		private void Awake()
		{
			chestAnimation = GetComponent<Animation>();
		}

		public void PlayOpenAnimation()
		{
			playing = true;
			if (chestAnimation != null)
			{
				chestAnimation.Play(OPEN_ANIMATION);
			}
		}

		public bool GetIsPlaying()
		{
			return playing;
		}

		public void SkipAnimation()
		{
			if (chestAnimation != null)
			{
				chestAnimation.Stop();
			}
			// Runs even when nothing was playing, so every skip raises the callback.
			Complete();
		}

		public void SetChestMaterial(Material material)
		{
			foreach (var meshRenderer in GetComponentsInChildren<Renderer>())
			{
				meshRenderer.material = material;
			}
		}

		public void SetDefaultState()
		{
			// Cleared first, so Update raises no callback for this stop.
			playing = false;
			if (chestAnimation != null)
			{
				chestAnimation.Stop();
			}
		}

		private void Update()
		{
			// Without an Animation component this completes on the next frame, so the callback
			// still fires.
			if (playing && (chestAnimation == null || !chestAnimation.isPlaying))
			{
				Complete();
			}
		}

		private void Complete()
		{
			playing = false;
			if (OnAnimationComplete != null)
			{
				OnAnimationComplete();
			}
		}
	}
}
