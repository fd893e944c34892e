/*
 * Plays a tutorial reward reveal: RewardController fades in a title text, then starts each Reward
 * in array order, one per launchInterval seconds, and drives every started reward once per frame.
 * Each Reward runs a one-way state machine: a spark flies from source to target along a wobbling
 * path with particle effects, then the target's cover image scales and fades in, then its caption
 * fades in, ending in Opened. Awake must run before Launch, because it registers the static
 * instance and makes each reward cache its particle systems and UI components. RewardsOpened is
 * true only once every reward has reached Opened.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.Tutorial
{
    /// <summary>
    /// Serializable so the reward array can be set up in the inspector; Initialize must run before
    /// Update because it fills the cached components.
    /// </summary>
    [Serializable]
    public class Reward
    {
        public Transform source;
        public Transform target;
        public Transform spark;

        public GameObject flyEffect;
        public GameObject stopEffect;

        private ParticleSystem[] flyEffectParticles;
        private ParticleSystem[] stopEffectParticles;

        private Image coverImage;
        private Text caption;

        /// <summary>
        /// Stays Idle, for which Update does nothing, until Initialize moves it to Spark.
        /// </summary>
        private State state;
        /// <summary>
        /// Shared 0..1 timer for the current phase; every phase transition resets it to 0.
        /// </summary>
        private float progress;

        public bool Opened { get { return state == State.Opened; } }

        public void Initialize(AudioSource explosionSound)
        {
            this.flyEffectParticles = this.flyEffect.GetComponentsInChildren<ParticleSystem>();
            this.stopEffectParticles = this.stopEffect.GetComponentsInChildren<ParticleSystem>();

            this.coverImage = this.target.gameObject.GetComponent<Image>();
            // Needs a child named "Text" that carries a Text component.
            this.caption = this.target.Find("Text").GetComponent<Text>();

            // Stops both effects so nothing plays before this reward's spark is launched.
            StopParticles(this.flyEffectParticles);
            StopParticles(this.stopEffectParticles);

            this.state = State.Spark;
        }

        public void Update(
            float sparkSpeed,
            float sparkDeviationAmplitude,
            float sparkDeviationFrequency,
            float rewardCoverAppearSpeed,
            float changeSpeed)
        {
            switch (this.state)
            {
                case State.Spark:
                    UpdateSpark(sparkSpeed, sparkDeviationAmplitude, sparkDeviationFrequency);
                    break;
                case State.Appear:
                    UpdateAppear(rewardCoverAppearSpeed);
                    break;
                case State.Caption:
                    // With changeSpeed 2 the caption fades in over half a second.
                    this.progress += changeSpeed * Time.deltaTime;
                    if (this.progress >= 1f)
                    {
                        // On completion alpha is set to exactly 1 rather than to the overshooting
                        // progress value.
                        this.progress = 0f;
                        this.caption.color = new Color(
                            this.caption.color.r,
                            this.caption.color.g,
                            this.caption.color.b,
                            1f);

                        this.state = State.Opened;
                    }
                    else
                    {
                        this.caption.color = new Color(
                            this.caption.color.r,
                            this.caption.color.g,
                            this.caption.color.b,
                            this.progress);
                    }
                    break;
            }
        }

        private void UpdateSpark(
            float sparkSpeed,
            float sparkDeviationAmplitude,
            float sparkDeviationFrequency)
        {
            // With sparkSpeed 1 the flight takes one second.
            this.progress += sparkSpeed * Time.deltaTime;
            if (this.progress >= 1f)
            {
                StopParticles(this.flyEffectParticles);
                StopParticles(this.stopEffectParticles);

                this.progress = 0f;
                this.state = State.Appear;
            }
            else
            {
                StartParticles(this.flyEffectParticles);

                var deviationDirection = this.target.position - source.position;
                // Turns the source-to-target vector 90 degrees clockwise in the XY plane; its
                // length is the travel distance, so the sideways wobble scales with that distance.
                deviationDirection = new Vector3(deviationDirection.y, -deviationDirection.x, 0f);

                var position = Vector3.Lerp(source.position, target.position, this.progress);
                position.z = source.position.z;

                // Parabolic envelope: 0 at both ends, 1 at progress 0.5, 0.75 at progress 0.25, so
                // the spark leaves and lands exactly on its endpoints.
                var deviationRatio = 4f * this.progress * (1f - this.progress);

                // With the defaults (frequency 20, amplitude 0.05) the path swings about 3.2 times
                // and at most 5% of the distance sideways.
                var deviation = sparkDeviationAmplitude * Mathf.Sin(this.progress * sparkDeviationFrequency) * deviationRatio;
                position += deviationDirection * deviation;

                this.spark.position = position;
            }

            // The stop effect plays only during the last 30% of the flight; after the switch to
            // Appear, progress is 0, so it stays stopped.
            if (this.progress < 0.7f)
            {
                StopParticles(this.stopEffectParticles);
            }
            else
            {
                StartParticles(this.stopEffectParticles);
            }
        }

        private void UpdateAppear(float appearSpeed)
        {
            this.progress += appearSpeed * Time.deltaTime;
            if (this.progress >= 1f)
            {
                this.progress = 0f;
                this.target.localScale = Vector3.one;
                this.coverImage.color = new Color(
                    this.coverImage.color.r,
                    this.coverImage.color.g,
                    this.coverImage.color.b,
                    1f);
                this.state = State.Caption;
            }
            else
            {
                // Overshooting ease: 0 at progress 0, peaks near 1.26 at progress 0.6875, then
                // settles to 1 at progress 1.
                var scale = 3.667f * this.progress - 2.667f * this.progress * this.progress;
                this.target.localScale = new Vector3(scale, scale, 1f);
                this.coverImage.color = new Color(
                    this.coverImage.color.r,
                    this.coverImage.color.g,
                    this.coverImage.color.b,
                    this.progress);
            }
        }

        private void StartParticles(ParticleSystem[] ps)
        {
            for (var i = 0; i < ps.Length; i++)
            {
                // Skipping systems that are already playing lets this run every frame without
                // restarting them.
                if (!ps[i].isPlaying)
                {
                    ps[i].Play();
                }
            }
        }

        private void StopParticles(ParticleSystem[] ps)
        {
            for (var i = 0; i < ps.Length; i++)
            {
                ps[i].Stop();
            }
        }

        private enum State
        {
            Idle,
            Spark,
            Appear,
            Caption,
            Opened
        }
    }

    public class RewardController : MonoBehaviour
    {
        public Text title;
        public Reward[] rewards;

        public float titleShowSpeed = 1f;
        public float sparkSpeed = 1f;
        public float sparkDeviationFrequency = 20f;
        public float sparkDeviationAmplitude = 0.05f;
        public float coverAppearSpeed = 2f;
        public float rewardChangeSpeed = 2f;
        public float launchInterval = 0.4f;

        /// <summary>
        /// Number of rewards started so far; rewards are started in array order.
        /// </summary>
        private int launchedSparks;
        /// <summary>
        /// Starts at 0, so the first spark launches once Time.time reaches launchInterval.
        /// </summary>
        private float launchTime;

        private State state = State.Idle;

        /// <summary>
        /// Set in Awake; Launch and RewardsOpened go through it.
        /// </summary>
        private static RewardController instance;

        public static bool RewardsOpened
        {
            get
            {
                // Before any Awake has run there is nothing to report as opened.
                if (instance == null)
                {
                    return false;
                }
                for (var i = 0; i < instance.rewards.Length; i++)
                {
                    if (!instance.rewards[i].Opened)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void LaunchTest()
        {
            Launch();
        }
        
        public static void Launch()
        {
            // Only switches state; the title fade and reward launches happen in later Update
            // calls.
            instance.state = State.Title;
        }

        private void Awake()
        {
            instance = this;
            var audioSource = GetComponent<AudioSource>();
            for (var i = 0; i < this.rewards.Length; i++)
            {
                this.rewards[i].Initialize(audioSource);
            }
        }

        private void Update()
        {
            // Switching on a copy means a transition made here takes effect next frame, so the
            // frame that finishes the title does not update rewards.
            var stateSnapshot = this.state;
            switch (stateSnapshot)
            {
                case State.Title:
                    // Without a title the fade is skipped and rewards start on the next frame.
                    if (this.title == null)
                    {
                        this.state = State.Rewards;
                        break;
                    }
                    // The fade continues from the title's current alpha; an already opaque title
                    // moves on at once.
                    var alpha = this.title.color.a + this.titleShowSpeed * Time.deltaTime;
                    if (alpha >= 1f)
                    {
                        this.title.color = new Color(
                            this.title.color.r,
                            this.title.color.g,
                            this.title.color.b,
                            1f);
                        this.state = State.Rewards;
                    }
                    else
                    {
                        this.title.color = new Color(
                            this.title.color.r,
                            this.title.color.g,
                            this.title.color.b,
                            alpha);
                    }
                    break;
                case State.Rewards:
                    // At most one reward is launched per frame, and none once all have been
                    // launched.
                    if (this.launchedSparks < this.rewards.Length &&
                        Time.time - launchTime >= launchInterval)
                    {
                        launchTime = Time.time;
                        this.launchedSparks++;
                    }

                    // Every started reward keeps being updated; once Opened its Update changes
                    // nothing.
                    for (var i = 0; i < this.launchedSparks; i++)
                    {
                        this.rewards[i].Update(
                            sparkSpeed,
                            sparkDeviationAmplitude,
                            sparkDeviationFrequency,
                            coverAppearSpeed,
                            rewardChangeSpeed);
                    }
                    break;
            }
        }

        private enum State
        {
            Idle,
            Title,
            Rewards
        }
    }
}
