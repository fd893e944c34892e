/*
 * Plays a reward reveal on a UI canvas: a spark flies from a source point to a target card, the
 * card pops in while its icon fades up, and then the caption fades in. The constructor
 * instantiates the target and spark prefabs and sets default speeds. The caller sets the parent,
 * positions, item and updater, then enables updating. While this instance is registered with the
 * updater, each Update call advances one shared progress value from 0 to 1 for the current state,
 * then resets it and moves on. Reaching Opened unregisters the instance, and Reinit restarts the
 * sequence.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using GameClient.UI.MainMenu;

namespace GameClient.UI
{
	public class Reward : IUpdatable
	{
		private enum State
		{
			Idle,
			Spark,
			Appear,
			Caption,
			Opened
		}

		public float SparkSpeed { get; set; }
		public float SparkDeviationAmplitude { get; set; }
		public float SparkDeviationFrequency { get; set; }
		public float RewardCoverAppearSpeed { get; set; }
		public float ChangeSpeed { get; set; }

		/// <summary>
		/// Without an updater the setter returns before storing the value, so enabling before
		/// SetUpdater has no effect; with one, it registers or unregisters this instance for Update
		/// calls.
		/// </summary>
		public bool UpdateEnabled
		{
			get { return updateEnabled; }
			set 
			{
				if (updater == null)
					return;
				updateEnabled = value;
				if (value)
					updater.AddObserver(this);
				else
					updater.RemoveObserver(this);
			}
		}
		
		public bool Opened
		{
			get { return state == State.Opened; }
		}

		private Transform targetPrefab;
		private Transform sparkPrefab;

		private IObservable<IUpdatable> updater;
		private bool updateEnabled;

		private RectTransform sourceRectTransform;
		private Transform spark;
		private RectTransform targetTransform;

		/// <summary>
		/// Kept so Reinit can attach freshly created objects to the same parent.
		/// </summary>
		private Transform parent;

		private ParticleSystem[] flyEffectParticles, stopEffectParticles;
		private DownloadableIcon coverImage;
		private Text captionLabel;

		private State state = State.Idle;
		/// <summary>
		/// Shared 0..1 progress for whichever state is active; each state resets it to 0 when it
		/// finishes.
		/// </summary>
		private float progress;

		public Reward()
		{
			targetPrefab = UnityEngine.Resources.Load<Transform>("Prefabs/UI/RewardsScreen/Target");
			sparkPrefab = UnityEngine.Resources.Load<Transform>("Prefabs/UI/RewardsScreen/Spark");
			Initialize();
			SetDefaults();
		}

		/// <summary>
		/// The icon is reset to fully transparent so the Appear state can fade it in. A count
		/// suffix is added only above one, so an amount of 3 gives " x3". The caption keeps its
		/// current alpha so its fade is not undone.
		/// </summary>
		public void SetAwardItem(RewardsScreen.RewardDescription item)
		{
			coverImage.DownloadIcon(item.name, item.type);
			coverImage.Color = new Color32(255, 255, 255, 0);
			captionLabel.text = LocalizationManager.instance.GetLocalizedValue(item.name);
			if (item.amount > 1)
				captionLabel.text += string.Format(" x{0}", item.amount.ToString());
			captionLabel.color = new Color(item.color.r, item.color.g, item.color.b, captionLabel.color.a);
		}

		/// <summary>
		/// Reparents with worldPositionStays false, so the objects keep their local layout values
		/// under the new parent.
		/// </summary>
		public void SetParent(Transform parent)
		{
			this.parent = parent;
			if (spark != null)
				spark.SetParent(parent, false);
			if (targetTransform != null)
				targetTransform.SetParent(parent, false);
			if (sourceRectTransform != null)
				sourceRectTransform.SetParent(parent, false);
		}

		public void SetSourcePosition(Vector2 anchorMin, Vector2 anchorMax, Vector2 anchoredPosition)
		{
			SetAnchorsAndPosition(sourceRectTransform, anchorMin, anchorMax, anchoredPosition);
		}

		public void SetTargetAnchoredPosition(Vector2 anchorMin, Vector2 anchorMax, Vector2 anchoredPosition)
		{
			SetAnchorsAndPosition(targetTransform, anchorMin, anchorMax, anchoredPosition);
		}

		public void Update()
		{
			switch (state)
			{
				case State.Spark:
					UpdateSpark(SparkSpeed, SparkDeviationAmplitude, SparkDeviationFrequency);
					break;
				case State.Appear:
					UpdateAppear(RewardCoverAppearSpeed);
					break;
				case State.Caption:
					// At the default ChangeSpeed of 2 the caption fades in over half a second; on
					// completion the alpha is pinned to exactly 1 and updates are switched off.
					progress += ChangeSpeed * Time.deltaTime;
					if (progress >= 1f)
					{
						progress = 0;
						captionLabel.color = new Color(captionLabel.color.r, captionLabel.color.g, captionLabel.color.b, 1f);
						state = State.Opened;
						UpdateEnabled = false;
						break;
					}
					captionLabel.color = new Color(captionLabel.color.r, captionLabel.color.g, captionLabel.color.b, progress);
					break;
			}
		}

		public void SetUpdater(IObservable<IUpdatable> updater) 
		{
			// Moves the registration from the old updater to the new one, re-registering only if
			// updating was already enabled; passing null also clears the enabled flag.
			if (this.updater != null)
				this.updater.RemoveObserver(this);
			this.updater = updater;
			if (this.updater == null)
			{
				updateEnabled = false;
				return;
			}
			if (updateEnabled)
				this.updater.AddObserver(this);
		}	

		public void Destroy()
		{
			if (spark != null)
				UnityEngine.Object.Destroy(spark.gameObject);
			if (targetTransform != null)
				UnityEngine.Object.Destroy(targetTransform.gameObject);
			SetUpdater(null);
		}

		public void Reinit()
		{
			// Recreates the spawned objects when either is gone, then reattaches them to the
			// stored parent. Updating is not re-enabled here.
			if (targetTransform == null || spark == null)
			{
				Destroy();
				Initialize();
				SetParent(parent);
			}
			// Restarts the reveal from the Spark state so Update animates it again.
			state = State.Spark;
			progress = 0f;
		}

		/// <summary>
		/// Sets width in pixels of this element 
		/// </summary>
		public void SetWidth(float width)
		{
			targetTransform.sizeDelta = new Vector2(width, targetTransform.sizeDelta.y);
		}

		/// <summary>
		/// The Vector3 position is assigned to the Vector2 anchoredPosition, so its z is dropped.
		/// </summary>
		private void SetAnchorsAndPosition(RectTransform transform, Vector2 anchorMin, Vector2 anchorMax, Vector3 anchoredPosition)
		{
			transform.anchorMin = anchorMin;
			transform.anchorMax = anchorMax;
			transform.anchoredPosition = anchoredPosition;
		}

		private void SetDefaults()
		{
			SparkSpeed                =  2f;
			SparkDeviationFrequency   = 20f;
			SparkDeviationAmplitude   =  0.05f;
			RewardCoverAppearSpeed    =  2f;
			ChangeSpeed               =  2f;

			SetSourcePosition(new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0.5f, 0.5f));
		}

		private void Initialize()
		{
			targetTransform = UnityEngine.Object.Instantiate<Transform>(targetPrefab).GetComponent<RectTransform>();
			spark = UnityEngine.Object.Instantiate<Transform>(sparkPrefab);

			// The source is a bare RectTransform marker placed at the spark's position but at z
			// -100; UpdateSpark copies this z onto the spark while it flies.
			sourceRectTransform = new GameObject("SourceObject", new Type[] { typeof(RectTransform) })
                .GetComponent<RectTransform>();
			sourceRectTransform.position = new Vector3(spark.position.x, spark.position.y, -100);

			coverImage = targetTransform.FindChildComponent<DownloadableIcon>("Icon");
			captionLabel = targetTransform.FindChildComponent<Text>("Text");

			// The spark prefab needs children named Fly_particle_v2 and Common_item;
			// Transform.Find returns null otherwise, and this line throws.
			flyEffectParticles = spark.Find("Fly_particle_v2").GetComponentsInChildren<ParticleSystem>();
			stopEffectParticles = spark.Find("Common_item").GetComponentsInChildren<ParticleSystem>();

			StopParticles(flyEffectParticles);
			StopParticles(stopEffectParticles);

			coverImage.Color = new Color32(255, 255, 255, 0);
			// Starting in Spark means the reveal runs as soon as updating is enabled.
			state = State.Spark;
		}

		private void UpdateSpark(float sparkSpeed, float sparkDeviationAmplitude, float sparkDeviationFrequency)
		{
			// At the default SparkSpeed of 2 the flight lasts half a second.
			progress += sparkSpeed * Time.deltaTime;
			if (progress >= 1f)
			{
				StopParticles(flyEffectParticles);
				StopParticles(stopEffectParticles);
				progress = 0f;
				state = State.Appear;
			}
			else
			{
				StartParticles(flyEffectParticles);
				Vector3 vector = targetTransform.position - sourceRectTransform.position;
				// Perpendicular to the flight line and as long as it, so the sideways offset
				// scales with the distance.
				Vector3 a = new Vector3(vector.y, -vector.x, 0f);
				Vector3 b = Vector3.Lerp(sourceRectTransform.position, targetTransform.position, progress);
				b.z = sourceRectTransform.position.z;
				// The envelope 4p(1-p) is 0 at both ends and 1 at p = 0.5, so the spark leaves the
				// source and lands on the target exactly. With the defaults at p = 0.5, the offset
				// is 0.05 * sin(10), about -0.027 of the distance.
				float d = 4f * progress * (1 - progress);
				float c = sparkDeviationAmplitude * Mathf.Sin(progress * sparkDeviationFrequency) * d;
				b += a * c;
				spark.position = b;
			}

			// The landing particles play only over the last 30 percent of the flight.
			if (progress < 0.7f)
				StopParticles(stopEffectParticles);
			else
				StartParticles(stopEffectParticles);
		}

		private void UpdateAppear(float appearSpeed)
		{
			progress += appearSpeed * Time.deltaTime;
			if (progress >= 1f)
			{
				progress = 0f;
				targetTransform.localScale = Vector3.one;
				coverImage.Color = new Color(coverImage.Color.r, coverImage.Color.g, coverImage.Color.b, 1f);
				state = State.Caption;
			}
			else
			{
				// The scale curve is 0 at p = 0 and 1 at p = 1, but it peaks near 1.26 at p of
				// about 0.69, which gives an overshoot pop; at completion the scale is set to
				// exactly one.
				float d = 3.667f * progress - 2.667f * progress * progress;
				targetTransform.localScale = new Vector3(d, d, 1f);
				coverImage.Color = new Color(coverImage.Color.r, coverImage.Color.g, coverImage.Color.b, progress);
			}
		}

		private void StartParticles(ParticleSystem[] ps)
		{
			// Play is issued only to systems not already playing, because this runs every frame of
			// the flight.
			for (int i = 0; i < ps.Length; i++)
				if (!ps[i].isPlaying)
					ps[i].Play();
		}

		private void StopParticles(ParticleSystem[] ps)
		{
			for (int i = 0; i < ps.Length; i++)
				ps[i].Stop();
		}
	}
}
