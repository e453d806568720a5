/*
 * On click, closes the parent radial menu and opens the selected building's panel at the
 * configured tab. While the info button is disabled, a busy-upgrading message is shown instead.
 */
using UnityEngine;

public class OpenBuildingInfo : MonoBehaviour {

	bool enabledInfoButton = true;

	/// <summary>
	/// Passed unchanged to OpenBuildingPanel.
	/// </summary>
	public int tab = -1;

	public void EnableInfoButton(bool newValue) {
		enabledInfoButton = newValue;
	}

	void OnClick()
    {
        if (transform == null || transform.parent == null)
            return;

		if (!enabledInfoButton) {
			string text = Language.Get("GENERIC_BUSY_UPGRADING", "Sheet1");
			GUIManager.Instance.ShowImportantMessage(text);
			return;
		}

        RadialMenu menu = transform.parent.GetComponent<RadialMenu>();
        if (menu)
        {
            if (menu.SelectedBuilding)
            {
                menu.Close();
                menu.SelectedBuilding.OpenBuildingPanel(tab);
            }
        }
    }
}
