using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's music: one song at a time on the music source, with the biome's or the
/// finale's stems on the StemPlayer, a low-pass filter, fades, and the volume settings that every
/// sound effect reads.
/// </summary>
public class AudioManager : Singleton<AudioManager>
{
    /// <summary>
    /// The stem clips that go with one song, matched to the StemPlayer's sources by index.
    /// </summary>
    [System.Serializable]
    public class SongStems
    {
        public int songID;
        public List<AudioClip> stems = new List<AudioClip>();
    }

    [Header("SOURCES")]
    [SerializeField] private AudioSource musicSource;
    [SerializeField] private AudioLowPassFilter musicLPF;

    [Header("SONGS")]
    // Indexed by song id: 0 main menu, 1 normal, 8 end scene, 9 ambient, 22 finale, 26 to 29
    // story, 31 credits.
    [SerializeField] private List<AudioClip> songs = new List<AudioClip>();
    [SerializeField] private List<SongStems> songStems = new List<SongStems>();

    [Header("FADES")]
    [SerializeField] private float fadeOutTime = 1f;
    [SerializeField] private float fadeInTime = 2f;

    [Header("VOLUMES")]
    // 0 to 1, set by the settings menu; the defaults match the settings menu's defaults.
    public float masterVolume = 0.7f;
    public float backgroundVolume = 0.7f;
    public float SFXVolume = 0.7f;

    // The campfire's guitar song, which Guitar rocks in time with.
    private const int fireGuitarSongID = 28;

    private StemPlayer stemPlayer;
    private List<float> stemVolumes = new List<float>();

    private int currentSongID = -1;
    private int currentMode = 0;
    private int currentStems = 0;

    private float fadeMultiplier = 1f;
    private Coroutine fadeRoutine;

    private bool lowPassOn = false;
    private bool paused = false;

    protected override void Awake()
    {
        base.Awake();
        // A duplicate is destroyed by the base class and sets nothing up.
        if (Instance != this) return;

        if (songs == null) songs = new List<AudioClip>();
        if (songStems == null) songStems = new List<SongStems>();
    }

    void Update()
    {
        // The music and its stems follow the background volume while they play, so a slider
        // change is heard at once.
        ApplyVolumes();
    }

    #region Volumes

    public float GetSFXMultipliedVolume()
    {
        return SFXVolume * masterVolume;
    }

    public float GetBackgroundMultipliedVolume()
    {
        return backgroundVolume * masterVolume;
    }

    private void ApplyVolumes()
    {
        // A duplicate waiting to be destroyed has no source.
        if (musicSource == null) return;

        float musicVolume = paused ? 0f : GetBackgroundMultipliedVolume() * fadeMultiplier;
        musicSource.volume = musicVolume;

        if (stemPlayer != null)
        {
            // The stem sources cannot be paused through the StemPlayer, so a pause silences them.
            stemPlayer.UpdateVolumes(musicVolume, stemVolumes);
        }
    }

    #endregion

    #region Songs

    /// <summary>
    /// Mode 0 plays song id alone; mode 2 adds the biome's stems up to the completion level given
    /// in stems; mode 3 adds stems extra stems for the finale. fadeIn brings the song up from
    /// silence instead of starting it at full volume.
    /// </summary>
    public void ChangeSong(int id, int mode = 0, int stems = 0, bool fadeIn = false)
    {
        StopFade();
        bool wasPaused = paused;
        paused = false;

        // The same song asked again keeps playing where it is; only its stems' levels change, so a
        // hub refresh does not restart the music.
        bool sameSong = id == currentSongID && mode == currentMode;

        currentSongID = id;
        currentMode = mode;
        currentStems = stems;

        if (!sameSong)
        {
            // A song id without a clip leaves the music silent.
            musicSource.clip = GetSong(id);
            if (musicSource.clip != null)
            {
                musicSource.Play();
            }
            else
            {
                musicSource.Stop();
            }
        }
        else if (wasPaused)
        {
            musicSource.UnPause();
        }

        SetStems(!sameSong);

        if (fadeIn)
        {
            fadeMultiplier = 0f;
            fadeRoutine = StartCoroutine(Fade(1f, fadeInTime));
        }
        else
        {
            fadeMultiplier = 1f;
        }

        ApplyVolumes();
    }

