using UnityEngine;

public class TabPanel : MonoBehaviour {
	// Use this for initialization
	void Start () {
		// Registers this panel as the open tab so the first TabChanger click hides it. If several
		// panels start, the last Start wins.
		TabChanger.activeTab = this.GetComponent<UIPanel>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
}
