/*
 * Keeps an ordered queue of cards waiting to be healed, stored run-length style as one node per
 * card type with a count, plus the UTC time at which the front card's healing ends. QueueUnit
 * charges the healing cost and starts the timer when the queue was empty, then adds one card.
 * DeQueueUnit heals the front card and pushes the timer forward by the next front card's healing
 * time. FinishQueue heals everything at once, and RemoveFromQueue cancels one card with a refund.
 * The time-left methods combine mUnitQueueNextTime with per-card healing times. GetJson and
 * AddToQueueWhenLoading save and rebuild the queue one card at a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TrainingQueue
{
    /// <summary>
    /// A struct, so changing amount on a copy taken from a list node does not change the list;
    /// every edit below writes the copy back through the node's Value.
    /// </summary>
    public struct QueueItem
    {
        public QueueItem(eCardName t, int a)
        {
            type = t;
            amount = a;
        }

        public eCardName type;
        public int amount;
    };

    /// <summary>
    /// Holds one node per card type, because both add paths merge into an existing node of the same
    /// type. SetUnitQueue can replace it, even with null, which is why most readers check for null
    /// first.
    /// </summary>
    private LinkedList<QueueItem> mUnitQueue = new LinkedList<QueueItem>();
    /// <summary>
    /// Time the front card finishes healing; it is reset to the current UTC time whenever the queue
    /// empties.
    /// </summary>
    private DateTime mUnitQueueNextTime;

    public DateTime GetUnitQueueNextTime()
    {
        return mUnitQueueNextTime;
    }

    public void SetUnitQueueNextTime(DateTime t)
    {
        mUnitQueueNextTime = t;
    }

    /// <summary>
    /// Counts cards, not nodes: a queue [A×2, B×1] gives 3.
    /// </summary>
    public int GetUnitQueueCount()
    {
        int num = 0;
        if (mUnitQueue != null)
        {
			LinkedListNode<QueueItem> next = mUnitQueue.First;
			while(next != null) {
				QueueItem item = next.Value;
				num += item.amount;
				next = next.Next;
			}
        }
        return num;
    }

    /// <summary>
    /// Returns the live list, so any change the caller makes is a change to this queue.
    /// </summary>
    public LinkedList<QueueItem> GetUnitQueue()
    {
        return mUnitQueue;
    }

    /// <summary>
    /// Gives NONE when the queue is null or empty.
    /// </summary>
    public eCardName GetFirstInQueue()
    {
        eCardName card = eCardName.NONE;
        if (mUnitQueue != null)
        {
            if (mUnitQueue.Count > 0)
                card = mUnitQueue.First.Value.type;
        }
        return card;
    }

    /// <summary>
    /// The caller's list becomes the queue itself, so later edits by either side are shared.
    /// </summary>
    public void SetUnitQueue(LinkedList<QueueItem> q)
    {
        if (mUnitQueue != null)
        {
        }
        mUnitQueue = q;
    }

    public bool IsTraining()
    {
        if (mUnitQueue != null)
            return mUnitQueue.Count > 0;
        return false;
    }

    /// <summary>
    /// A node of the type only counts if its amount is positive.
    /// </summary>
    public bool IsTraining(eCardName type)
    {
        if (mUnitQueue != null)
        {
			for( LinkedListNode<QueueItem> iter = mUnitQueue.First; iter != null; iter = iter.Next) {
				QueueItem wrapper = iter.Value;
				if (wrapper.type == type) {
					if (wrapper.amount > 0)
						return true;
				}
			}
        }
        return false;
    }

    /// <summary>
    /// Charges the price unless spend_currency is false or the building is the tavern.
    /// </summary>
    public void QueueUnit(eCardName type, eBuildingType building_type, bool spend_currency = true)
    {
        // The healing cost is used as the price, and tavern entries are free.
        UnitManager.Instance.InvalidatePopulation();
        if (spend_currency && building_type != eBuildingType.TAVERN)
        {
            PriceData price = CardManager.GetHealingCost(type);
            if (price != null)
            {
                price.Use();
            }
        }
        // The timer only starts here when nothing is healing. Otherwise the running front timer is
        // left alone, and this card's time is added when DeQueueUnit reaches it.
        if (mUnitQueue.Count == 0)
        {
            mUnitQueueNextTime = NetworkManager.GetCurrentUTCTime().AddSeconds((double)CardManager.GetHealingTime(type));
        }
        bool bAdded = false;
		// Merges with any node of the same type, even one that is not last. Queuing A onto [A×1,
		// B×1] gives [A×2, B×1], so the new A is healed before B.
		for( LinkedListNode<QueueItem> iter = mUnitQueue.First; iter != null; iter = iter.Next ) {
			QueueItem wrapper = iter.Value;
            if (wrapper.type == type)
            {
                wrapper.amount++;
				iter.Value = wrapper;
                bAdded = true;
                break;
            }
        }
        if (bAdded == false)
        {
            mUnitQueue.AddLast(new QueueItem(type, 1));
        }
    }

    /// <summary>
    /// Heals one card from the front and returns its type in type. It returns false, with type
    /// NONE, when the queue is null or empty or either manager is missing.
    /// </summary>
    public bool DeQueueUnit(out eCardName type)
    {
        type = eCardName.NONE;
        if (mUnitQueue == null)
        {
            string message = "Trying to dequeue when queue doesn't exist";
            Debug.LogError(message);
            return false;
        }
        if (mUnitQueue.Count == 0)
        {
            string message = "Trying to dequeue when queue is empty";
            Debug.LogError(message);
            return false;
        }
        if (BuildingManager.Instance == null)
        {
            string message = "Trying to dequeue when building manager doesn't exist";
            Debug.LogError(message);
            return false;
        }
        if (UnitManager.Instance == null)
        {
            string message = "Trying to dequeue when unit manager doesn't exist";
            Debug.LogError(message);
            return false;
        }
        QueueItem queueItem = mUnitQueue.First.Value;

        eCardName card_name = queueItem.type;
        UnitManager.Instance.InvalidatePopulation();
        MissionManager.Instance.OnCollectCard(card_name);

        MissionManager.Instance.IncStat(MissionManager.StatsTypes.CARDS_HEALED, 1);
        // The cost is only read here, for the event report; nothing is charged or refunded.
        PriceData price = CardManager.GetHealingCost(card_name);
        int goldPrice = 0;
        int rumPrice = 0;
        if (price != null)
        {
            price.TryGetPrice(InGameCurrency.GOLD, out goldPrice);
            price.TryGetPrice(InGameCurrency.RUM, out rumPrice);
        }
        PirateEventCreator.instantFinishLocation = "Barracks";
        PirateEventCreator.CardHealed(card_name, PirateEventCreator.CardAction.HEALED.ToString(), false, goldPrice, rumPrice);
        CardManager.HealCard(card_name);
        type = card_name;

        // Dequeue
        queueItem.amount -= 1;
        // Remove the node once its last card is healed; otherwise store the decremented copy back.
        if (queueItem.amount <= 0)
            mUnitQueue.RemoveFirst();
        else
            mUnitQueue.First.Value = queueItem;
        // The new finish time builds on the old one, not on now, so time lost to late calls does
        // not pile up. For example, with next time 10:00:00, a 30 s heal and a dequeue at
        // 10:00:45, the new time is 10:00:30, already past, so the next card is due at once.
        if (mUnitQueue.Count > 0)
        {
            eCardName card_type = mUnitQueue.First.Value.type;
            mUnitQueueNextTime = mUnitQueueNextTime.AddSeconds((double)((float)CardManager.GetHealingTime(card_type)));
        }
        else
        {
            mUnitQueueNextTime = NetworkManager.GetCurrentUTCTime();
        }
        return true;
    }

    /// <summary>
    /// Heals every queued card at once and returns per-type totals in rewards. rewards stays null
    /// when it returns false.
    /// </summary>
    public bool FinishQueue(out System.Collections.Generic.Dictionary<eCardName, int> rewards)
    {
        rewards = null;
        if (mUnitQueue == null)
        {
            return false;
        }
        else if (mUnitQueue.Count == 0)
        {
            return false;
        }
        if (BuildingManager.Instance == null)
        {
            return false;
        }
        if (UnitManager.Instance == null)
        {
            return false;
        }
        UnitManager.Instance.InvalidatePopulation();

        rewards = new Dictionary<eCardName, int>();

        foreach (QueueItem qi in mUnitQueue)
        {
            eCardName card_name = qi.type;
            PriceData price = CardManager.GetHealingCost(card_name);
            int goldPrice = 0;
            int rumPrice = 0;
            if (price != null)
            {
                price.TryGetPrice(InGameCurrency.GOLD, out goldPrice);
                price.TryGetPrice(InGameCurrency.RUM, out rumPrice);
            }
            // Passes true where DeQueueUnit passes false for the same event.
            PirateEventCreator.CardHealed(qi.type, PirateEventCreator.CardAction.HEALED.ToString(), true, goldPrice, rumPrice);
            MissionManager.Instance.OnCollectCard(qi.type, qi.amount);
            MissionManager.Instance.IncStat(MissionManager.StatsTypes.CARDS_HEALED, qi.amount);
            CardManager.HealCard(qi.type);

            // Adds up amounts if a type appears in more than one node.
            if (!rewards.ContainsKey(qi.type))
            {
                rewards.Add(qi.type, qi.amount);
            }
            else
            {
                rewards[qi.type] += qi.amount;
            }
        }

        // With everything healed, the queue is emptied and the timer reset to now.
        mUnitQueue.Clear();
        mUnitQueueNextTime = NetworkManager.GetCurrentUTCTime();
        return true;
    }

    /// <summary>
    /// Cancels one card of the first node matching type and refunds its healing cost in full.
    /// </summary>
    public bool RemoveFromQueue(eCardName type)
    {
        if (mUnitQueue == null)
        {
            return false;
        }
        else if (mUnitQueue.Count == 0)
        {
            return false;
        }
        UnitManager.Instance.InvalidatePopulation();

        int index = 0;
		for( LinkedListNode<QueueItem> iter = mUnitQueue.First; iter != null; ) {
            // The next node is taken before any Remove, because a removed LinkedListNode no longer
            // links to its neighbours.
            var new_iter = iter.Next;
			QueueItem wrapper = iter.Value;
            if (wrapper.type == type)
            {

                PriceData price = CardManager.GetHealingCost(wrapper.type);
                if (price != null)
                {
                    price.Refund(1.0f, false);
                }

                wrapper.amount--;
                if (wrapper.amount <= 0)
                {
                    mUnitQueue.Remove(iter);
                }
                else
                {
                    iter.Value = wrapper;
                }

                // The timer restarts from now only when the front node itself is removed. A front
                // node that still has cards keeps its running timer, and removing a later node
                // leaves the time unchanged.
                if (index == 0 && wrapper.amount <= 0)
                {
                    if (mUnitQueue.Count > 0)
                    {
                        eCardName card_type = mUnitQueue.First.Value.type;
                        mUnitQueueNextTime = NetworkManager.GetCurrentUTCTime().AddSeconds(CardManager.GetHealingTime(card_type));
                    }
                    else
                    {
                        mUnitQueueNextTime = NetworkManager.GetCurrentUTCTime();
                    }
                }
                return true;
            }
            iter = new_iter;
            index++;
        }


        return false;
    }

    /// <summary>
    /// Returns a zero span when nothing is queued.
    /// </summary>
    public TimeSpan GetCurrentQueueTimeLeft()
    {
        TimeSpan result = new TimeSpan();

        if (this.IsTraining() == false)
        {
            return result;
        }

        DateTime now_time = NetworkManager.GetCurrentUTCTime();

        DateTime finish_time = now_time;

        // Remaining time on the front card, measured from now to mUnitQueueNextTime, then rebased
        // onto now_time so the result is measured against the same now as its finish time.
        result = NetworkManager.Instance.CalculateTimeSpan(this.mUnitQueueNextTime, NetworkManager.GetCurrentUTCTime());
        finish_time = finish_time.AddSeconds(result.TotalSeconds);

        result = NetworkManager.Instance.CalculateTimeSpan(finish_time, now_time);

        return result;
    }

    /// <summary>
    /// The front card counts its remaining timer, or its full healing time when force is set. Every
    /// other card counts its full time, and negative terms are skipped. Example: front A×3 at 20 s
    /// each with 5 s left, then B×2 at 10 s gives 5 + 20×2 + 10×2 = 65 s.
    /// </summary>
    public TimeSpan GetTotalQueueTimeLeft(bool force = false)
    {
        TimeSpan result = new TimeSpan(0, 0, 0);

        if (this.IsTraining() == false)
        {
            return result;
        }

        DateTime now_time = NetworkManager.GetCurrentUTCTime();

        DateTime finish_time = now_time;

        double totalSeconds = 0.0;

        int index = 0;
		foreach (QueueItem wrapper in mUnitQueue)
		{
            if (index == 0)
            {
                if (!force)
                {
                    result = NetworkManager.Instance.CalculateTimeSpan(this.mUnitQueueNextTime, NetworkManager.GetCurrentUTCTime());
                    if (result.TotalSeconds > 0.0)
                        totalSeconds += result.TotalSeconds;
                }
                else
                {
                    float time = CardManager.GetHealingTime(wrapper.type);
                    if (time > 0f)
                        totalSeconds += time;
                }

                if (wrapper.amount > 1)
                {
                    float time = CardManager.GetHealingTime(wrapper.type) * (wrapper.amount - 1);
                    if (time > 0f)
                        totalSeconds += time;
                }
            }
            else
            {
                float time = CardManager.GetHealingTime(wrapper.type) * wrapper.amount;
                if (time > 0f)
                    totalSeconds += time;
            }

            ++index;
        }

        finish_time = now_time.AddSeconds(totalSeconds);

        result = NetworkManager.Instance.CalculateTimeSpan(finish_time, now_time);

        return result;
    }

    /// <summary>
    /// Full healing time of every queued card, ignoring progress on the front one. [A×3 at 20 s,
    /// B×2 at 10 s] gives 80 s, with each term floored at zero.
    /// </summary>
    public TimeSpan GetTotalQueueTime()
    {
        TimeSpan result = new TimeSpan(0, 0, 0);

        if (this.IsTraining() == false)
        {
            return result;
        }

        DateTime now_time = NetworkManager.GetCurrentUTCTime();

        DateTime finish_time = now_time;

		foreach (QueueItem wrapper in mUnitQueue)
		{
			var time = CardManager.GetHealingTime(wrapper.type) * wrapper.amount;
            finish_time = finish_time.AddSeconds((double)UnityEngine.Mathf.Max(0f, time));
        }

        result = NetworkManager.Instance.CalculateTimeSpan(finish_time, now_time);

        return result;
    }

    /// <summary>
    /// Sums amounts over all nodes of the type, not just the first.
    /// </summary>
    public int GetNumUnitsInQueue(eCardName card_type)
    {
        if (mUnitQueue == null)
        {
            return 0;
        }
        int num = 0;
		for( LinkedListNode<QueueItem> iter = mUnitQueue.First; iter != null; iter = iter.Next ) {
			QueueItem wrapper = iter.Value;
            if (wrapper.type == card_type)
            {
                num += wrapper.amount;
            }
        }
        return num;
    }

    /// <summary>
    /// Uses the same merge rule as QueueUnit but charges nothing, leaves the timer alone and does
    /// not invalidate population. It is used one card per call, and the finish time is set through
    /// SetUnitQueueNextTime.
    /// </summary>
    public void AddToQueueWhenLoading(eCardName type)
    {
        bool found = false;
		for( LinkedListNode<QueueItem> iter = mUnitQueue.First; iter != null; iter = iter.Next ) {
			QueueItem wrapper = iter.Value;
            if (wrapper.type == type)
            {
                wrapper.amount++;
                iter.Value = wrapper;
                found = true;
                break;
            }
        }
		if (found == false) {
			mUnitQueue.AddLast(new QueueItem(type, 1));
		}
    }

    /// <summary>
    /// Writes one {"unit_type": name} object per card, so [A×2, B×1] gives three entries. The array
    /// is only created when the first card is written, so an empty queue gives null, the same as a
    /// null queue.
    /// </summary>
    public JSONObject GetJson()
    {
        if (mUnitQueue == null)
        {
            return null;
        }
        JSONObject ret = null;
		for (LinkedListNode<QueueItem> i = mUnitQueue.First; i != null; i = i.Next) {
			QueueItem wrapper = i.Value;
			for(int x = 0; x < wrapper.amount; x++) {
				JSONObject jSONObject = new JSONObject(JSONObject.Type.OBJECT);
				jSONObject.AddField("unit_type", wrapper.type.ToString());
				if (ret == null) {
					ret = new JSONObject(JSONObject.Type.ARRAY);
				}
				ret.Add(jSONObject);
			}
        }

        return ret;
    }
}
