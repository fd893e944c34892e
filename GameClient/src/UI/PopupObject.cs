/*
 * Base for popups built from a prefab that is instantiated lazily on the first Show. Layout
 * settings (pivot, anchors, anchored position and size scale) are kept in fields so they can be
 * set before an instance exists. They are applied to the live RectTransform when one exists and
 * copied onto each new instance. Each instance gets its own concealer, which animates visibility
 * and forwards its shown event to OnShown. When a hide finishes, the concealer raises OnHidden and
 * calls Destroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI
{
	public abstract class PopupObject : HierarchicalObject, IPopupObject
	{
		private Transform prefab;
		private IObjectConcealer mainConcealer;

		private Vector2 anchoredPosition;
		private Vector2 pivot;
		private Vector2 anchorMin;
		private Vector2 anchorMax;

		private Vector2 defaultSize;
		private IObservable<IUpdatable> updater;

		public UnityEngine.UI.Button.ButtonClickedEvent OnShown { get; private set; }
		public UnityEngine.UI.Button.ButtonClickedEvent OnHidden { get; private set; }

		public bool IsVisible => transform != null && mainConcealer.IsVisible;

		/// <summary>
		/// This runs from the base constructor before any derived constructor body, so overrides
		/// must not rely on derived-class fields set there.
		/// </summary>
		protected abstract Transform DownloadPrefab();

		public PopupObject()
		{
			prefab = DownloadPrefab();
			// The prefab's size is the reference for scaling. ApplyScale multiplies this size, not
			// the instance's current size, so repeated scale changes do not compound.
			defaultSize = ((Transform)prefab).transform.GetComponent<RectTransform>().sizeDelta;
			OnShown = new UnityEngine.UI.Button.ButtonClickedEvent();
			OnHidden = new UnityEngine.UI.Button.ButtonClickedEvent();
			SetDefaults();
		}

		/// <summary>
		/// The updater reaches the concealer only when the concealer is created, so it must be set
		/// before Show builds the instance.
		/// </summary>
		public void SetUpdater(IObservable<IUpdatable> updater)
		{
			this.updater = updater;
		}

		public void SetPivot(Vector2 value)
		{
			pivot = value;
			if (transform != null)
			{
				(transform as RectTransform).pivot = value;
			}
		}
		public override void SetParent(Transform parent)
		{
			base.SetParent(parent);
			if (transform != null)
			{
				ApplyScale();
			}
		}
		public void SetAnchors(Vector2 min, Vector2 max)
		{
			anchorMin = min;
			anchorMax = max;
			if (transform != null)
			{
				var rectTransform = transform as RectTransform;
				rectTransform.anchorMin = min;
				rectTransform.anchorMax = max;
			}
		}
		public void SetAnchoredPosition(Vector2 value)
		{
			anchoredPosition = value;
			if (transform != null)
			{
				(transform as RectTransform).anchoredPosition = value;
			}
		}
		public virtual void Show()
		{
			if (transform == null)
			{
				transform = Instantiate();
			}

			mainConcealer.Show();
		}
		public void Hide()
		{
			if (transform == null || !mainConcealer.IsVisible)
			{
				return;
			}

			mainConcealer.Hide();
		}
		/// <summary>
		/// Inner pivots place the popup inside the anchored corner or edge, and outer pivots place
		/// it just beyond. For example, LowerLeft anchors at (0,0) with pivot (0,0) inside or (1,1)
		/// outside. Only the stored anchoredPosition is zeroed, so a live instance keeps its
		/// current offset until a new instance is built.
		/// </summary>
		public void SetObjectAlignment(TextAnchor alignment, bool inner = true)
		{
			switch (alignment)
			{
				case TextAnchor.LowerCenter:
					SetPivot(new Vector2(0.5f, inner ? 0 : 1));
					SetAnchors(new Vector2(0.5f, 0), new Vector2(0.5f, 0));
					break;
				case TextAnchor.LowerLeft:
					SetPivot(new Vector2(inner ? 0 : 1, inner ? 0 : 1));
					SetAnchors(new Vector2(0, 0), new Vector2(0, 0));
					break;
				case TextAnchor.LowerRight:
					SetPivot(new Vector2(inner ? 1 : 0, inner ? 0 : 1));
					SetAnchors(new Vector2(1, 0), new Vector2(1, 0));
					break;
				case TextAnchor.MiddleCenter:
					SetPivot(new Vector2(0.5f, 0.5f));
					SetAnchors(new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f));
					break;
				case TextAnchor.MiddleLeft:
					SetPivot(new Vector2(inner ? 0 : 1, 0.5f));
					SetAnchors(new Vector2(0, 0.5f), new Vector2(0, 0.5f));
					break;
				case TextAnchor.MiddleRight:
					SetPivot(new Vector2(inner ? 1 : 0, 0.5f));
					SetAnchors(new Vector2(1, 0.5f), new Vector2(1, 0.5f));
					break;
				case TextAnchor.UpperCenter:
					SetPivot(new Vector2(0.5f, inner ? 1 : 0));
					SetAnchors(new Vector2(0.5f, 1), new Vector2(0.5f, 1));
					break;
				case TextAnchor.UpperLeft:
					SetPivot(new Vector2(inner ? 0 : 1, inner ? 1 : 0));
					SetAnchors(new Vector2(0, 1), new Vector2(0, 1));
					break;
				case TextAnchor.UpperRight:
					SetPivot(new Vector2(inner ? 1 : 0, inner ? 1 : 0));
					SetAnchors(new Vector2(1, 1), new Vector2(1, 1));
					break;
			}
			anchoredPosition = Vector2.zero;
		}
		public void SetScaleFactor(float scale)
		{
			if (this.scale == scale)
			{
				return;
			}
			this.scale = scale;

			if (transform != null)
			{
				ApplyScale();
			}
		}

		private float scale = 1;

		private Transform Instantiate()
		{
			RectTransform transform = Object.Instantiate(prefab, parent, false) as RectTransform;
			transform.name = ((Transform)prefab).name;
			BindGameObjects(transform);
			SetPositionParams(transform);
			ApplyScale();

			// A fresh instance is first told to hide, and Show then calls mainConcealer.Show on
			// it.
			mainConcealer.Hide();
			return transform;
		}

		private void SetDefaults()
		{
			pivot = anchorMin = anchorMax = new Vector2(0.5f, 0.5f);
		}

		protected virtual void BindGameObjects(Transform transform)
		{
			this.transform = transform;
			mainConcealer = CreateConcealer();
		}

		private void SetPositionParams(RectTransform transform)
		{
			transform.pivot = pivot;
			transform.anchorMin = anchorMin;
			transform.anchorMax = anchorMax;
			transform.anchoredPosition = anchoredPosition;
		}

		private void ApplyScale()
		{
			// For example, a 400×200 prefab at scale 1.5 becomes 600×300. The equality check skips
			// the write when the size already matches.
			if (((RectTransform)transform).sizeDelta == defaultSize * scale)
			{
				return;
			}

			((RectTransform)transform).sizeDelta = defaultSize * scale;
		}

		protected virtual IObjectConcealer CreateConcealer()
		{
			var concealer = new AlphaScaleConcealer(((Component)transform).gameObject);
			concealer.SetUpdater(updater);
			concealer.OnShownUp.AddListener(OnShown.Invoke);
			concealer.OnHiddenDown.AddListener(() => {
				OnHidden.Invoke();
				Destroy();
			});
			
			return concealer;
		}
	}
}
