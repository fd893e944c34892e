/*
 * Jitters a RectTransform around the pose it had when enabled. Each update picks a random anchored
 * position inside a square of ±DeltaPositionRange and adds a random rotation step. Disable puts
 * the stored position and rotation back, so each Enable must be paired with a Disable around the
 * shaking.
 */
using UnityEngine;

namespace GameClient.UI
{
	public class ObjectShaker : Updatable
	{
		public float DeltaPositionRange
		{
			get { return deltaPositionRange; }
			set
			{
				deltaPositionRange = value;
				if (UpdateEnabled)
				{
					CalculatePositionsRange();
				}
			}
		}

		public float DeltaRotationRange { get; set; }

		private RectTransform target;

		private Quaternion defaultRotation;
		private Vector2 defaultPosition;

		private float minPositionX;
		private float maxPositionX;
		private float minPositionY;
		private float maxPositionY;

		private float deltaRotation;

		private float deltaPositionRange;

		public ObjectShaker(Transform obj)
		{
			target = obj as RectTransform;
			DeltaPositionRange = 5;
			DeltaRotationRange = 10;
		}

		public void SetTarget(Transform target)
		{
			// Disabling first restores the old target's pose, and re-enabling captures the new
			// target's pose.
			if (UpdateEnabled)
			{
				Disable();
				this.target = target as RectTransform;
				Enable();
			}
			else
			{
				this.target = target as RectTransform;
			}
		}

		public void Enable()
		{
			if (target == null)
			{
				Debug.LogWarning("Can not enable shaking, because the target is null");
				return;
			}

			if (UpdateEnabled)
			{
				return;
			}

			deltaRotation = 0;
			defaultRotation = target.localRotation;
			defaultPosition = target.anchoredPosition;

			CalculatePositionsRange();

			UpdateEnabled = true;
		}

		public void Disable()
		{
			if (!UpdateEnabled)
			{
				return;
			}
			target.localRotation = defaultRotation;
			target.anchoredPosition = defaultPosition;
			UpdateEnabled = false;
		}

		public override void Update()
		{
			UpdateRotation();
			UpdatePosition();
		}

		protected virtual void UpdateRotation()
		{
			// The next step has the opposite sign to the accumulated rotation, so the object rocks
			// around its starting angle instead of drifting. For example, with range 10 and +4
			// already accumulated, the next step lies in [-10, 0].
			float rotation = deltaRotation > 0 ? Random.Range(0, -DeltaRotationRange) : Random.Range(0, DeltaRotationRange);
			deltaRotation += rotation;
			target.Rotate(Vector3.forward, rotation);
		}

		protected virtual void UpdatePosition()
		{
			float positionX = Random.Range(minPositionX, maxPositionX);
			float positionY = Random.Range(minPositionY, maxPositionY);
			target.anchoredPosition = new Vector2(positionX, positionY);
		}

		/// <summary>
		/// The bounds are centred on the captured position: a default x of 100 with range 5 gives x
		/// in [95, 105].
		/// </summary>
		private void CalculatePositionsRange()
		{
			minPositionX = defaultPosition.x - DeltaPositionRange;
			maxPositionX = defaultPosition.x + DeltaPositionRange;

			minPositionY = defaultPosition.y - DeltaPositionRange;
			maxPositionY = defaultPosition.y + DeltaPositionRange;
		}
	}
}
