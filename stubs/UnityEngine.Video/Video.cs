// Stand-in for Unity's video player (UnityEngine.Video): plain, nothing is decoded or shown. A
// playing VideoPlayer advances its time by the frame's Time.deltaTime and raises loopPointReached
// when it reaches its clip's length.
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        /// <summary>The clip's length in seconds (the host sets it, as the video file would).</summary>
        public double length { get; set; }
    }

    public class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler loopPointReached;

        public VideoClip clip { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        double time;
        public double length => clip != null ? clip.length : 0.0;

        public void Prepare() { if (clip != null) isPrepared = true; }
        public void Play()
        {
            if (clip == null) return;
            isPrepared = true;
            isPlaying = true;
        }
        public void Stop() { isPlaying = false; isPrepared = false; time = 0.0; }
        public void SetDirectAudioVolume(ushort trackIndex, float volume) { }
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }

        void OnEnable() { if (playOnAwake) Play(); }
        void OnDisable() => Stop();

        void Update()
        {
            if (!isPlaying) return;
            time += Time.deltaTime;
            if (time < length) return;
            if (isLooping) time = length > 0 ? time % length : 0.0;
            else { time = 0.0; isPlaying = false; }
            loopPointReached?.Invoke(this);
        }
    }
}
