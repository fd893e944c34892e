using UnityEngine;

namespace GameClient.UI
{
	/// <summary>
	/// A plain object that owns a piece of the UI hierarchy: its transform (null while the piece is not built) and the
	/// parent it goes under.
	/// </summary>
	public abstract class HierarchicalObject : IHierarchicalObject
	{
		protected Transform transform;
		protected Transform parent;

		public int GetSiblingIndex()
		{
			return transform.GetSiblingIndex();
		}

		public void SetSiblingIndex(int index)
		{
			transform.SetSiblingIndex(index);
		}

		public void SetAsLastSibling()
		{
			transform.SetAsLastSibling();
		}

		public virtual void SetParent(Transform parent)
		{
			this.parent = parent;
			if (transform != null)
			{
				transform.SetParent(parent, false);
			}
		}

		/// <summary>Destroys the built piece; the object can build it again.</summary>
		public void Destroy(float time = 0f)
		{
			if (transform != null)
			{
				Object.Destroy(transform.gameObject, time);
				transform = null;
			}
		}
	}

	public interface IPopupObject
	{
		bool IsVisible { get; }
	}

	/// <summary>A badge shown on a menu object, known by the id of what it marks.</summary>
	public interface IMarker
	{
		ulong Id { get; set; }
		void Hide();
	}

	public interface IMarkerBuilder<T> where T : IMarker
	{
		T BuildMarker();
	}
}
