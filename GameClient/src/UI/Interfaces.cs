/*
 * Small UI contracts for sibling order, movement, multi-state switching, showing and hiding,
 * cloning and updating, plus shared enums; SetUpdater gives an IUpdatable an observable of
 * updatables it can add itself to or remove itself from.
 */
using UnityEngine;

namespace GameClient.UI
{
	public interface IHierarchicalObject
	{
		int GetSiblingIndex();
		void SetSiblingIndex(int index);
		void SetParent(Transform parent);
		/// <summary>
		/// Callers may omit time, which then defaults to 0.
		/// </summary>
		void Destroy(float time = 0f);
	}

	public enum MovementDirection
	{
		Up,
		Down,
		Left,
		Right
	}

	public interface IMovable
	{
		void Move(MovementDirection direction, float distance);
		void Move(Vector3 newPosition, bool inWorldPosition);
		void SetParent(Transform parent);
		Vector2 GetPivot();
		Vector2 GetSize();
		Vector2 GetMinPosition();
		Vector2 GetMaxPosition();
		Vector3 GetPosition(bool inWorldPosition);
	}

	public interface IMultiStateObject
	{
		int StatesAmount();
		int GetCurrentState();
		void SetState(int state);
	}

	public interface IObjectConcealer
	{
		bool IsVisible { get; }
		void Show();
		void Hide();
	}

	public interface IUpdatable
	{
		void Update();
		void SetUpdater(IObservable<IUpdatable> updater);
	}

	public interface IPrototype<T>
	{
		T Clone();
	}

	/// <summary>
	/// Internal, so only code in the same assembly can use these values.
	/// </summary>
	internal enum CommonAnimations
	{
		ShowCanvasGroup,
		HideCanvasGroup,

		ShowCanvasGroupScale,
		HideCanvasGroupScale,

		ShowGraphic,
		HideGraphic
	}

	public interface ICloneable<T>
	{
		T Clone();
	}

	public enum ActivityState
	{
		Active,
		NotActive
	}
}
