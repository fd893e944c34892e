/*
 * Plays one background music track at a time through an AudioSource added to the SingletonManager
 * object, switching tracks with a fade-out. A start moves the state from Idle to Playing, and Stop
 * or a new track moves it from Playing to Stopping. The constructor registers Update with
 * SingletonManager, and Update runs the fade. The static methods act on the last constructed
 * instance.
 */
namespace GameClient.Audio
{
    using Common.Debug;
    using UnityEngine;

    public class MusicBox : IUpdater
    {
        private static MusicBox instance;

        private AudioSource audioSource;
        private State state;
        private string scheduledTrack;

        public MusicBox()
        {
            instance = this;
            SingletonManager.AddUpdater(this);
        }

        public void Update()
        {
            if (this.state == State.Stopping)
            {
                // Volume drops 0.5 per second, so from 1 the fade takes about two seconds to reach
                // the 0.01 threshold.
                this.audioSource.volume = Mathf.MoveTowards(this.audioSource.volume, 0f, Time.deltaTime * 0.5f);

                if (this.audioSource.volume <= 0.01f)
                {
                    // With nothing scheduled, the AudioSource is destroyed and the next PlayTrack
                    // creates a new one; otherwise the same source is reset to full volume and
                    // reused for the next track.
                    if (this.scheduledTrack == null)
                    {
                        Object.Destroy(this.audioSource);
                        this.state = State.Idle;
                    }
                    else
                    {
                        this.audioSource.volume = 1f;
                        this.audioSource.Stop();
                        this.StartTrack(this.scheduledTrack);
                        this.scheduledTrack = null;
                    }
                }
            }
        }

        public static void PlayTrack(string trackName)
        {
            if (instance.state == State.Idle)
            {
                instance.CreateAudioSource();
                instance.StartTrack(trackName);
            }
            else
            {
                // While playing, this queues the track and starts the fade; the switch happens
                // once the fade ends.
                instance.scheduledTrack = trackName;
                // While already Stopping, only the scheduled track changes, so the last request
                // wins when the fade ends.
                if (instance.state == State.Playing)
                {
                    instance.state = State.Stopping;
                }
            }
        }

        public static void Stop()
        {
            instance.scheduledTrack = null;
            if (instance.state == State.Playing)
            {
                instance.state = State.Stopping;
            }
        }

        private void CreateAudioSource()
        {
            this.audioSource = SingletonManager.Instance.gameObject.AddComponent<AudioSource>();
            this.audioSource.outputAudioMixerGroup = MixerGroupManager.GetGroup(MixerGroupManager.Group.Music);
            this.audioSource.spatialBlend = 0f;
            this.audioSource.playOnAwake = false;
        }

        private void StartTrack(string name)
        {
            // Tracks are loaded from Unity Resources at the General type's path for the bare name;
            // a failed load is logged and the state is left as it was.
            var track = UnityEngine.Resources.Load<AudioClip>(GameClient.Audio.AudioClipHandle.GetFullName(name, GameClient.Resources.ResourceType.General, -1));

            if (track == null)
            {
                ClientMonitor.logger.Error(LogTag.GameResources, "Could not load track: " + name);
                return;
            }

            track.LoadAudioData();

            this.audioSource.clip = track;
            this.audioSource.Play();
            this.state = State.Playing;
        }

        private enum State
        {
            Idle,
            Playing,
            Stopping,
        }
    }
}
