using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Persistent sound-effect player. Effects are clips under Resources/SFX, named with or without the
/// "SFX/" prefix, and play on a small pool of AudioSources on this object. The names of all effects
/// come from an AudioDataContainer on the same object, which lets callers pick random variants by
/// prefix.
/// </summary>
public class AudioManager : MonoBehaviour
{
	private const string SfxFolder = "SFX/";

	private static AudioManager instance;

	public AudioDataContainer audioData;

	[Range(0f, 1f)]
	public float sfxVolume = 1f;

	private readonly List<AudioSource> sources = new List<AudioSource>();

	private readonly Dictionary<AudioSource, string> playingNames = new Dictionary<AudioSource, string>();

	private readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

	private readonly HashSet<string> missingClips = new HashSet<string>();

	private bool mute;

	/// <summary>
	/// The manager in the scene; when there is none, one is made on a new object, the way
	/// EventManager does it. Nothing is made while the application quits.
	/// </summary>
	public static AudioManager sharedInstance
	{
		get
		{
			if (instance == null && !GameManager.ApplicationIsQuitting)
			{
				AudioManager found = UnityEngine.Object.FindObjectOfType<AudioManager>();
				if (found == null)
				{
					found = new GameObject("AudioManager").AddComponent<AudioManager>();
				}
				instance = found;
			}
			return instance;
		}
	}

	/// <summary>
	/// Silences every effect, the playing ones included, until cleared again.
	/// </summary>
	public bool muteAllSound
	{
		get
		{
			return mute;
		}
		set
		{
			mute = value;
			for (int i = 0; i < sources.Count; i++)
			{
				if (sources[i] != null)
				{
					sources[i].mute = value;
				}
			}
		}
	}

	private void Awake()
	{
		if (instance != null && instance != this)
		{
			Destroy(gameObject);
			return;
		}
		instance = this;
		ToolKit.DontDestroyOnLoad(gameObject);
		if (audioData == null)
		{
			audioData = GetComponent<AudioDataContainer>();
		}
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void PlaySound(string soundName)
	{
		Play(soundName, SoundInterruptType.DontCare, false, 1f);
	}

	/// <summary>
	/// pausable: the sound stops with AudioListener.pause (game world sounds); otherwise it keeps
	/// playing through a pause (menu sounds).
	/// </summary>
	public void PlaySound(string soundName, bool pausable)
	{
		Play(soundName, SoundInterruptType.DontCare, pausable, 1f);
	}

	public void PlaySound(string soundName, SoundInterruptType interruptType, bool pausable)
	{
		Play(soundName, interruptType, pausable, 1f);
	}

	/// <summary>
	/// Plays the sound in 3D at the emitter's position, fading out between minDistance and
	/// maxDistance.
	/// </summary>
	public void PlaySound(string soundName, GameObject emitter, AudioRolloffMode rolloffMode, float minDistance, float maxDistance)
	{
		AudioSource source = Play(soundName, SoundInterruptType.DontCare, true, 1f);
		if (source == null)
		{
			return;
		}
		if (emitter != null)
		{
			source.transform.position = emitter.transform.position;
		}
		source.spatialBlend = 1f;
		source.rolloffMode = rolloffMode;
		source.minDistance = minDistance;
		source.maxDistance = maxDistance;
	}

	public void playSfx(string soundName, SoundInterruptType interruptType)
	{
		Play(soundName, interruptType, true, 1f);
	}

	public void playSfx(string soundName, float volume = 1f, SoundInterruptType interruptType = SoundInterruptType.DontCare)
	{
		Play(soundName, interruptType, true, volume);
	}

	/// <summary>
	/// Fills names with every known effect whose name starts with prefix (with or without the
	/// "SFX/" part), for example the numbered variants of one sound.
	/// </summary>
	public void GetAudioClipNames(string prefix, ref List<string> names)
	{
		if (names == null)
		{
			names = new List<string>();
		}
		if (audioData == null || audioData.AllAudioResources == null || string.IsNullOrEmpty(prefix))
		{
			return;
		}
		string path = ToPath(prefix);
		for (int i = 0; i < audioData.AllAudioResources.Count; i++)
		{
			string resource = audioData.AllAudioResources[i];
			if (!string.IsNullOrEmpty(resource) && ToPath(resource).StartsWith(path, System.StringComparison.Ordinal))
			{
				names.Add(resource);
			}
		}
	}

	private static string ToPath(string soundName)
	{
		return soundName.StartsWith(SfxFolder, System.StringComparison.Ordinal) ? soundName : SfxFolder + soundName;
	}

	private AudioClip GetClip(string path)
	{
		AudioClip clip;
		if (clips.TryGetValue(path, out clip) && clip != null)
		{
			return clip;
		}
		clip = Resources.Load(path) as AudioClip;
		if (clip == null)
		{
			// Reported once per name, so a missing effect in a loop does not flood the log.
			if (missingClips.Add(path))
			{
				Debug.LogWarning("AudioManager: no sound at Resources/" + path);
			}
			return null;
		}
		clips[path] = clip;
		return clip;
	}

	private bool IsPlaying(AudioSource source)
	{
		return source != null && source.isPlaying;
	}

	private void StopWhere(string path, bool samePath)
	{
		for (int i = 0; i < sources.Count; i++)
		{
			AudioSource source = sources[i];
			string playing;
			if (IsPlaying(source) && playingNames.TryGetValue(source, out playing) && (playing == path) == samePath)
			{
				source.Stop();
			}
		}
	}

	private bool AnyPlaying(string path)
	{
		for (int i = 0; i < sources.Count; i++)
		{
			string playing;
			if (IsPlaying(sources[i]) && playingNames.TryGetValue(sources[i], out playing) && playing == path)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A free source from the pool (one that is not playing), or a new one on a child object.
	/// </summary>
	private AudioSource FreeSource()
	{
		for (int i = sources.Count - 1; i >= 0; i--)
		{
			if (sources[i] == null)
			{
				sources.RemoveAt(i);
				continue;
			}
			if (!sources[i].isPlaying)
			{
				return sources[i];
			}
		}
		GameObject child = new GameObject("SfxSource");
		child.transform.parent = transform;
		AudioSource source = child.AddComponent<AudioSource>();
		source.playOnAwake = false;
		sources.Add(source);
		return source;
	}

	/// <summary>
	/// Interrupt stops the same sound before playing it again; DontInterrupt skips the sound while
	/// it is still playing; DontInterruptButInterruptOthers skips it likewise, and otherwise stops
	/// every other effect first. Returns the source used, or null when nothing was started.
	/// </summary>
	private AudioSource Play(string soundName, SoundInterruptType interruptType, bool pausable, float volume)
	{
		if (string.IsNullOrEmpty(soundName))
		{
			return null;
		}
		string path = ToPath(soundName);
		switch (interruptType)
		{
			case SoundInterruptType.Interrupt:
				StopWhere(path, true);
				break;
			case SoundInterruptType.DontInterrupt:
				if (AnyPlaying(path))
				{
					return null;
				}
				break;
			case SoundInterruptType.DontInterruptButInterruptOthers:
				if (AnyPlaying(path))
				{
					return null;
				}
				StopWhere(path, false);
				break;
		}
		AudioClip clip = GetClip(path);
		if (clip == null)
		{
			return null;
		}
		AudioSource source = FreeSource();
		source.transform.localPosition = Vector3.zero;
		source.spatialBlend = 0f;
		source.clip = clip;
		source.loop = false;
		source.volume = sfxVolume * volume;
		source.mute = mute;
		source.ignoreListenerPause = !pausable;
		playingNames[source] = path;
		source.Play();
		return source;
	}
}
