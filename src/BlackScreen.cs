/*
 * A full-screen fade that removes itself. On level load when AutoFadeOut is set, or when
 * PleaseTweenOut is called, it tweens alpha from 1 to 0 over one second and then destroys its
 * object. It registers with the tutorials manager in Start; on destroy it unregisters and unhooks
 * the level-load event.
 */
using UnityEngine;

public class BlackScreen : MonoBehaviour
{
	public TweenAlpha tween;
	public bool AutoFadeOut;
	
	EventDelegate _outFinish;
	
	bool IsFadingOut;

	void Awake()
	{
		GameManager.OnLevelLoaded += LevelLoaded;
		_outFinish = new EventDelegate(this,"TweenedOut");
	}

	void Start()
	{
		if(TutorialsManager.Instance != null)
		{
			TutorialsManager.Instance.SetBlackScreen(this);
		}
	}

	void OnDestroy()
	{
		GameManager.OnLevelLoaded -= LevelLoaded;
		if(TutorialsManager.Instance != null)
		{
			TutorialsManager.Instance.SetBlackScreen(null);
		}
	}

	public void LevelLoaded(LevelData level)
	{
		if((gameObject != null)
		   && (AutoFadeOut))
		{
			PleaseTweenOut();
		}
	}
	
	public void PleaseTweenOut()
	{
		// Stops a second call from restarting the tween and scheduling another destroy.
		if ( IsFadingOut )
		{
			return;
		}
		IsFadingOut = true;
		
		if ( tween != null )
		{
			tween.duration = 1.0f;
			tween.delay = 0f;
			tween.from = 1.0f;
			tween.to = 0.0f;
			tween.style = UITweener.Style.Once;
			tween.ResetToBeginning();
			tween.enabled = true;
			tween.PlayForward();
			
			if( tween.onFinished != null )
			{
				// The Contains check keeps the finish callback from being added twice to a tween
				// that is reused.
				if ( !tween.onFinished.Contains(_outFinish) )
				{
					tween.onFinished.Add(_outFinish);
				}
			}
			
			// A timed destroy at 1.5 s runs alongside the TweenedOut callback for the one-second
			// tween.
			GameObject.Destroy(gameObject, 1.5f);
		}
		else
		{
			GameObject.Destroy(gameObject);
		}
	}
	
	public void TweenedOut()
	{
		if ( gameObject != null )
		{
			GameObject.Destroy(gameObject);
		}
	}
}
