using System;
using System.Collections.Generic;
using GameClient.Resources;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameClient.UI
{
	/// <summary>Fades an object in and out by its canvas group's alpha.</summary>
	public class AlphaConcealer : AlphaScaleConcealer
	{
		public AlphaConcealer(GameObject gameObject) : base(gameObject)
		{
			MaxScale = 1;
		}

		protected override float GetNextScale()
		{
			animationCompleted = Mathf.Abs(GetNextAlpha() - (IsShowing ? 1 : 0)) < 0.01f;
			return finalScale;
		}
	}

	/// <summary>Fades an object in while it turns into place from the side it spawns on.</summary>
	public class AlphaRotateConcealer : AlphaScaleConcealer
	{
		public MovementDirection SpawnDirection { get; set; }

		public AlphaRotateConcealer(GameObject gameObject) : base(gameObject)
		{
			MaxScale = 1;
		}

		protected override float GetNextScale()
		{
			float alpha = GetNextAlpha();
			float angle = (1 - alpha) * 90 * (SpawnDirection == MovementDirection.Left || SpawnDirection == MovementDirection.Down ? -1 : 1);
			rectTransform.localRotation = SpawnDirection == MovementDirection.Up || SpawnDirection == MovementDirection.Down
				? Quaternion.Euler(angle, 0, 0) : Quaternion.Euler(0, angle, 0);
			animationCompleted = Mathf.Abs(alpha - (IsShowing ? 1 : 0)) < 0.01f;
			if (animationCompleted)
			{
				rectTransform.localRotation = Quaternion.identity;
			}
			return finalScale;
		}
	}

	/// <summary>A number label that counts from one value to another over a short time.</summary>
	[RequireComponent(typeof(Text))]
	public class AnimatedDigitsText : MonoBehaviour
	{
		public float duration = 0.5f;

		private int from, to;
		private float time;

		private void Awake()
		{
			enabled = false;
		}

		public void PlayLerpTextAnimation(int from, int to)
		{
			this.from = from;
			this.to = to;
			time = 0;
			enabled = true;
			GetComponent<Text>().text = from.ToString();
		}

		private void Update()
		{
			time += Time.deltaTime;
			GetComponent<Text>().text = Mathf.RoundToInt(Mathf.Lerp(from, to, time / duration)).ToString();
			if (time >= duration)
			{
				enabled = false;
			}
		}
	}

	/// <summary>A row of a scrolling list (name, rating, world position), built from a template row.</summary>
	public abstract class AutoScrollingListItem
	{
		protected RectTransform rectTransform;
		protected Text nameLabel;
		protected Text ratingLabel;
		protected Text worldPositionLabel;
		protected IObjectConcealer backgroundConcealer;
		protected AnimatedDigitsText positionTextAnim;
		protected AnimatedDigitsText ratingTextAnim;

		public AutoScrollingListItem(RectTransform rectTransform)
		{
			this.rectTransform = rectTransform;
			nameLabel = FindNameLabel();
			ratingLabel = FindRatingLabel();
			worldPositionLabel = FindWorldPositionLabel();
			backgroundConcealer = FindBackgroundConcealer();
			positionTextAnim = FindPositionTextAnim();
			ratingTextAnim = FindRatingTextAnim();
		}

		public abstract AutoScrollingListItem Clone();
		protected abstract Text FindNameLabel();
		protected abstract Text FindRatingLabel();
		protected abstract Text FindWorldPositionLabel();
		protected abstract IObjectConcealer FindBackgroundConcealer();
		protected abstract AnimatedDigitsText FindPositionTextAnim();
		protected abstract AnimatedDigitsText FindRatingTextAnim();

		public void SetNameLabel(string name)
		{
			nameLabel.text = name;
		}
	}

	/// <summary>A map's preview in the match-searching strip: its name, the level it opens at and its picture.</summary>
	public class MapInfoObject : InstantlyMovable
	{
		public MapInfoObject(RectTransform transform) : base(transform)
		{
		}

		public RectTransform RectTransform { get { return transform; } }

		public MapInfoObject Clone()
		{
			var copy = UnityEngine.Object.Instantiate(transform.gameObject, transform.parent, false);
			return new MapInfoObject(copy.GetComponent<RectTransform>());
		}

		public void SetName(string name)
		{
			transform.FindChildComponent<Text>("Name*").text = name;
		}

		public void SetUnlockLevel(int level)
		{
			transform.FindChildComponent<Text>("UnlockLevel*").text = level.ToString();
		}

		public void TryDownloadImage(string mapName)
		{
			transform.FindChildComponent<DownloadableIcon>("Image*").DownloadIcon(mapName, ResourceType.MapMiniature);
		}
	}

	/// <summary>
	/// Moves its objects along a row each update, and puts an object that leaves the working space back at the other
	/// end, behind the last one, so the row loops.
	/// </summary>
	public class HorizontalLoopedMover : ObservableForMovable
	{
		private readonly RectTransform area;
		private float minSpacing;
		private float workingSpace;

		public HorizontalLoopedMover(RectTransform area, IObservable<IUpdatable> updater) : base(updater)
		{
			this.area = area;
		}

		public void SetMinSpacing(float spacing)
		{
			minSpacing = spacing;
		}

		public void SetMinWorkingSpaceSize(float size)
		{
			workingSpace = Mathf.Max(size, area.rect.width);
		}

		public override void AddObserver(IMovable observer)
		{
			float x = -workingSpace / 2;
			foreach (var movable in observers)
			{
				x = Mathf.Max(x, movable.GetPosition(false).x + movable.GetSize().x + minSpacing);
			}
			base.AddObserver(observer);
			observer.SetParent(area);
			observer.Move(new Vector3(x, 0, 0), false);
		}

		protected override void Notify()
		{
			float distance = Speed * Time.deltaTime;
			float sign = MovementDirection == MovementDirection.Left ? -1 : 1;
			foreach (var movable in observers)
			{
				movable.Move(MovementDirection, distance);
			}
			foreach (var movable in observers)
			{
				float x = movable.GetPosition(false).x;
				if (sign * x > workingSpace / 2 + movable.GetSize().x)
				{
					float end = -sign * workingSpace / 2;
					foreach (var other in observers)
					{
						end = sign < 0 ? Mathf.Max(end, other.GetPosition(false).x + other.GetSize().x + minSpacing)
							: Mathf.Min(end, other.GetPosition(false).x - other.GetSize().x - minSpacing);
					}
					movable.Move(new Vector3(end, 0, 0), false);
				}
			}
		}
	}

	/// <summary>A model viewer that turns the model about the vertical axis as the image is dragged sideways.</summary>
	public class HorizontalModelViewerRenderer : ModelViewerRenderer
	{
		private float lastDragX;

		public HorizontalModelViewerRenderer(Camera renderingCamera, RenderTexture renderTexture, RawImage image)
			: base(renderingCamera, renderTexture, image)
		{
		}

		protected override void ProcessDragStart()
		{
			lastDragX = Input.mousePosition.x;
		}

		protected override void ProcessDrag()
		{
			float x = Input.mousePosition.x;
			pivotGameObject.transform.Rotate(0, (lastDragX - x) * Sensitivity, 0);
			lastDragX = x;
		}
	}

	/// <summary>Reports the start and each step of a drag on its object.</summary>
	public class DragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler
	{
		public Action OnDragStartCallback { get; set; }
		public Action OnDragCallback { get; set; }

		public void OnBeginDrag(PointerEventData eventData)
		{
			if (OnDragStartCallback != null)
			{
				OnDragStartCallback();
			}
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (OnDragCallback != null)
			{
				OnDragCallback();
			}
		}
	}

	/// <summary>Plays its sound when the button on its object is clicked, once AddListener has hooked it up.</summary>
	[RequireComponent(typeof(Button))]
	public abstract class ButtonAudioPlayer : MonoBehaviour
	{
		protected abstract string SoundName { get; }

		public void AddListener()
		{
			GetComponent<Button>().onClick.AddListener(() => Audio.AudioManager.PlayUISound(SoundName));
		}
	}

	/// <summary>Reports pointer presses on its object.</summary>
	public class SelectableItemHandler : MonoBehaviour, IPointerDownHandler
	{
		public Action OnPointerDownCallback { get; set; }
		public event Action OnPointerPressedCallback;

		public void OnPointerDown(PointerEventData eventData)
		{
			if (OnPointerPressedCallback != null)
			{
				OnPointerPressedCallback();
			}
			if (OnPointerDownCallback != null)
			{
				OnPointerDownCallback();
			}
		}
	}

	/// <summary>Plays a frame animation of created objects on a window.</summary>
	public abstract class AnimationPlayer
	{
		public int FramesPerSecond { get; set; }

		protected readonly List<GameObject> createdObjects = new List<GameObject>();

		public abstract void Play(Transform parent);

		public virtual void Hide()
		{
			foreach (var created in createdObjects)
			{
				if (created != null)
				{
					created.SetActive(false);
				}
			}
		}

		public void ClearCreatedObjects()
		{
			foreach (var created in createdObjects)
			{
				if (created != null)
				{
					UnityEngine.Object.Destroy(created);
				}
			}
			createdObjects.Clear();
		}
	}

	/// <summary>
	/// Shows the badge of the level reached on the level-up window; the badge's frames (the children of its "Frames")
	/// are shown one after another, FramesPerSecond of them a second, while the updater runs it.
	/// </summary>
	public class LevelUpAnimPlayer : AnimationPlayer, IUpdatable
	{
		private ulong level;
		private Transform parent;
		private Transform frames;
		private float time;

		public void Init(ulong level)
		{
			this.level = level;
		}

		public void SetParent(Transform parent)
		{
			this.parent = parent;
		}

		public void SetUpdater(IObservable<IUpdatable> updater)
		{
			updater.AddObserver(this);
		}

		public override void Play(Transform window)
		{
			var prefab = UnityEngine.Resources.Load<GameObject>("Prefabs/UI/LevelUpBadge");
			if (prefab == null)
			{
				return;
			}
			var badge = UnityEngine.Object.Instantiate(prefab, parent ?? window, false);
			badge.transform.FindChildComponent<Text>("Text*").text = level.ToString();
			frames = badge.transform.Find("Frames");
			time = 0;
			createdObjects.Add(badge);
		}

		public void Update()
		{
			if (frames == null || frames.childCount == 0)
			{
				return;
			}
			time += Time.deltaTime;
			int shown = (int)(time * FramesPerSecond) % frames.childCount;
			for (int i = 0; i < frames.childCount; i++)
			{
				frames.GetChild(i).gameObject.SetActive(i == shown);
			}
		}
	}

	public static class NumberExtensions
	{
		private static readonly int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
		private static readonly string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

		/// <summary>The number in Roman numerals (an empty string for 0 and below).</summary>
		public static string ToRomanString(this int number)
		{
			var result = new System.Text.StringBuilder();
			for (int i = 0; i < values.Length; i++)
			{
				for (; number >= values[i]; number -= values[i])
				{
					result.Append(numerals[i]);
				}
			}
			return result.ToString();
		}
	}
}
