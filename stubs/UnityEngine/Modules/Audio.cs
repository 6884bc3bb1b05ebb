// Stand-in for Unity's built-in audio (AudioSource, AudioClip): values are held and play state is tracked
// against game time; no sound is made.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip() { name = string.Empty; }

        // Set by whoever makes the clip (the host); no audio data is loaded here.
        public float length { get; internal set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool playOnAwake = true;
        public bool loop;
        public float volume = 1f;
        public float pitch = 1f;

        private bool playing;
        private float startTime;

        // Playing lasts until Stop, or until a non-looping clip has run its length.
        public bool isPlaying
        {
            get
            {
                if (playing && !loop && clip != null && (Time.time - startTime) * Mathf.Abs(pitch) >= clip.length) playing = false;
                return playing;
            }
        }

        public void Play()
        {
            if (clip == null) return;
            playing = true;
            startTime = Time.time;
        }

        public void Stop() { playing = false; }

        // Called by the engine when the source becomes enabled.
        private void OnEnable()
        {
            if (playOnAwake) Play();
        }

        private void OnDisable() { playing = false; }
    }
}
