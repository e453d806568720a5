using UnityEngine;

/// <summary>
/// 공성 중간 퇴각 버튼 백버튼 기능
/// </summary>
public class AndroidBackRetreat : MonoBehaviour
{
	public FinishRaid buttonScript;

	void OnEnable()
	{
		if (!buttonScript)
		{
			buttonScript = GetComponent<FinishRaid>();
		}

		// Screen-level back event, so a back press mid-raid goes to FinishRaid.AndroidBack.
		GUIManager.onBackDefault += Close;
	}

	void OnDisable()
	{
		GUIManager.onBackDefault -= Close;
	}
	
	void Close()
	{
		if (buttonScript)
		{
			buttonScript.AndroidBack();
		}
	}
}
