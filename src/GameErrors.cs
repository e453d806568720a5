/*
 * Keeps one persistent error reporter: SetError stores the error, notifies any onErrorOccured
 * subscribers, then shows its localized text through GUIManager.
 */
using System;

using UnityEngine;

public class GameErrors : MonoBehaviour
{
	private static GameErrors instance = null;

	public static Action<eGameError> onErrorOccured;
	public eGameError LastError;

	public static GameErrors Instance
	{
		get
		{
			return instance;
		}
	}

	private void InitSingleton()
	{
		// check singleton
		if (instance != null)
		{
			UnityEngine.Object.Destroy(this.gameObject);
			return;
		}
		ToolKit.DontDestroyOnLoad(this.gameObject);
		instance = this;
	}

	private void Awake()
	{
		this.InitSingleton();
	}

	public void SetError(eGameError error)
	{
		this.LastError = error;

		if (onErrorOccured != null)
		{
			onErrorOccured(error);
		}

		var errText = this.GetErrorText(error);
		GUIManager.Instance.ShowImportantMessage(errText);
	}

	public eGameError GetLastError()
	{
		eGameError le = this.LastError;
		// Reading clears the stored error, so a second call returns ERROR_NONE until SetError runs
		// again.
		this.LastError = eGameError.ERROR_NONE;
		return le;
	}

	public string GetErrorText(eGameError er)
	{
		// The enum member's name is the lookup key in the "Errors" table.
		return Language.Get(er.ToString(), "Errors");
	}
}
