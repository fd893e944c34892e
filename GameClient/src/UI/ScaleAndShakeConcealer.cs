/*
 * Extends the alpha-and-scale concealer so that showing shrinks the object linearly to its final
 * scale. It then shakes the object for ShakingTime seconds before reporting completion. The
 * concealer is the updater of its own ObjectShaker and ticks it from the animation update while
 * shaking. OnObjectDown fires when the shrink ends and the shake begins. Hiding uses the base
 * easing and skips the shake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameClient.UI
{
	public class ScaleAndShakeConcealer : AlphaScaleConcealer, IObservable<IUpdatable>
	{
		public UnityEngine.UI.Button.ButtonClickedEvent OnObjectDown { get; private set; }

		public float ShakingTime { get; set; }
		public bool DecreaseShaking { get; set; }

		private readonly List<IUpdatable> observers = new List<IUpdatable>();

		private bool isShakingState;
		private ObjectShaker shaker;
		private float shakingTimeLeft;
		private float defaultShakerDeltaRotationRange;
		private float defaultShakerDeltaPositionRange;

		public ScaleAndShakeConcealer(GameObject gameObject) : base(gameObject)
		{
			BuildShaker();
		}
		public ScaleAndShakeConcealer(GameObject gameObject, bool isVisible) : base(gameObject, isVisible)
		{
			BuildShaker();
		}

		protected override bool UpdateShowAnimation()
		{
			// A hide that starts mid-shake restores the shaker's captured pose before the base
			// hide runs.
			if (isShakingState && IsHiding)
			{
				shaker.Disable();
				isShakingState = false;
			}

			if (isShakingState)
			{
				if (DecreaseShaking)
				{
					// The ranges shrink with the time left. With ShakingTime 0.5 and 0.25 s left,
					// the defaults 5 and 10 become 2.5 and 5.
					shaker.DeltaPositionRange = defaultShakerDeltaPositionRange * shakingTimeLeft / ShakingTime;
					shaker.DeltaRotationRange = defaultShakerDeltaRotationRange * shakingTimeLeft / ShakingTime;
				}
				
				for (int i = 0; i < observers.Count; i++)
				{
					observers[i].Update();
				}

				shakingTimeLeft -= Time.deltaTime;
				if (shakingTimeLeft > 0)
				{
					return false;
				}

				shaker.Disable();
				isShakingState = false;
				return true;
			}

			// The base returns true one update after the scale target is reached. For a show, this
			// starts the shake instead of completing.
			if (base.UpdateShowAnimation())
			{
				if (IsHiding)
				{
					return true;
				}

				isShakingState = true;
				shaker.DeltaPositionRange = defaultShakerDeltaPositionRange;
				shaker.DeltaRotationRange = defaultShakerDeltaRotationRange;
				shakingTimeLeft = ShakingTime;
				shaker.Enable();
				OnObjectDown.Invoke();
			}
			return false;
		}

		public void AddObserver(IUpdatable observer)
		{
			if (!observers.Contains(observer))
			{
				observers.Add(observer);
			}
		}

		public void RemoveObserver(IUpdatable observer)
		{
			observers.Remove(observer);
		}

		public void SetDeltaRotation(float value)
		{
			shaker.DeltaRotationRange = value;
			defaultShakerDeltaRotationRange = value;
		}

		public void SetDeltaPosition(float value)
		{
			shaker.DeltaPositionRange = value;
			defaultShakerDeltaPositionRange = value;
		}

		private void BuildShaker()
		{
			shaker = new ObjectShaker(gameObject.transform);
			shaker.SetUpdater(this);
			defaultShakerDeltaPositionRange = shaker.DeltaPositionRange;
			defaultShakerDeltaRotationRange = shaker.DeltaRotationRange;

			OnObjectDown = new UnityEngine.UI.Button.ButtonClickedEvent();
			ShakingTime = 0.5f;
		}

		protected override float GetNextScale()
		{
			if (IsHiding)
			{
				return base.GetNextScale();
			}

			// This is linear, not eased: with MaxScale 1.5 and Speed 5, the shrink to 1 takes 0.1
			// s.
			float result = rectTransform.localScale.x - Time.deltaTime * Speed;
			if (result < finalScale)
			{
				result = finalScale;
				animationCompleted = true;
			}
			return result;
		}
	}
}
