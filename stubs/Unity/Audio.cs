// Stand-in for the Unity engine: AudioClip and AudioSource (plays for the clip's length in real time; no sound is made).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        internal AudioClip(float length) => this.length = length;
        public float length { get; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float spatialBlend, minDistance = 1f, maxDistance = 500f;
        private float startedAt = -1f;

        public bool isPlaying => startedAt >= 0f && clip != null && (loop || Time.unscaledTime < startedAt + clip.length);

        public void Play() => startedAt = Time.unscaledTime;
        public void Stop() => startedAt = -1f;
    }
}
