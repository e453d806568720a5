// Stand-in for the Unity engine: audio. No sound is played; sources keep their values and are
// "playing" for the clip's length (a clip made here has no samples, so its length is 0).
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public bool isReadyToPlay => true;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public AudioClipLoadType loadType => AudioClipLoadType.DecompressOnLoad;
        public bool preloadAudioData => true;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip c = new AudioClip { samples = lengthSamples, channels = channels, frequency = frequency };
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

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
            => Create(name, lengthSamples, channels, frequency, stream);

        public bool LoadAudioData() => true;
        public bool UnloadAudioData() => true;
        public bool GetData(float[] data, int offsetSamples) => true;
        public bool SetData(float[] data, int offsetSamples) => true;
    }

    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public enum AudioClipLoadType { DecompressOnLoad, CompressedInMemory, Streaming }
    public enum AudioType { UNKNOWN, ACC, AIFF, IT = 10, MOD = 12, MPEG, OGGVORBIS, S3M = 17, WAV = 20, XM, XMA, VAG, AUDIOQUEUE }
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AudioVelocityUpdateMode { Auto, Fixed, Dynamic }

    public sealed class AudioSource : Behaviour
    {
        float m_StartedAt = -1f;
        bool m_Paused;
        float m_PausedTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float panStereo { get; set; }
        [Obsolete("AudioSource.pan is no longer supported. Use AudioSource.panStereo instead.")]
        public float pan { get => panStereo; set => panStereo = value; }
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool ignoreListenerPause { get; set; }
        public float reverbZoneMix { get; set; } = 1f;
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }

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

        public float time
        {
            get
            {
                if (m_StartedAt < 0f) return 0f;
                float t = (m_Paused ? m_PausedTime : Time.unscaledTime - m_StartedAt) * Math.Abs(pitch);
                float len = ClipLength;
                if (len <= 0f) return 0f;
                return loop ? t % len : Math.Min(t, len);
            }
            set { if (m_StartedAt >= 0f) m_StartedAt = Time.unscaledTime - value / Math.Max(0.01f, Math.Abs(pitch)); }
        }

        public int timeSamples
        {
            get => clip != null ? (int)(time * clip.frequency) : 0;
            set { if (clip != null) time = (float)value / clip.frequency; }
        }

        public void Play() { m_StartedAt = Time.unscaledTime; m_Paused = false; }
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) => Play();
        public void PlayScheduled(double time) => Play();
        public void Stop() { m_StartedAt = -1f; m_Paused = false; }
        public void Pause()
        {
            if (m_StartedAt < 0f || m_Paused) return;
            m_PausedTime = Time.unscaledTime - m_StartedAt;
            m_Paused = true;
        }
        public void UnPause()
        {
            if (!m_Paused) return;
            m_StartedAt = Time.unscaledTime - m_PausedTime;
            m_Paused = false;
        }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
        public void GetOutputData(float[] samples, int channel) { if (samples != null) Array.Clear(samples, 0, samples.Length); }
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { if (samples != null) Array.Clear(samples, 0, samples.Length); }

        internal override void OnActivationChanged(bool active)
        {
            if (!active) Stop();
        }

        internal override void OnAddedToGameObject()
        {
            if (playOnAwake && clip != null && m_Enabled && m_GameObject.activeInHierarchy) Play();
        }
    }

    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public sealed class AudioListener : Behaviour
    {
        static float s_Volume = 1f;
        public static float volume { get => s_Volume; set => s_Volume = value; }
        public static bool pause { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        public static void GetOutputData(float[] samples, int channel) { if (samples != null) Array.Clear(samples, 0, samples.Length); }
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) { if (samples != null) Array.Clear(samples, 0, samples.Length); }
    }
}
