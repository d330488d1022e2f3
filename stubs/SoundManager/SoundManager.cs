// Stand-in for the SoundManager audio plug-in (global): plain AudioSource objects, volumes per channel, fades over unscaled time.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class SoundManager : MonoBehaviour
{
    public delegate void SongCallBack();

    class Entry
    {
        public AudioSource Source;
        public string Channel;
        public float Volume;
        public Coroutine Fade;
    }

    static SoundManager _instance;
    static readonly Dictionary<string, float> tagVolumes = new Dictionary<string, float>();
    static readonly Dictionary<string, string[]> groups = new Dictionary<string, string[]>();
    static float musicVolume = 1f;
    readonly List<Entry> entries = new List<Entry>();
    Entry music;

    public static SoundManager Instance
    {
        get
        {
            if (_instance == null) _instance = FindObjectOfType<SoundManager>();
            if (_instance == null) _instance = new GameObject("SoundManager").AddComponent<SoundManager>();
            return _instance;
        }
    }

    internal static void StandInReset()
    {
        _instance = null;
        tagVolumes.Clear();
        groups.Clear();
        musicVolume = 1f;
    }

    void Awake() => DontDestroyOnLoad(gameObject);

    public static void SetGroup(string groupName, params string[] clipNames) => groups[groupName] = clipNames;

    /// <summary>
    /// Gives a new clip carrying only the name instead of loading the clip's audio, as the plug-in
    /// does.
    /// </summary>
    public static AudioClip Load(string clipName) => new AudioClip { name = clipName };

    public static AudioClip LoadFromGroup(string groupName) =>
        groups.TryGetValue(groupName, out var clips) && clips.Length > 0 ? Load(clips[Random.Range(0, clips.Length)]) : null;

    public static AudioSource PlaySFX(string audioGroup, string channel, string clipName, bool loop = false, float delay = 0f,
        float volume = float.MaxValue, float pitch = float.MaxValue, Vector3 location = default, SongCallBack runOnEndFunction = null) =>
        PlaySFX(audioGroup, channel, Load(clipName), loop, delay, volume, pitch, location, runOnEndFunction);

    /// <summary>
    /// delay and runOnEndFunction are ignored, so playback starts at once and no callback runs when
    /// the clip ends, unlike the plug-in.
    /// </summary>
    public static AudioSource PlaySFX(string audioGroup, string channel, AudioClip clip, bool loop = false, float delay = 0f,
        float volume = float.MaxValue, float pitch = float.MaxValue, Vector3 location = default, SongCallBack runOnEndFunction = null)
    {
        var source = Instance.CreateSource(clip, channel, volume == float.MaxValue ? 1f : volume, loop);
        source.transform.position = location;
        source.pitch = pitch == float.MaxValue ? 1f : pitch;
        var mixer = Resources.Load("GameAudioMixer") as AudioMixer;
        var mixerGroups = mixer != null ? mixer.FindMatchingGroups(audioGroup) : null;
        if (mixerGroups != null && mixerGroups.Length > 0) source.outputAudioMixerGroup = mixerGroups[0];
        source.Play();
        return source;
    }

    public static AudioSource PlayMusic(string clipName)
    {
        var m = Instance;
        if (m.music != null && m.music.Source != null) m.music.Source.Stop();
        var source = m.CreateSource(Load(clipName), null, 1f, true);
        m.music = m.Find(source);
        source.Play();
        return source;
    }

    public static AudioSource GetCurrentAudioSource() => Instance.music?.Source;

    public static void StopMusic()
    {
        var source = GetCurrentAudioSource();
        if (source != null) source.Stop();
    }

    public void SetVolumeTag(string tag, float volume)
    {
        tagVolumes[tag] = volume;
        foreach (var e in entries)
            if (e.Channel == tag && e.Source != null) e.Source.volume = Target(e);
    }

    public static void SetVolumeMusic(float volume)
    {
        musicVolume = volume;
        var m = Instance.music;
        if (m != null && m.Source != null) m.Source.volume = Target(m);
    }

    public static void CrossIn(float duration, AudioSource source, SongCallBack callback = null)
    {
        if (source == null) { callback?.Invoke(); return; }
        var e = Instance.Find(source);
        Instance.StartFade(e, 0f, Target(e), duration, callback);
    }

    public static void CrossOut(float duration, AudioSource source, SongCallBack callback)
    {
        if (source == null) { callback?.Invoke(); return; }
        Instance.StartFade(Instance.Find(source), source.volume, 0f, duration, callback);
    }

    public static void ResetSFXObject(GameObject sfxObject)
    {
        var e = Instance.Find(sfxObject.GetComponent<AudioSource>());
        Instance.StopFade(e);
        e.Source.volume = Target(e);
        e.Source.pitch = 1f;
    }

    public static void StopSFXObject(AudioSource source)
    {
        Instance.StopFade(Instance.Find(source));
        source.Stop();
        source.gameObject.SetActive(false);
    }

    public static void Stop()
    {
        foreach (var e in Instance.entries)
        {
            if (e.Source == null) continue;
            Instance.StopFade(e);
            e.Source.Stop();
        }
    }

    static float Target(Entry e) =>
        e.Volume * (e == _instance.music ? musicVolume : e.Channel != null && tagVolumes.TryGetValue(e.Channel, out var v) ? v : 1f);

    AudioSource CreateSource(AudioClip clip, string channel, float volume, bool loop)
    {
        var go = new GameObject("Sound " + (clip != null ? clip.name : ""));
        DontDestroyOnLoad(go);
        go.transform.SetParent(transform);
        var source = go.AddComponent<AudioSource>();
        source.clip = clip;
        source.loop = loop;
        var e = new Entry { Source = source, Channel = channel, Volume = volume };
        entries.RemoveAll(x => x.Source == null);
        entries.Add(e);
        source.volume = Target(e);
        return source;
    }

    Entry Find(AudioSource source)
    {
        var e = entries.Find(x => x.Source == source);
        if (e == null) entries.Add(e = new Entry { Source = source, Volume = source.volume });
        return e;
    }

    void StartFade(Entry e, float from, float to, float duration, SongCallBack callback)
    {
        StopFade(e);
        e.Fade = StartCoroutine(Fade(e, from, to, duration, callback));
    }

    void StopFade(Entry e)
    {
        if (e.Fade != null) StopCoroutine(e.Fade);
        e.Fade = null;
    }

    IEnumerator Fade(Entry e, float from, float to, float duration, SongCallBack callback)
    {
        for (float t = 0f; t < duration; t += Time.unscaledDeltaTime)
        {
            e.Source.volume = Mathf.Lerp(from, to, t / duration);
            yield return null;
            if (e.Source == null) yield break;
        }
        e.Source.volume = to;
        e.Fade = null;
        callback?.Invoke();
    }
}
