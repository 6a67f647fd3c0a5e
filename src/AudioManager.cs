/*
 * Plays a looping background track and indexed one-shot effects through two audio sources. Their
 * volumes come from the PlayerPrefs keys "BGMVolume" and "SFXVolume", each 1 when unset. Each
 * setter writes its key and then reapplies both volumes, so a slider change is heard at once.
 */
using UnityEngine;

/// <summary>
/// Plays the music and the sound effects at the volumes saved in PlayerPrefs.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;

    [Header("Sources")]
    [SerializeField] private AudioSource bgmSource;
    [SerializeField] private AudioSource sfxSource;

    [Header("Clips")]
    [SerializeField] private AudioClip bgmClip;
    [SerializeField] private AudioClip[] sfxClips;

    private void Awake()
    {
        // The first manager is kept for the menu's sliders; a later one plays for its own scene.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }

        // Runs for every manager, kept or not, so a scene's own manager also starts at the saved
        // volumes before Start begins the music.
        ApplyVolumes();
    }

    private void Start()
    {
        if (bgmSource != null && bgmClip != null)
        {
            bgmSource.clip = bgmClip;
            bgmSource.loop = true;
            bgmSource.Play();
        }
    }

    public float GetBGMVolume()
    {
        return PlayerPrefs.GetFloat("BGMVolume", 1f);
    }

    public void SetBGMVolume(float volume)
    {
        // The value is saved first, because ApplyVolumes reads it back from PlayerPrefs.
        PlayerPrefs.SetFloat("BGMVolume", volume);
        ApplyVolumes();
    }

    public float GetSFXVolume()
    {
        return PlayerPrefs.GetFloat("SFXVolume", 1f);
    }

    public void SetSFXVolume(float volume)
    {
        PlayerPrefs.SetFloat("SFXVolume", volume);
        ApplyVolumes();
    }

    public void PlaySFX(int index)
    {
        sfxSource.PlayOneShot(sfxClips[index]);
    }

    public void PlaySFXAndStopOthers(int index)
    {
        // Whatever sfxSource is playing is cut before the new clip starts, unlike PlaySFX, which
        // layers clips.
        sfxSource.Stop();
        sfxSource.PlayOneShot(sfxClips[index]);
    }

    private void ApplyVolumes()
    {
        if (bgmSource != null)
        {
            bgmSource.volume = GetBGMVolume();
        }

        if (sfxSource != null)
        {
            sfxSource.volume = GetSFXVolume();
        }
    }
}
