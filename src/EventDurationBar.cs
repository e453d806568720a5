/*
 * Shows how far the event spawn window has run, from GameManager's start and end UTC times, as a
 * filled sprite and a remaining-time label. Update waits until both times are set. It then does a
 * full refresh once more than ten seconds have accumulated, and a per-frame check only for the
 * first fill or once under ten minutes remain. The label changes only when a whole display unit
 * passes.
 */
using System;
using UnityEngine;

public class EventDurationBar : MonoBehaviour
{

    #region Public variables

    public UILabel Label;
    public UISprite Bar;

    #endregion

    #region Private variables

    DateTime startTime = DateTime.MaxValue;
    DateTime endTime = DateTime.MaxValue;

    #endregion

    #region Private variables

    bool initialized;
    /// <summary>
    /// Remaining time as of the last label write; comparing it to the current remaining time
    /// decides whether to rewrite the text.
    /// </summary>
    TimeSpan diffTime;

    /// <summary>
    /// Whether we need an initial update of the time.
    /// </summary>
    bool initialUpdate;
    
    /// <summary>
    /// Whether we need a minute/second barrier update.
    /// Used for updating the time text quickly if it needs to reflect a barrier.
    /// </summary>
    bool barrierUpdate;

    float elapsedTime;

    #endregion


    #region Unity methods

    private void Start()
    {
        if (Bar != null)
        {
            Bar.fillAmount = 0;
        }
    }

    /// <summary>
    /// Raises the update event.
    /// </summary>
    private void Update()
    {

        // initial setup.
        if (!initialized)
        {
            // MaxValue on either GameManager time means the window is not set yet, so nothing is
            // drawn and setup is retried next frame.
            if (GameManager.Instance.EventSpawnStartBigUtcTime.Equals(DateTime.MaxValue) ||
                GameManager.Instance.EventSpawnEndBigUtcTime.Equals(DateTime.MaxValue)) {
                return;
            }
            startTime = GameManager.Instance.EventSpawnStartBigUtcTime;
            endTime = GameManager.Instance.EventSpawnEndBigUtcTime;

            initialized = true;
            // The per-frame branch below sees this flag on the same frame, so the bar and label
            // fill without waiting ten seconds.
            initialUpdate = true;
        }
        elapsedTime += Time.deltaTime;
        if (elapsedTime > 10f)// so the update is delayed a little.
        {   
            elapsedTime = 0f;
            TimeSpan pt = endTime.Subtract(startTime);
            float pearlTotalSecs = (float)pt.TotalSeconds;
            TimeSpan st = endTime.Subtract(NetworkManager.GetCurrentUTCTime());
            float diffTotalSecs = (float)st.TotalSeconds;
            // Fraction of the window already passed: with a 100-hour window and 25 hours left, p =
            // 1 - 25/100 = 0.75; after the end the remaining time is negative and p is clamped to
            // 1.
            float p = 1 - (diffTotalSecs / pearlTotalSecs);
            if (p > 1)
            {
                p = 1;
            }
            if (p < 0)
            {
                p = 0;
            }
            if (Bar)
            {
                Bar.fillAmount = p;
            }

            double td = 0;
            // Comparison unit follows the remaining time: hours from one day up, minutes from ten
            // minutes up, else seconds. Shown 30.4 hours and now 30.2 both floor to 30, so td is 0
            // and the text stays.
            if (st.TotalDays >= 1)
            {
                td = Math.Floor(diffTime.TotalHours) - Math.Floor(st.TotalHours);
            }
            else if (st.TotalMinutes >= 10)
            {
                td = Math.Floor(diffTime.TotalMinutes) - Math.Floor(st.TotalMinutes);
            }
            else
            {
                td = Math.Floor(diffTime.TotalSeconds) - Math.Floor(st.TotalSeconds);
                // Nothing clears this flag, so under ten minutes the per-frame branch runs every
                // frame and the seconds text ticks as it changes.
                barrierUpdate = true;
            }

            if (initialUpdate || Math.Abs(td) >= 1)
            {
                string time = ToolKit.GetTimeAsString(st);
                if (Label)
                {
                    Label.text = time;
                }
                diffTime = st;
                initialUpdate = false;
            }
        }
        else
        {
            if (initialUpdate || barrierUpdate)
            {
                TimeSpan pearlTime = endTime.Subtract(startTime);
                float pearlTotalSecs = (float)pearlTime.TotalSeconds;

                TimeSpan secTime = endTime.Subtract(NetworkManager.GetCurrentUTCTime());
                float secTotalSecs = (float)secTime.TotalSeconds;
                double td = 0;
                if (secTime.TotalDays >= 1)
                {
                    td = Math.Floor(diffTime.TotalHours) - Math.Floor(secTime.TotalHours);
                }
                else if (secTime.TotalMinutes >= 10)
                {
                    td = Math.Floor(diffTime.TotalMinutes) - Math.Floor(secTime.TotalMinutes);
                }
                else
                {
                    td = Math.Floor(diffTime.TotalSeconds) - Math.Floor(secTime.TotalSeconds);
                    barrierUpdate = true;
                }

                // Between full refreshes the bar is set only on the first fill; later frames here
                // only update the label.
                if (initialUpdate)
                {
                    float p = 1 - (secTotalSecs / pearlTotalSecs);
                    if (p > 1)
                    {
                        p = 1;
                    }
                    if (p < 0)
                    {
                        p = 0;
                    }
                    if (Bar)
                    {
                        Bar.fillAmount = p;
                    }
                }

                if (initialUpdate || Math.Abs(td) >= 1)
                {
                    string time = ToolKit.GetTimeAsString(secTime);
                    if (Label)
                    {
                        Label.text = time;
                    }
                    diffTime = secTime;
                    initialUpdate = false;
                }
            }
        }
    }

    /// <summary>
    /// Clears the bar and label only; stored times and flags stay, so the text reappears when the
    /// next whole unit passes.
    /// </summary>
    public void Reset()
    {
        if (Bar != null)
        {
            Bar.fillAmount = 0;
        }
        if (Label != null)
        {
            Label.text = string.Empty;
        }
    }

    #endregion
}
