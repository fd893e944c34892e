/*
 * Thin wrappers that move a UI RectTransform. Movable holds the transform, answers position and
 * rect queries, and turns a MovementDirection plus a distance into one of four abstract steps.
 * InstantlyMovable carries out those steps by shifting localPosition at once, along x for left and
 * right and along y for up and down.
 */
using UnityEngine;

namespace GameClient.UI
{
	public abstract class InstantlyMovable : Movable
	{
		public InstantlyMovable(RectTransform objTransform) : base(objTransform)
		{
		}

		public override void Move(Vector3 newPosition, bool inWorldPosition)
		{
			// World placement sets position; otherwise the value is taken relative to the parent.
			if (inWorldPosition)
			{
				transform.position = newPosition;
				return;
			}

			transform.localPosition = newPosition;
		}

		protected override void MoveUp(float distance)
		{
			transform.localPosition += new Vector3(0, distance, 0);
		}

		protected override void MoveDown(float distance)
		{
			transform.localPosition -= new Vector3(0, distance, 0);
		}

		protected override void MoveLeft(float distance)
		{
			transform.localPosition -= new Vector3(distance, 0);
		}

		protected override void MoveRight(float distance)
		{
			transform.localPosition += new Vector3(distance, 0);
		}
	}
	
	public abstract class Movable : IMovable
	{
		protected RectTransform transform;

		public abstract void Move(Vector3 newPosition, bool inWorldPosition);
		protected abstract void MoveUp(float distance);
		protected abstract void MoveDown(float distance);
		protected abstract void MoveLeft(float distance);
		protected abstract void MoveRight(float distance);

		public Movable(RectTransform objTransform)
		{
			transform = objTransform;
		}

		public Vector3 GetPosition(bool inWorldPosition)
		{
			if (inWorldPosition)
			{
				return transform.position;
			}

			return transform.localPosition;
		}

		public Vector2 GetMinPosition()
		{
			// Rect corners are in the transform's own space around its pivot, not in parent or
			// world coordinates.
			return transform.rect.min;
		}

		public Vector2 GetMaxPosition()
		{
			return transform.rect.max;
		}

		public Vector2 GetPivot()
		{
			return transform.pivot;
		}

		public Vector2 GetSize()
		{
			return transform.sizeDelta;
		}

		public virtual void Move(MovementDirection direction, float distance)
		{
			// Any direction outside the four cases is ignored, and nothing moves.
			switch (direction)
			{
				case MovementDirection.Up:
					MoveUp(distance);
					break;
				case MovementDirection.Down:
					MoveDown(distance);
					break;
				case MovementDirection.Left:
					MoveLeft(distance);
					break;
				case MovementDirection.Right:
					MoveRight(distance);
					break;
			}
		}

		public virtual void SetParent(Transform parent)
		{
			// Passing false keeps the local position, rotation and scale instead of preserving the
			// world placement.
			transform.SetParent(parent, false);
		}
	}
}
