using UnityEngine;


public class ButtonCancel : MonoBehaviour
{
	public GameObject target;		// this button will be sent to the "target" game object
	public int index;

	void OnClick()
	{
		// SendMessage passes index to every "Cancel" method on the target; with no target the
		// click does nothing.
		if (this.target != null)
			this.target.SendMessage( "Cancel", this.index );
	}
}
