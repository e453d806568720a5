using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Persistent singleton that plays the menu clip directly and other tracks from the "music" asset
/// bundle.
/// </summary>
public class MusicManager : MonoBehaviour {

	private static MusicManager instance;

	[Header("Loading screen music")]
	public AudioClip m_MenuClip;
	[Header("Musics from the assetbundle")]
	public string m_StrongholdClip;
	public string m_AttackClip;
	public string m_NavalClip;
	public string m_IntroScreenClip;

	public static MusicManager sharedInstance
	{
		get{ return instance;}
	}

	private bool m_bMute = false;

	public static System.Action<bool> OnPhoneStateChanged;

	/// <summary>
	/// Volume cap; SetVolume may store a higher value but the AudioSource never plays above it.
	/// </summary>
	public static float MAX_MUSIC_VOLUME = 0.23f;
	
	private float m_fMusicVolume = MAX_MUSIC_VOLUME;
	private string m_sCurrentMusic = string.Empty;
	private bool m_bIsFading = false;
	
	private AudioClip m_clip;
	private string m_sClipPath;
	private AssetBundle m_bundleMusics;
	private AudioSource m_audio;

	private void Awake()
	{
		// A second copy, for example from reloading the first scene, destroys itself so only one
		// player survives.
		if(instance != null)
		{
			Destroy(gameObject);
			return;
		}
		
		instance = this;
		ToolKit.DontDestroyOnLoad(gameObject);
		
		m_audio = GetComponent<AudioSource>();

		Adverts.OnVideoAdvertOpened += DisableSound;
		Adverts.OnVideoAdvertClosed += EnableSound;
	}
	
	public bool IsMusicLoaded
	{
		// Caches the bundle on first successful lookup; the trailing check rejects an entry whose
		// bundle has already been unloaded.
		get{return m_bundleMusics || (AssetBundleRequest.allLoadedBundles.TryGetValue("music", out m_bundleMusics) && m_bundleMusics);}
	}
	
	void Start()
	{
		float musicvol = PlayerPrefs.GetFloat("music_volume", MAX_MUSIC_VOLUME);
		SetVolume(musicvol);
		// A saved volume of 0 or less starts the player muted.
		SetMute(musicvol <= 0.0f);
		
		OnPhoneStateChanged += OnPhoneState;

        PlayMenuMusic();
	}
	
	/// <summary>
	/// Fades the volume between 2 set levels.
	/// </summary>
	/// <returns>The volume.</returns>
	/// <param name="fStartVolume">F start volume.</param>
	/// <param name="fEndVolume">F end volume.</param>
	/// <param name="fDuration">F duration.</param>
	IEnumerator FadeVolume(float fStartVolume, float fEndVolume, float fDuration)
	{
		
		float StartTime = Time.unscaledTime;
		float elapsedTime = 0.0f;
		float t = 0.0f;
		float Volume = 0.0f;
		
		m_bIsFading = true;
		
		while (t < 1.0f)
		{
			elapsedTime = Time.unscaledTime - StartTime;
			t = elapsedTime/fDuration;
			// Interpolates from fEndVolume at t=0 to fStartVolume at t=1, so callers pass the
			// target first: FadeMusic(0, 0.23, 3) fades 0.23 down to 0.
			Volume = fStartVolume*t + fEndVolume*(1-t);
			SetVolume(Volume);
			yield return new WaitForEndOfFrame();
		}
		
		m_bIsFading = false;
	}
	
	void OnDestroy()
	{
		if(instance == this)
		{
			instance = null;
			OnPhoneStateChanged -= OnPhoneState;
			
			Adverts.OnVideoAdvertOpened -= DisableSound;
			Adverts.OnVideoAdvertClosed -= EnableSound;			
		}
	}
	
	/// <summary>
	/// Plays the action music.
	/// </summary>
	public void PlayActionMusic()
	{
		m_sClipPath = m_StrongholdClip;
		StartCoroutine("ActionLoop");
	}
	
	/// <summary>
	/// Plays the attack music.
	/// </summary>
	public void PlayAttackMusic()
	{
		m_sClipPath = m_AttackClip;
		StartCoroutine("ActionLoop");
	}

	/// <summary>
	/// Plays the menu music.
	/// </summary>
	public void PlayMenuMusic()
	{
		if(m_MenuClip == null)
			return;

		m_sCurrentMusic = string.Empty;
		PlayMusic(m_MenuClip);
	}
	
	/// <summary>
	/// Plays the naval music.
	/// </summary>
	public void PlayNavalMusic()
	{
		m_sClipPath = m_NavalClip;
		StartCoroutine("ActionLoop");
	}

	//! Added brewmaster's music after purchase NOW (must be launched after removing advert) *
	public void PlayIntroScreenMusic()
	{
		m_sClipPath = m_IntroScreenClip;
		StartCoroutine("ActionLoop");
	}

