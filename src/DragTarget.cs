/// <summary>
/// A drop zone set to HEAL takes one dragged product item at a time while a production screen
/// exists, hides it, and queues its card by name. The callback then destroys the item on success,
/// or re-shows it with its tooltip on failure.
/// </summary>
public class DragTarget : UIDragDropContainer
{
	public enum Functionality{NONE,HEAL}
	public Functionality functionality;

	private ProductItem dragObj;

	protected override void Start()
	{
	}

	public void DropItem(ProductItem item)
	{
		// While a queued item awaits its callback, further drops are ignored.
		if (dragObj) return;

		if ( functionality == Functionality.HEAL && ProductionScreen.instance )
		{
			// visually hide the original item
			dragObj = item;
			if (dragObj)
			{
				dragObj.ResetPress();
				NGUITools.SetActive(dragObj.gameObject, false);
				ProductionScreen.instance.EnqueueProductClicked(dragObj.cardName, DropItemCallback);
			}
		}
	}

	void DropItemCallback(bool success)
	{
		if (!dragObj)
		{
			UnityEngine.Debug.LogError ("Current item is null" );
			return;
		}

		if (success)
		{
			Destroy(dragObj.gameObject);
			dragObj = null;
		}
		else
		{
			NGUITools.SetActive(dragObj.gameObject, true);
			dragObj.StartTooltip();
			dragObj = null;
		}
	}

}
