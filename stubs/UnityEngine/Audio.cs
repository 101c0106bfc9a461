// Stand-in for the Unity engine: sound sources. Nothing is heard; a source only knows whether it
// is playing: a looped clip until stopped, any other for the clip's length.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private bool playing;
        private bool paused;
        private bool looping;
        private float endTime;
        private float remaining;

        public AudioClip clip { get; set; }
        /// <summary>
        /// Unity clamps volume to between 0 and 1; this stub keeps whatever value is set.
        /// </summary>
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;

        public bool isPlaying
        {
            get { return playing && !paused && (looping || Time.time < endTime); }
        }

        private void Begin(AudioClip played, bool loops)
        {
            playing = played != null;
            looping = loops;
            paused = false;
            endTime = Time.time + (played != null ? played.length : 0f);
        }

        public void Play()
        {
            Begin(clip, loop);
        }

        public void PlayOneShot(AudioClip oneShot)
        {
            Begin(oneShot, false);
        }

        public void Stop()
        {
            playing = false;
            paused = false;
        }

        public void Pause()
        {
            if (isPlaying)
            {
                paused = true;
                remaining = endTime - Time.time;
            }
        }

        public void UnPause()
        {
            if (paused)
            {
                paused = false;
                endTime = Time.time + remaining;
            }
        }
    }

    public class AudioListener : Behaviour
    {
    }
}
