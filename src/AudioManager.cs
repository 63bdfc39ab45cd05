/*
 * Persistent audio singleton that plays scene-mapped background music and sound effects; the first
 * instance survives scene loads and later copies destroy themselves. Background music goes through
 * one fade coroutine at a time: it fades the old clip out, swaps in the new one and fades it in,
 * and the stored coroutine handle lets a new request cancel a fade in progress. 2D effects reuse a
 * growing pool of sources and remember each one's multiplier for later volume changes, while
 * positional effects get a throwaway object. Saved volume settings are applied in Start, after
 * Awake has set up the instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; OnSceneLoaded and other classes such as DuelManager reach the
    /// manager through it.
    /// </summary>
    public static AudioManager Instance;

    [Header("背景音乐 (BGM)")]
    public AudioSource bgmSource;
    [Range(0f, 1f)]
    public float bgmVolume = 1f;

    [Header("音效 (SFX)")]
    public AudioSource sfxSourcePrefab;
    [Range(0f, 1f)]
    public float sfxVolume = 1f;
    private List<AudioSource> sfxSources = new List<AudioSource>();
    /// <summary>
    /// Multiplier each pooled source was last played with, so SetSFXVolume can rescale it as
    /// sfxVolume times that multiplier.
    /// </summary>
    private Dictionary<AudioSource, float> sfxMultipliers = new Dictionary<AudioSource, float>();

    /// <summary>
    /// Handle of the running fade, cleared when a fade completes; PlayBGM and StopBGM stop it first
    /// so two fades never write the volume at once.
    /// </summary>
    private Coroutine fadeCoroutine;

    [Header("场景对应 BGM 配置")]
    public List<SceneBGM> sceneBGMs = new List<SceneBGM>();

    /// <summary>
    /// One row per scene name; OnSceneLoaded uses the first row whose name matches the loaded scene
    /// and whose clip is set.
    /// </summary>
    [System.Serializable]
    public struct SceneBGM
    {
        public string sceneName;
        public AudioClip bgmClip;
        public bool loop;
        [Range(0f, 1f)]
        public float volume;
    }

    private void Start()
    {
        // Runs after Awake, so bgmSource already exists when the saved volumes go through the
        // clamping setters.
        if (SaveManager.HasSave())
        {
            SaveData save = SaveManager.LoadGame();
            SetBGMVolume(save.bgmVolume);
            SetSFXVolume(save.sfxVolume);
        }
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            // A source is created only when none was assigned in the Inspector; it loops and waits
            // for PlayBGM instead of starting on its own.
            if (bgmSource == null)
            {
                bgmSource = gameObject.AddComponent<AudioSource>();
                bgmSource.loop = true;
                bgmSource.playOnAwake = false;
            }

            // Only the surviving instance subscribes, so each scene load runs the music lookup
            // once.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    public void PlayBGM(AudioClip clip, float fadeDuration = 1f, bool loop = true, float volume = 1f)
    {
        if (clip == null) return;
        // Asking for the clip that is already playing leaves it untouched, including its loop flag
        // and volume.
        if (bgmSource.clip == clip && bgmSource.isPlaying) return;

        if (fadeCoroutine != null) StopCoroutine(fadeCoroutine);
        fadeCoroutine = StartCoroutine(FadeBGMRoutine(clip, fadeDuration, loop, volume));
    }

    public void StopBGM(float fadeDuration = 1f)
    {
        if (fadeCoroutine != null) StopCoroutine(fadeCoroutine);
        fadeCoroutine = StartCoroutine(FadeOutBGMRoutine(fadeDuration));
    }

    public void SetBGMVolume(float volume)
    {
        bgmVolume = Mathf.Clamp01(volume);
        if (bgmSource != null)
        {
            bgmSource.volume = bgmVolume;
        }
    }

    /// <summary>
    /// Each half takes duration seconds and starts from the source's current level, so an
    /// interrupted fade continues from wherever it stopped; with a duration of zero or less both
    /// loops are skipped and the new clip starts at once at its final volume.
    /// </summary>
    private IEnumerator FadeBGMRoutine(AudioClip newClip, float duration, bool loop, float volume)
    {
        float startVolume = bgmSource.volume;
        float t = 0f;

        while (t < duration)
        {
            bgmSource.volume = Mathf.Lerp(startVolume, 0f, t / duration);
            yield return null;
            t += Time.deltaTime;
        }

        bgmSource.clip = newClip;
        bgmSource.loop = loop;
        bgmSource.Play();

        t = 0f;
        while (t < duration)
        {
            // Fades up to the global bgmVolume scaled by the clip's own volume (a scene's level when
            // OnSceneLoaded asks for it).
            bgmSource.volume = Mathf.Lerp(0f, bgmVolume * volume, t / duration);
            yield return null;
            t += Time.deltaTime;
        }

        // Sets the exact target, since the loop's last step stops just short of it.
        bgmSource.volume = bgmVolume * volume;
        fadeCoroutine = null;
    }

    private IEnumerator FadeOutBGMRoutine(float duration)
    {
        float startVolume = bgmSource.volume;
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            bgmSource.volume = Mathf.Lerp(startVolume, 0f, t / duration);
            yield return null;
        }
        bgmSource.Stop();
        bgmSource.clip = null;
        // Restores the global level after stopping so the source is not left at zero for the next
        // clip.
        bgmSource.volume = bgmVolume;
        fadeCoroutine = null;
    }

    public void PlaySFX(AudioClip clip, float volumeMultiplier = 1f)
    {
        if (clip == null) return;

        AudioSource source = GetAvailableSFXSource();
        source.clip = clip;
        // Clamped product: sfxVolume 0.8 with a multiplier of 1.5 gives 1.2, played at 1.
        source.volume = Mathf.Clamp01(sfxVolume * volumeMultiplier);
        sfxMultipliers[source] = volumeMultiplier;
        source.loop = false;
        source.Play();
    }

    public void PlaySFX(string clipName, Vector3 position, float volumeMultiplier = 1f)
    {
        if (string.IsNullOrEmpty(clipName)) return;

        // The clip is looked up by name under a Resources/Sounds folder on every call.
        AudioClip clip = Resources.Load<AudioClip>("Sounds/" + clipName);
        if (clip == null)
        {
            Debug.LogWarning("未找到音效：" + clipName);
            return;
        }

        // This source is outside the pool and the multiplier table, so later SetSFXVolume calls do
        // not reach it.
        GameObject tempGo = new GameObject($"SFX_{clipName}");
        tempGo.transform.position = position;

        AudioSource source = tempGo.AddComponent<AudioSource>();
        source.spatialBlend = 1f; // 3D 音效
        source.minDistance = 5f;
        source.maxDistance = 50f;
        source.volume = Mathf.Clamp01(sfxVolume * volumeMultiplier);
        source.clip = clip;
        source.Play();

        // The object removes itself 0.1 seconds after the clip's length.
        Destroy(tempGo, clip.length + 0.1f);
    }

    public void SetSFXVolume(float volume)
    {
        sfxVolume = Mathf.Clamp01(volume);
        foreach (var s in sfxSources)
        {
            // Only sources that are playing are updated, keeping the multiplier they were played
            // with; idle ones get the volume again when PlaySFX reuses them.
            if (s != null && s.isPlaying)
            {
                s.volume = Mathf.Clamp01(sfxVolume * sfxMultipliers[s]);
            }
        }
    }

    private AudioSource GetAvailableSFXSource()
    {
        foreach (var s in sfxSources)
        {
            // The first idle source is reused, so the pool grows only when every existing source
            // is busy; sources are never removed from it here.
            if (!s.isPlaying) return s;
        }

        AudioSource newSource;
        if (sfxSourcePrefab != null)
        {
            // Parenting under the manager keeps prefab sources alive across scene loads along with
            // it.
            newSource = Instantiate(sfxSourcePrefab, transform);
        }
        else
        {
            newSource = gameObject.AddComponent<AudioSource>();
        }

        newSource.playOnAwake = false;
        sfxSources.Add(newSource);
        return newSource;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Entries are checked in list order and the loop stops at the first match; a scene with no
        // entry leaves the current music playing.
        foreach (var entry in sceneBGMs)
        {
            if (entry.sceneName == scene.name && entry.bgmClip != null)
            {
                // Scales by the per-scene volume, here for a clip already playing (PlayBGM then does
                // nothing) and through the fade-in for a new one.
                bgmSource.volume = Instance.bgmVolume * entry.volume;
                PlayBGM(entry.bgmClip, 1f, entry.loop, entry.volume);
                break;
            }
        }
    }
}
