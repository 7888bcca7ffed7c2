// Stand-in for Unity's audio (AudioSource, AudioClip, AudioLowPassFilter, AudioListener): plain, no sound.
// A source keeps its clip, volume, pitch and flags and a playing state that ends after the clip's length
// (in real time, scaled by pitch) unless it loops.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        AudioClip() { }
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        /// <summary>Seconds.</summary>
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        /// <summary>Makes a silent clip (the host's placeholder for missing sound files).</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public sealed class AudioSource : Behaviour
    {
        float volumeValue = 1f;
        bool playing, paused;
        float startedAt, startOffset, pausedAt, oneShotUntil = float.NegativeInfinity;
        static float Now => Time.realtimeSinceStartup;
        float Elapsed => (Now - startedAt) * Mathf.Abs(pitch) + startOffset;

        public AudioClip clip { get; set; }
        public float volume { get => volumeValue; set => volumeValue = Mathf.Clamp01(value); }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;

        public bool isPlaying => (playing && !paused && clip != null && (loop || Elapsed < clip.length)) || Now < oneShotUntil;

        /// <summary>Playback position in the clip, in seconds.</summary>
        public float time
        {
            get
            {
                if (clip == null || clip.length <= 0f) return 0f;
                if (paused) return pausedAt;
                if (!playing) return startOffset;
                var e = Mathf.Max(0f, Elapsed);
                return loop ? e % clip.length : Mathf.Min(e, clip.length);
            }
            set
            {
                if (paused) pausedAt = value;
                else { startOffset = value; startedAt = Now; }
            }
        }

        public void Play() { playing = true; paused = false; startedAt = Now; }
        public void PlayDelayed(float delay) { Play(); startedAt = Now + delay; }
        public void Stop() { playing = paused = false; startOffset = 0f; oneShotUntil = float.NegativeInfinity; }
        public void Pause()
        {
            if (!playing || paused) return;
            pausedAt = time; paused = true;
        }
        public void UnPause()
        {
            if (!paused) return;
            paused = false; startOffset = pausedAt; startedAt = Now;
        }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            oneShotUntil = Mathf.Max(oneShotUntil, Now + clip.length / Mathf.Max(Mathf.Abs(pitch), 1e-6f));
        }
    }

    public sealed class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }

    public sealed class AudioListener : Behaviour
    {
        static AudioListener() { Host.ResetHooks += () => { volume = 1f; pause = false; }; }
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
