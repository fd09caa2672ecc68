/*
 * Keeps one persistent AudioManager that loads each named sound from StreamingAssets/AudiosSystem
 * as an mp3, then plays, pauses, fades or stops it by name. The first instance survives scene
 * loads, fills audioNames and runs LoadAudioSources. That coroutine gives each clip its own
 * AudioSource in dicSources, and isReady turns true only after the last clip is loaded. Later
 * instances pass their backgroundMusic flag to the survivor and destroy themselves. The play and
 * pause methods index dicSources directly, so the name must already be loaded when they are
 * called.
 */
using System.Collections;
using System.Collections.Generic;
using BayatGames.SaveGameFree;
using DG.Tweening;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    public static string BACKGROUND_TRACK = "background_track";
    public static string CASH_REGISTER = "cash_register";
    public static string BUTTON_CLICK = "button";
    public static string BOOING = "booing";
    public static string CALIBRATION = "calibration";
    public static string COIN = "coin";
    public static string ERROR = "error";
    public static string MULTIPLIER = "multiplier";
    public static string PURCHASED = "purchased";
    public static string SCRATCH = "scratch";
    public static string SPECIAL_READY = "special_ready";
    public static string SPECIAL = "special";
    public static string STAR_1 = "star1";
    public static string STAR_2 = "star2";
    public static string STAR_3 = "star3";
    public static string STAR_4 = "star4";
    public static string STAR_5 = "star5";
    public static string BIP_1 = "bip1";
    public static string BIP_2 = "bip2";
    public static string BIP_3 = "bip3";
    public static string SWITCH_ON_OFF = "switch";

    bool isReady;

    public bool backgroundMusic = true;

    /// <summary>
    /// Muted is stored as 0 under "system_sounds" and unmuted as 1. With nothing stored, GetInt
    /// returns 0, so sound starts muted.
    /// </summary>
    public bool IsSystemSoundMuted
    {
        get { return UserPreferences.GetInt("system_sounds", 0) == 0; }
        set { UserPreferences.SetInt("system_sounds", value ? 0 : 1); }
    }

    List<string> audioNames = new List<string>();
    /// <summary>
    /// Maps each loaded name to its AudioLevel, whose source is an AudioSource added to this
    /// GameObject.
    /// </summary>
    Dictionary<string, AudioLevel> dicSources = new Dictionary<string, AudioLevel>();

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            FillAudioNames();
            StartCoroutine(LoadAudioSources());
        }
        else
        {
            // A duplicate from a newly loaded scene forwards its inspector flag to the survivor
            // before being destroyed, so the latest scene's setting wins.
            Instance.backgroundMusic = backgroundMusic;
            PlayBackgroundMusicIfNeeded();

            // A survivor that is still loading is not told to stop, because the background track
            // has no source yet.
            if (!backgroundMusic && Instance.isReady)
            {
                Instance.StopAudio(BACKGROUND_TRACK);
            }

            Destroy(gameObject);
        }
    }

    public void StopBackgroundMusic()
    {
        // Goes through Instance, so it always acts on the surviving manager.
        Instance.StopAudio(BACKGROUND_TRACK);
    }

    void FillAudioNames()
    {
        // Sets the load order. CALIBRATION is not added, so it never gets an AudioSource.
        audioNames.Add(BACKGROUND_TRACK);
        audioNames.Add(CASH_REGISTER);
        audioNames.Add(BUTTON_CLICK);
        audioNames.Add(BOOING);
        audioNames.Add(COIN);
        audioNames.Add(ERROR);
        audioNames.Add(MULTIPLIER);
        audioNames.Add(PURCHASED);
        audioNames.Add(SCRATCH);
        audioNames.Add(SPECIAL_READY);
        audioNames.Add(SPECIAL);
        audioNames.Add(STAR_1);
        audioNames.Add(STAR_2);
        audioNames.Add(STAR_3);
        audioNames.Add(STAR_4);
        audioNames.Add(STAR_5);
        audioNames.Add(BIP_1);
        audioNames.Add(BIP_2);
        audioNames.Add(BIP_3);
        audioNames.Add(SWITCH_ON_OFF);
    }

   public void PlayBackgroundMusicIfNeeded()
    {
        if (IsSystemSoundMuted || !Instance.isReady)
        {
            return;
        }
    }

    IEnumerator LoadAudioSources()
    {
        foreach (string audioName in audioNames)
        {
            string path = string.Empty;
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                path = "file://" + System.IO.Path.Combine(Application.streamingAssetsPath, "AudiosSystem/" + audioName + ".mp3");
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                path = System.IO.Path.Combine(Application.streamingAssetsPath,
                                              "AudiosSystem/" + audioName + ".mp3");
            }else{
                path = "file://" + Application.streamingAssetsPath + "/AudiosSystem/" + audioName + ".mp3";
            }
            WWW request = new WWW(path);
            // Waits for this download before the next starts, so clips load strictly one after
            // another.
            yield return request;
            // Add throws on a repeated key, so every entry in audioNames must be distinct.
            dicSources.Add(audioName, new AudioLevel()
            {
                source = gameObject.AddComponent<AudioSource>(),
                name = audioName
            });
            // Asks for a 2D clip that is streamed rather than fully decoded before playing.
            AudioClip loadedAudio = request.GetAudioClip(false, true);
            dicSources[audioName].source.clip = loadedAudio;
        }

        OnAudioSourcesLoaded();
    }

    void OnAudioSourcesLoaded()
    {
        isReady = true;

        PlayBackgroundMusicIfNeeded();
    }

    public bool IsPlaying(string audioName)
    {
        return dicSources.ContainsKey(audioName) && dicSources[audioName].source.isPlaying;
    }

    public void PlayMusic(string audioName)
    {
        // Music loops and, unlike PlayEffect, plays without checking IsSystemSoundMuted.
        dicSources[audioName].source.loop = true;
        dicSources[audioName].source.Play();
    }

    public void PlayEffect(string audioName, bool looping=false)
    {
        // Effects are dropped silently while muted. ForcePlayEffect skips this check.
        if (IsSystemSoundMuted)
        {
            return;
        }

        ForcePlayEffect(audioName, looping);
    }

    // This should not be used unless forced or necessary
    public void ForcePlayEffect(string audioName, bool looping = false, bool shouldRestartTime = false)
    {
        dicSources[audioName].source.loop = looping;
        dicSources[audioName].source.Play();
        if (shouldRestartTime)
        {
            dicSources[audioName].source.time = 0;
        }
    }

    public void FadeOut(string audioName)
    {
        if (!IsPlaying(audioName)) return;

        var source = dicSources[audioName].source;

        // Tweens the volume from its current value to 0 over one second, then stops the source and
        // sets volume back to 1 so the next play of this name is audible.
        DOTween.To(() => source.volume, val => source.volume = val, 0, 1)
               .SetEase(Ease.InOutSine)
               .OnComplete(() =>
               {
                   source.loop = false;
                   source.Stop();
                   source.volume = 1;
               });
    }

    public void PauseEffect(string audioName)
    {
        dicSources[audioName].source.Pause();
    }

    public void StopAudio(string audioName)
    {
        // Names that are unknown or not playing are ignored.
        if (!IsPlaying(audioName)) return;

        dicSources[audioName].source.loop = false;
        dicSources[audioName].source.Stop();
    }
}
