/*
 * Shows a floating label that counts down in seconds to an attack, measured against network UTC
 * time. StartCountdown sets the end time and the world point, parents the object under the UI
 * anchor and starts the Countdown coroutine. The coroutine creates the label from a shared prefab,
 * moves it over the world point every frame, shows "0.0" for 0.2 seconds, then destroys the label.
 * Both loops stop early when RaidManager's destroy condition holds, and in that case the component
 * goes at once instead of after 15 seconds.
 */
using UnityEngine;
using System.Collections;

public class GUICountDown : MonoBehaviour {
	public void StartCountdown(float AttackTime, Vector3 WorldPosition ,  float Duration = 0.1f)
	{
		// A zero attack time returns before anything is set, so no label appears.
		if(Mathf.Approximately(AttackTime, 0.0f))
		{
			return;
		}
		
		EndTime = NetworkManager.GetCurrentUTCTime() + System.TimeSpan.FromSeconds(AttackTime);
		transform.parent = GUIManager.Instance.uiAnchor.transform;
		Pos3D = WorldPosition;
		StartCoroutine(Countdown());
	}
	
	private System.DateTime EndTime;
	/// <summary>
	/// Static, so all instances load the prefab once and then share it.
	/// </summary>
	private static Object CounterGuiPrefab;
	private Vector3 Pos3D = Vector3.zero;

	IEnumerator Countdown()
	{
		if( CounterGuiPrefab == null )
			CounterGuiPrefab = Resources.Load("GUI/Panels/LabelPanel");
		
		UnityEngine.GameObject go	= (GameObject) UnityEngine.Object.Instantiate(CounterGuiPrefab);
		go.transform.parent 		= transform.parent;
		go.transform.localScale 	= Vector3.one;
		
		UILabel label =	go.GetComponentInChildren<UILabel>();
		float timer = 0.2f;
		if( label != null )
		{
			while ( EndTime > NetworkManager.GetCurrentUTCTime() && !RaidManager.Instance.ConditionToSimulateDestroy(false) )
			{
				Vector3 positionOnScreen = ToolKit.GetPositionOnScreen(Pos3D);
				
				go.transform.localPosition = positionOnScreen;
				// Remaining milliseconds over 1000 with one decimal, so 2345 ms reads "2.3".
				label.text = ((float)(EndTime-NetworkManager.GetCurrentUTCTime()).TotalMilliseconds/1000).ToString("#0.0");
				yield return null;
			}
			Vector3 positionScreen = ToolKit.GetPositionOnScreen(Pos3D);
			go.transform.localPosition = positionScreen;
			label.text = "0.0";
			while ( timer > 0 && !RaidManager.Instance.ConditionToSimulateDestroy(false) )
			{
				go.transform.localPosition = ToolKit.GetPositionOnScreen(Pos3D);
				timer -= Time.deltaTime;
				yield return null;
			}
		}
		
		Destroy(go );
		// Removes only this component, not its GameObject.
		if( RaidManager.Instance.ConditionToSimulateDestroy(false) )
			Destroy( this );
		else
			Destroy( this , 15f );
	}
}
