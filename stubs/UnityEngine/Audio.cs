// Stand-in for Unity's audio (UnityEngine, UnityEngine.Audio): plain state, no sound is made.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1, pitch = 1;
        public AudioMixerGroup outputAudioMixerGroup;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop here; Unity clears it when a non-looping clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        public List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => groups.Where(g => g.name.StartsWith(subPath ?? "")).ToArray();
    }

    public class AudioMixerGroup : Object { }
}
