/*
 * Turns presses on a production card into EnqueueProduct calls. A quick tap adds one, while
 * holding adds one after longTapDuration and then repeats every addTime. Dragging suspends all of
 * this until the drag ends.
 */
using UnityEngine;

public class LongPress : MonoBehaviour
{
	public eCardName cardName;

	public ProductionScreen productionScreen;

	public BattleCardButton.ButtonStatus status;

	/// <summary>
	/// Starts at float max so no elapsed-time check can pass before a press records a real time.
	/// </summary>
	private float pressTime = 3.40282347E+38f;

	public static float shortTapDuration = 0.2f;

	public static float longTapDuration = 0.4f;

	public static float addTime = 0.05f;

	private void OnDragStart()
	{
		this.status = BattleCardButton.ButtonStatus.Dragging;
	}

	private void OnDragEnd()
	{
		this.ResetStatus();
	}

	protected void OnPress(bool pressed)
	{
		if (this.status == BattleCardButton.ButtonStatus.Dragging)
		{
			return;
		}
		if (pressed)
		{
			if (this.status == BattleCardButton.ButtonStatus.Idle)
			{
				this.pressTime = UnityEngine.Time.realtimeSinceStartup;
				this.status = BattleCardButton.ButtonStatus.Pressed;
			}
		}
		else
		{
			// A release counts as a tap only within shortTapDuration: released at 0.15 s enqueues
			// one, at 0.3 s nothing, and a release after Held adds nothing more.
			if (this.status == BattleCardButton.ButtonStatus.Pressed && UnityEngine.Time.realtimeSinceStartup < this.pressTime + LongPress.shortTapDuration)
			{
				this.productionScreen.EnqueueProduct(this.cardName);
			}
			this.ResetStatus();
		}
	}

	private void ResetStatus()
	{
		this.status = BattleCardButton.ButtonStatus.Idle;
	}

	private void Update()
	{
		if (this.status == BattleCardButton.ButtonStatus.Idle)
		{
			return;
		}
		if (this.status == BattleCardButton.ButtonStatus.Pressed)
		{
			if (UnityEngine.Time.realtimeSinceStartup > this.pressTime + LongPress.longTapDuration)
			{
				this.productionScreen.EnqueueProduct(this.cardName);
				this.pressTime = UnityEngine.Time.realtimeSinceStartup;
				// Held restarts the clock, so later repeats are spaced at least addTime apart, at
				// most one per frame.
				this.status = BattleCardButton.ButtonStatus.Held;
			}
		}
		else if (this.status == BattleCardButton.ButtonStatus.Held && UnityEngine.Time.realtimeSinceStartup > this.pressTime + LongPress.addTime)
		{
			this.productionScreen.EnqueueProduct(this.cardName);
			this.pressTime = UnityEngine.Time.realtimeSinceStartup;
		}
	}
}
