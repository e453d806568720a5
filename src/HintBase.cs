/// <summary>
/// A small hint that runs beside the tutorials: TutorialsManager starts it once IsReadyToStart
/// holds, calls Run every frame while it is running, passes on the clicks on hint elements, and
/// drops it (saved as done) once IsComplete holds. OnComplete runs once, when the completion is
/// first seen.
/// </summary>
public abstract class HintBase
{
	protected bool isComplete;

	private bool isRunning;

	private bool completionHandled;

	public bool IsRunning
	{
		get { return isRunning; }
	}

	public bool IsComplete
	{
		get
		{
			if (isComplete && !completionHandled)
			{
				completionHandled = true;
				OnComplete();
			}
			return isComplete;
		}
		protected set { isComplete = value; }
	}

	public abstract TutorialsManager.Hint GetHintType();

	public virtual bool IsReadyToStart()
	{
		return false;
	}

	public virtual void Start()
	{
		isRunning = true;
	}

	public virtual void Run()
	{
	}

	public virtual void OnHintClicked(TutorialsManager.Hint hint)
	{
	}

	public virtual void OnComplete()
	{
	}
}