    /// <summary>
    /// Gives each stem source the current song's stem for that source, restarting them together
    /// with the song, and sets which of them are heard.
    /// </summary>
    private void SetStems(bool restart)
    {
        stemVolumes = new List<float>();
        if (stemPlayer == null) return;

        List<AudioClip> clips = GetStems(currentSongID);
        bool withStems = currentMode == 2 || currentMode == 3;
        int sourceCount = stemPlayer.GetStemSourcesCount();

        for (int i = 0; i < sourceCount; i++)
        {
            AudioClip stemClip = withStems && i < clips.Count ? clips[i] : null;
            if (restart)
            {
                stemPlayer.ChangeClip(i, stemClip);
            }
            // The first `stems` stems are heard, for example completion level 1 gives the first
            // stem only; the rest play silently in time with the song.
            stemVolumes.Add(stemClip != null && i < currentStems ? 1f : 0f);
        }
    }

    private AudioClip GetSong(int id)
    {
        if (id < 0 || id >= songs.Count) return null;
        return songs[id];
    }

    private List<AudioClip> GetStems(int id)
    {
        foreach (SongStems entry in songStems)
        {
            if (entry.songID == id && entry.stems != null) return entry.stems;
        }
        return new List<AudioClip>();
    }

    public void AssignStemPlayer(StemPlayer player)
    {
        stemPlayer = player;
        stemPlayer.ToggleLowPass(lowPassOn);
        // A player that arrives after the song started picks up its stems now.
        SetStems(true);
        ApplyVolumes();
    }

    public AudioSource GetAudioSource()
    {
        return musicSource;
    }

    public float GetFireGuitarSongDuration()
    {
        AudioClip clip = GetSong(fireGuitarSongID);
        return clip != null ? clip.length : 0f;
    }

    #endregion

    #region Low-pass, Fades, Pause

    public void ToggleLowPass(bool state)
    {
        lowPassOn = state;
        // Same cutoffs as the StemPlayer: 600 Hz muffles, 22000 Hz lets nearly everything through.
        musicLPF.cutoffFrequency = state ? 600 : 22000;
        if (stemPlayer != null)
        {
            stemPlayer.ToggleLowPass(state);
        }
    }

    /// <summary>
    /// Starts fading the music to silence; the song stops once it is silent, so the next
    /// ChangeSong starts its song afresh.
    /// </summary>
    public void FadeOutCoroutine()
    {
        StopFade();
        fadeRoutine = StartCoroutine(FadeOutAndStop());
    }

    private IEnumerator FadeOutAndStop()
    {
        yield return Fade(0f, fadeOutTime);
        fadeRoutine = null;
        musicSource.Stop();
        currentSongID = -1;
        ApplyVolumes();
    }

    private IEnumerator Fade(float target, float duration)
    {
        float start = fadeMultiplier;
        float t = 0f;
        while (t < duration)
        {
            t += Time.deltaTime;
            fadeMultiplier = Mathf.Lerp(start, target, t / duration);
            ApplyVolumes();
            yield return null;
        }
        fadeMultiplier = target;
        ApplyVolumes();
    }

    private void StopFade()
    {
        if (fadeRoutine != null)
        {
            StopCoroutine(fadeRoutine);
            fadeRoutine = null;
        }
    }

    /// <summary>
    /// Pauses the music; repeated calls while paused do nothing more.
    /// </summary>
    public void Pause()
    {
        if (paused) return;
        paused = true;
        musicSource.Pause();
        ApplyVolumes();
    }

    /// <summary>
    /// Resumes music paused by Pause; does nothing when the music is not paused.
    /// </summary>
    public void PlayAudio()
    {
        if (!paused) return;
        paused = false;
        musicSource.UnPause();
        ApplyVolumes();
    }

    #endregion
}
