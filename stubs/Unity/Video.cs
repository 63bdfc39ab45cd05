// Stand-in for the Unity engine: VideoPlayer (prepares on the next frame, reaches its end on the frame after Play; nothing is decoded).
namespace UnityEngine.Video
{
    public enum VideoRenderMode { RenderTexture }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        public string url;
        public VideoRenderMode renderMode;
        public RenderTexture targetTexture;
        public bool isLooping;
        public bool playOnAwake = true;
        private int prepareFrame = -1, playFrame = -1;
        private bool playing;

        public void Prepare() => prepareFrame = Time.frameCount;

        public void Play()
        {
            playing = true;
            playFrame = Time.frameCount;
        }

        // A frame message, like a script's Update.
        private void Update()
        {
            if (prepareFrame >= 0 && Time.frameCount > prepareFrame)
            {
                prepareFrame = -1;
                prepareCompleted?.Invoke(this);
            }
            if (playing && Time.frameCount > playFrame)
            {
                playing = isLooping;
                playFrame = Time.frameCount;
                loopPointReached?.Invoke(this);
            }
        }
    }
}
