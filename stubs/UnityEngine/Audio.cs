// Stand-in for Unity's audio (AudioSource, AudioClip, AudioLowPassFilter): plain, no sound. A source keeps
// its clip, volume, pitch and a playing flag.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        int samples, frequency;
        AudioClip() { }
        /// <summary>Seconds.</summary>
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        /// <summary>Makes a silent clip (the host's placeholder for missing sound files).</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    public sealed class AudioSource : Behaviour
    {
        bool playing, paused;
        float volumeValue = 1f;
        public AudioClip clip { get; set; }
        public float volume { get => volumeValue; set => volumeValue = Mathf.Clamp01(value); }
        public float pitch { get; set; } = 1f;
        /// <summary>Playing since Play, until Stop; not while paused.</summary>
        public bool isPlaying => playing && !paused;
        public void Play() { playing = true; paused = false; }
        public void Stop() { playing = paused = false; }
        public void Pause() { if (playing) paused = true; }
        public void UnPause() => paused = false;
    }

    public sealed class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }
}