	/// <summary>
	/// Fades the music then start the coroutine.
	/// </summary>
	/// <param name="StartVolume">Start volume.</param>
	/// <param name="EndVolume">End volume.</param>
	/// <param name="Duration">Duration.</param>
	void FadeMusic(float StartVolume, float EndVolume, float Duration)
	{
		StartCoroutine(FadeVolume(StartVolume, EndVolume, Duration));
	}
	
	/// <summary>
	/// The main loop for playing the action music.
	/// </summary>
	IEnumerator ActionLoop()
	{
		if(MusicManager.sharedInstance == null)
			yield break; //instance dependancy

		// Requesting the track already playing does nothing.
		if(m_sCurrentMusic == m_sClipPath)
			yield break;
		
		float volumecheck = Mathf.Min(m_fMusicVolume, MAX_MUSIC_VOLUME);
		// Nothing is started while muted or at zero volume.
		if(volumecheck == 0.0f || m_bMute)
			yield break;

		//Wait for load
		while(!IsMusicLoaded)
			yield return new WaitForSeconds(0.02f);

		//IOS QUIT BUG (check bundle)
		if(m_bundleMusics == null)
			yield break;
		
		//fade out the old track
		float fVolumeBeforeFade = m_fMusicVolume;
		if(m_clip)
		{
			// Fade out from the current level to 0 over 3 seconds before switching.
			FadeMusic(0f, volumecheck, 3f);
		}
		
		//wait for any fades to finish
		while(m_bIsFading)
        {
			yield return new WaitForSeconds(0.02f);
        }
		
		if(!m_bMute)
			m_fMusicVolume = fVolumeBeforeFade;
		if(string.IsNullOrEmpty(m_sClipPath))
		{
			Debug.LogError("Can't start clip :" + m_sClipPath);
			yield break;
		}

		//get the new clip from the bundle
		AudioClip Clip = m_bundleMusics.LoadAsset<AudioClip>(m_sClipPath);
		if (Clip)
		{
			//Save values for checks
			m_sCurrentMusic = m_sClipPath;
			
			//play the new clip
			PlayMusic(Clip );
			
			//fade it up.
			FadeMusic(m_fMusicVolume, 0f, 1);
		}
		
		yield break;
	}
	
	private void PlayMusic(AudioClip Clip)
	{
		// The clip is skipped while muted or at zero volume.
		float volumecheck = Mathf.Min(m_fMusicVolume, MAX_MUSIC_VOLUME);

		if(volumecheck == 0f || m_bMute)
			return;

		//Already playing
		if(m_audio.clip == Clip && m_audio.isPlaying)
			return;

        //Unload old music from memory
        if (m_clip != null)
            Resources.UnloadAsset(m_clip);

        //Add as new music
        m_clip = Clip;
        
        //Play
		if(m_clip != null)
		{
			m_audio.clip = m_clip;
			m_audio.loop = true;
            m_audio.volume = volumecheck;
            m_audio.Play();
		}
	}

	/// <summary>
	/// Mutes the coroutine
	/// </summary>
	IEnumerator Mutable()
	{
		float fVolume = m_fMusicVolume;
		//wait for fade to finish
		while(m_bIsFading)
			yield return new WaitForSeconds(0.02f);

		//Kill main music coroutine
		StopCoroutine("ActionLoop");
		if(m_audio)
			m_audio.Stop();
		SetVolume(fVolume);

		// Clearing the current track lets the next Play call restart the same music.
		m_clip = null;
		m_sCurrentMusic = string.Empty;

		yield break;
	}
	
	public void StopMusic(bool fade = true)
	{
		if(fade)
			FadeMusic(0, m_fMusicVolume, 1);
		StartCoroutine(Mutable());
	}
	
	internal void SetVolume(float fVolume)
	{
		m_fMusicVolume = fVolume;

		if(m_audio)
			m_audio.volume = Mathf.Min(m_fMusicVolume, MAX_MUSIC_VOLUME);
	}
	
	[ContextMenu("Unmute")]
	public void EnableSound()
	{
		SetMute(false);
	}
	
	[ContextMenu("Mute")]
	public void DisableSound()
	{
		SetMute(true);
	}
	
	/// <summary>
	/// Unmuting always restores the cap, not the volume loaded from PlayerPrefs.
	/// </summary>
	internal void SetMute(bool bMute)
	{
		m_bMute = bMute;
		if(m_bMute)
		{
            SetVolume(0f);
		}
		else
		{
			SetVolume(MAX_MUSIC_VOLUME);
		}
	}
	
	private void OnPhoneState(bool state)
	{
		if(state)
		{
			DisableSound();
		}
		else
		{
			EnableSound();
		}
	}
}
