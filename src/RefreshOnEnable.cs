/*
 * Asks the parent tribe panel to refresh for this object each time the object is enabled.
 */
using UnityEngine;

public class RefreshOnEnable : MonoBehaviour
{
	public BaseTribePanel ParentPanel;

	private void OnEnable()
	{
		if ((bool)this.ParentPanel)
		{
			this.ParentPanel.OnRefresh(base.gameObject);
		}
	}
}
