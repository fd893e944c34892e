/*
 * Base for events that set up a pooled source before a handle plays it; the constructor links
 * event and handle both ways.
 */
namespace GameClient.Audio
{
    public abstract class AudioEvent
    {
        public AudioHandle AudioHandle;

        public abstract void ProcessSoundSource(AudioSourcePoolItem source);

        protected AudioEvent(AudioHandle handle)
        {
            this.AudioHandle = handle;
            AudioHandle.AudioEvent = this;
        }
    }
}
