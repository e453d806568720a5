/*
 * Plays the intro: Start shows the intro panel, stops music, schedules IntroMusic after
 * IntroMusicDelay, and starts a timer that blacks out the screen after TimeTillFade and loads the
 * stronghold level. Taps come through Gesture; a first tap shows a skip button for three seconds,
 * and a second tap inside that window skips straight to the fade.
 */
using System.Collections;
using UnityEngine;

public class IntroScreen : MonoBehaviour
{
	public float TimeTillFade = 30f;

	public float IntroMusicDelay;

	public AudioSource IntroMusic;

	private bool CanSkip;

	public IntroScreen()
	{
	}

	private void Awake()
	{
		this.RegisterForEvents();
	}

	private IEnumerator DelaydMusic()
	{
		yield return new WaitForSeconds(this.IntroMusicDelay);
		this.IntroMusic.Play();
	}

	private IEnumerator FadeTimer(bool pCanSkip)
	{
		// A skip bypasses the wait and blacks out at once.
		if (!pCanSkip)
		{
			yield return new WaitForSeconds(this.TimeTillFade);
		}
		GUIManager.Instance.ShowTutorialBlackScreen(true);
		yield return new WaitForSeconds(2.5f);
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		GameManager.Instance.LoadLevel("Stronghold_Var_01", LevelType.PLAYER_STRONGHOLD);
	}

	private void OnDestroy()
	{
		this.UnregisterForEvents();
		base.StopCoroutine(this.DelaydMusic());
		base.StopCoroutine(this.FadeTimer(false));
	}

	private void OnUserTap(Vector2 position)
	{
		if (!this.CanSkip)
		{
			GUIManager.Instance.ShowSkipButton();
			base.CancelInvoke();
			base.Invoke("ResetTap", 3f);
			this.CanSkip = true;
		}
		else
		{
			this.SkipCinematic();
		}
	}

	private void RegisterForEvents()
	{
		Gesture.onMouse1DownE += new Gesture.Mouse1DownHandler(this.OnUserTap);
	}

	private void ResetTap()
	{
		this.CanSkip = false;
	}

	private void SkipCinematic()
	{
		GUIManager.Instance.HideSkipButton();
		// Stopping all coroutines drops the delayed music and the running timer before the
		// skip-mode timer starts, so the level loads only once.
		base.StopAllCoroutines();
		base.StartCoroutine(this.FadeTimer(true));
		// Unregistering stops further taps from restarting the fade.
		this.UnregisterForEvents();
	}

	private void Start()
	{
		BlackScreen blackScreen = TutorialsManager.Instance.GetBlackScreen();
		if (blackScreen)
		{
			blackScreen.PleaseTweenOut();
		}
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.INTRO, true);
		GUIManager.Instance.HideLoadingScreen();
		TutorialsManager.Instance.DismissGuide(true);
		MusicManager.sharedInstance.StopMusic(true);
		if (this.IntroMusic != null)
		{
			base.StartCoroutine(this.DelaydMusic());
		}
		base.StartCoroutine(this.FadeTimer(false));
	}

	private void UnregisterForEvents()
	{
		Gesture.onMouse1DownE -= new Gesture.Mouse1DownHandler(this.OnUserTap);
	}
}
