using UnityEngine;

/// <summary>
/// One day on the daily card game's timeline: its number, a mark once the day has been played,
/// the highlight on the day in focus and, on days 3, 6, 9, 12 and 15, the building reward icon.
/// Days before the first one show nothing.
/// </summary>
public class TimelineBarSlot : MonoBehaviour
{
	public UILabel dayLabel;

	public UISprite background;

	public GameObject playedMark;

	public GameObject rewardIcon;

	public Color normalColor = Color.white;

	public Color highlightColor = Color.yellow;

	/// <param name="day">The day this slot shows.</param>
	/// <param name="playedDay">The last day played; it and the days before it are marked.</param>
	/// <param name="focusedDay">The day highlighted, today or the next draw's day.</param>
	public void Init(int day, int playedDay, int focusedDay)
	{
		bool shown = day > 0;
		if (dayLabel)
		{
			NGUITools.SetActive(dayLabel.cachedGameObject, shown);
			dayLabel.text = shown ? day.ToString() : string.Empty;
			dayLabel.color = day == focusedDay ? highlightColor : normalColor;
		}
		if (background)
		{
			background.color = day == focusedDay ? highlightColor : normalColor;
		}
		if (playedMark)
		{
			NGUITools.SetActive(playedMark, shown && day <= playedDay);
		}
		if (rewardIcon)
		{
			NGUITools.SetActive(rewardIcon, shown && day < 16 && day % 3 == 0);
		}
	}
}
