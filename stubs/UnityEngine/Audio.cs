// Stand-in for the Unity engine: audio. No sound is played; sources keep their values and are
// "playing" for the clip's length (a clip made here has no samples, so its length is 0).
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip c = new AudioClip();
            c.name = name;
            c.length = frequency > 0 ? (float)lengthSamples / frequency : 0f;
            return c;
        }

        /// <summary>A silent clip as long as the sound data says (a WAV header); empty for other data.</summary>
        internal static AudioClip FromAudioBytes(byte[] data)
        {
            if (data.Length < 44 || data[0] != 'R' || data[1] != 'I' || data[2] != 'F' || data[3] != 'F')
                return Create(string.Empty, 0, 1, 44100, false);
            int channels = Math.Max(1, (int)BitConverter.ToInt16(data, 22));
            int frequency = BitConverter.ToInt32(data, 24);
            int bytesPerSample = Math.Max(1, BitConverter.ToInt16(data, 34) / 8);
            int samples = BitConverter.ToInt32(data, 40) / (bytesPerSample * channels);
            return Create(string.Empty, samples, channels, frequency, false);
        }
    }

    public enum AudioRolloffMode { Linear = 1 }

    public sealed class AudioSource : Behaviour
    {
        float m_StartedAt = -1f;
        bool m_Paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool ignoreListenerPause { get; set; }

        float ClipLength => clip != null ? clip.length : 0f;

        public bool isPlaying
        {
            get
            {
                if (m_StartedAt < 0f || m_Paused) return false;
                if (loop) return clip != null;
                return Time.unscaledTime - m_StartedAt < ClipLength / Math.Max(0.01f, Math.Abs(pitch));
            }
        }

        public void Play() { m_StartedAt = Time.unscaledTime; m_Paused = false; }
        public void Stop() { m_StartedAt = -1f; m_Paused = false; }
        public void Pause()
        {
            if (m_StartedAt < 0f || m_Paused) return;
            m_Paused = true;
        }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        internal override void OnActivationChanged(bool active)
        {
            if (!active) Stop();
        }

        internal override void OnAddedToGameObject()
        {
            if (playOnAwake && clip != null && m_Enabled && m_GameObject.activeInHierarchy) Play();
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }
}
