// Stand-in for Unity's audio: UnityEngine.AudioSource, AudioClip and UnityEngine.Audio.AudioMixer,
// AudioMixerGroup. Nothing is heard: a play writes one Debug.Log line naming the clip, and a source
// counts as playing on the simulated clock until its clip's length has passed (or while it loops).
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float m_Length = 1f;

        /// <summary>Length in seconds; a placeholder clip lasts one second.</summary>
        public float length { get { return m_Length; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_Length = frequency > 0 ? (float)lengthSamples / frequency : 0f;
            return clip;
        }

        public bool LoadAudioData() { return true; }
        public bool UnloadAudioData() { return true; }
    }

    public class AudioSource : Behaviour
    {
        private bool playing;
        private float startTime;
        private float pausedAt;
        private float oneShotsEnd;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool mute { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        private static float Now { get { return Time.realtimeSinceStartup; } }

        private float Rate { get { return pitch > 0.01f ? pitch : 0.01f; } }

        private bool Active { get { return enabled && gameObject != null && gameObject.activeInHierarchy; } }

        public bool isPlaying
        {
            get
            {
                if (!Active)
                {
                    return false;
                }
                bool main = playing && clip != null && (loop || (Now - startTime) * Rate < clip.length);
                return main || Now < oneShotsEnd;
            }
        }

        /// <summary>Play position in seconds within the clip; set before Play, it is where the play starts.</summary>
        public float time
        {
            get
            {
                if (!playing || clip == null)
                {
                    return pausedAt;
                }
                float t = (Now - startTime) * Rate;
                return loop && clip.length > 0f ? t % clip.length : Mathf.Min(t, clip.length);
            }
            set
            {
                pausedAt = value;
                startTime = Now - value / Rate;
            }
        }

        public void Play()
        {
            if (!Active)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (clip == null)
            {
                return;
            }
            playing = true;
            startTime = Now - pausedAt / Rate;
            Log(clip);
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                Debug.LogError("PlayOneShot was called with a null AudioClip.");
                return;
            }
            if (!Active)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            oneShotsEnd = Mathf.Max(oneShotsEnd, Now + clip.length / Rate);
            Log(clip);
        }

        internal override void OnEngineAwake()
        {
            if (playOnAwake && clip != null)
            {
                Play();
            }
        }

        /// <summary>
        /// One log line a play; a play on a muted mixer group is silent and writes none.
        /// </summary>
        private void Log(AudioClip played)
        {
            if (outputAudioMixerGroup == null || !outputAudioMixerGroup.IsSilent)
            {
                Debug.Log("audio: play " + played.name + " on " + gameObject.name);
            }
        }

        public void Stop()
        {
            playing = false;
            pausedAt = 0f;
            oneShotsEnd = 0f;
        }

        public void Pause()
        {
            if (playing)
            {
                pausedAt = time;
                playing = false;
            }
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Keeps the values of its exposed parameters; a parameter never set reads as missing.</summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return parameters.TryGetValue(name, out value);
        }

        public bool ClearFloat(string name)
        {
            return parameters.Remove(name);
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixerGroup()
        {
        }

        public AudioMixerGroup(AudioMixer audioMixer, string name, string volumeParameter = null)
        {
            this.audioMixer = audioMixer;
            this.name = name;
            this.volumeParameter = volumeParameter;
        }

        public AudioMixer audioMixer { get; private set; }

        /// <summary>
        /// The mixer's exposed parameter that sets this group's volume, as the mixer asset ties it.
        /// </summary>
        public string volumeParameter { get; private set; }

        /// <summary>
        /// Whether the group's volume stands at the mixer's floor (-80 dB): what plays on it is silent.
        /// </summary>
        internal bool IsSilent
        {
            get
            {
                float volume;
                return audioMixer != null && volumeParameter != null && audioMixer.GetFloat(volumeParameter, out volume) && volume <= -80f;
            }
        }
    }
}
