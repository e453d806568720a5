/*
 * Drives a raid camp mission button: a click queues the mission when idle, while in progress the
 * first click shows a confirm prompt and the second cancels through the parent
 * RaidCampMissionItem's panel. InProgress switches the sprite and label between the cancel and
 * work looks.
 */
using UnityEngine;

public class StartRaidCampMission : MonoBehaviour
{
	public UIButton button;
	public UISprite buttonSprite;
	public UILabel buttonText;
	
	bool _inprogress;
	
	public bool InProgress
	{
		get { return _inprogress; }
		set { 
			_inprogress = value; 
			
			if(buttonSprite)
				buttonSprite.spriteName = value ? "upgrade_button_red" : "upgrade_button";

			if(buttonText)
				buttonText.text = value ? Language.Get("UI_CANCEL") : Language.Get("UI_WORK");
		
			UpdateText(buttonText.text);
		}
	}

	public void SetEnabled(bool value)
	{
		if(button)
		{
			button.isEnabled = value;
			button.UpdateColor(false);
		}
	}

	/// <summary>
	/// Set by the first click while in progress; only a later click with it set performs the cancel
	/// and clears it.
	/// </summary>
	bool confirm = false;
	void OnClick()
	{
			if (InProgress) {
				if (confirm) {
					if (buttonText) 
					{
						buttonText.text = Language.Get ("UI_WORK");
						UpdateText(buttonText.text);
					}
					// Call cancel mission
					RaidCampMissionItem item = NGUITools.FindInParents<RaidCampMissionItem> (gameObject);
					if(item != null) {
						if(item.parentPanel != null) {
							// Call cancel with item
							item.parentPanel.cancelMission(item.missionId, item);
						}
					}
				
					if(buttonSprite) 
					{
						buttonSprite.spriteName = "upgrade_button";
					}
				
					confirm = false;
				}
				else 
				{
					if (buttonText){
						buttonText.text = Language.Get ("UI_CONFIRM");
						UpdateText(buttonText.text);
					}
					confirm = true;
				}
			}
			else 
			{
				// Nothing is queued when the button has no RaidCampMissionItem parent or that item
				// has no parentPanel.
				RaidCampMissionItem item = NGUITools.FindInParents<RaidCampMissionItem> (gameObject);
				// Call start mission
				if(item != null) {
					if(item.parentPanel != null) {
						// Call start with item
						item.parentPanel.queueMission(item.missionId, item);
					}
				}
			}
	}

	void UpdateText(string text)
	{
		// Copies the text now shown into the label's LabelLanguageChanger findText, when the label
		// has one.
		LabelLanguageChanger labelLangChanger = buttonText.GetComponent<LabelLanguageChanger>();
		if(labelLangChanger)
			labelLangChanger.findText = text;
	}
}
