/*
 * Keeps one persistent manager that fetches the player's shop offers from the server, downloads
 * each offer's image, and decides when the offer window opens by itself. When an offer is bought,
 * either through the store hook or with in-game currency, its rewards are granted one by one, the
 * purchase is reported, and the offer list is fetched again. Some rewards become tokens (free
 * building, free upgrade, free leader). These are kept in one list that is loaded from and saved
 * to the server, and they are shown as indicators above matching buildings. Awake must run Setup
 * first so that only the surviving instance subscribes to game events.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Diagnostics;

public class OffersManager : MonoBehaviour
{
    /// <summary>
    /// Kinds of stored token. NONE is what ParseToken keeps when the server's 'type' is missing or
    /// not parsed, and such a token falls through its switch and is dropped.
    /// </summary>
    public enum TokenType
    {
        NONE,
        FREE_BUILDING,
        FREE_BUILDING_UPGRADE,
        FREE_LEADER
    }
    /// <summary>
    /// Read from the offer's 'type' field. OnRequestedOffers keeps UNIQUE and PROMOTION offers even
    /// after their end time, and keeps the other types only while their end time lies ahead.
    /// </summary>
    public enum OfferType
    {
        REGULAR,
        RECURRING,
        UNIQUE_TIMED,
        UNIQUE,
        PROMOTION
    }
    /// <summary>
    /// Matched by name against the server's reward 'type' strings through ToolKit.TryParseEnum. A
    /// purchase containing CHEST or CARD also arms the chest listener.
    /// </summary>
    public enum RewardType
    {
        SKULLS,
        FILL_UP,
        BUILDING_UPGRADE,
        CARPENTER_UPGRADE,
        DECORATIVE_BUILDING,
        UNLOCK_LEADER,
        RESOURCE_BOOST,
        IMMUNITY,
        CHEST,
        CARD
    }

    /// <summary>
    /// One offer built from a server JSON object. The same instance is shared by the offer list, by
    /// the image coroutine that fills image or clears ImageUrl, and by the purchase path that
    /// grants its Rewards.
    /// </summary>
    public class Offer
    {
        public string LocalizationKey;
        public string StoreId;
        public int AddedValue;
        public string Id;
        public DateTime EndDate;
        public int Chest;
        public bool SoftCurrency;
        public InGameCurrency Currency;
        public int Price;
        public OfferType Type;
        public List<Reward> Rewards;
        public string ImageUrl;
        public Texture2D image;

        public Offer(JSONObject json)
        {
            // Each field gets a default before GetField, so a missing key leaves a known value.
            // For example, Chest stays 1 and AddedValue stays 0.
            this.StoreId = string.Empty;
            json.GetField(ref this.StoreId, "store_id");
            this.Id = string.Empty;
            json.GetField(ref this.Id, "_id");
            this.AddedValue = 0;
            json.GetField(ref this.AddedValue, "added_value");
            this.LocalizationKey = string.Empty;
            json.GetField(ref this.LocalizationKey, "localization");
            this.Chest = 1;
            json.GetField(ref this.Chest, "chest");
            this.SoftCurrency = false;
            // SoftCurrency is true whenever the 'currency' key exists, and only then is Currency
            // parsed, with GOLD passed as the fallback. Without the key, Currency keeps its
            // default enum value.
            if (json.HasField("currency"))
            {
                this.SoftCurrency = true;
                json.GetFieldEnum<InGameCurrency>(ref this.Currency, "currency", InGameCurrency.GOLD);
            }
            this.ImageUrl = json.GetString("image_url", string.Empty);
            json.GetField(ref this.Price, "price", 0);
            this.Rewards = new List<Reward>();
            // A missing 'rewards' field gives an empty Rewards list, so granting the offer hands
            // out nothing.
            JSONObject rewardsJson = json.GetField("rewards");
            if (rewardsJson)
            {
                for (int i = 0, c = rewardsJson.Count; i < c; i++)
                {
                    Reward reward = new Reward(rewardsJson[i]);
                    this.Rewards.Add(reward);
                }
            }
            json.GetFieldEnum<OfferType>(ref this.Type, "type", OfferType.REGULAR);
            // Parse date
            var temp = string.Empty;
            // Without 'end_time', EndDate is set to the current time, so the
            // EndDate-later-than-now test in OnRequestedOffers fails for it. Such an offer is then
            // kept only if it is UNIQUE or PROMOTION.
            if (json.GetField(ref temp, "end_time"))
                this.EndDate = NetworkManager.ParseDateTimeString(temp);
            else
                this.EndDate = NetworkManager.GetCurrentUTCTime();
        }

        ///Method to know if this offers image has already been received
        public bool ImageReceived
        {
            // True when there is nothing to wait for: either no URL, or a texture already set.
            // LoadOfferImage sets ImageUrl to null after a failed download, which also makes this
            // true, so HasOffers and CheckOfferWindow stop waiting on that offer.
            get
            {
                if (string.IsNullOrEmpty(this.ImageUrl))
                    return true;
                if (this.image != null)
                    return true;
                return false;
            }
        }
        
        /// <summary>
        /// Joins the localization key and the calendar day of EndDate into a string shaped like
        /// KEY-yyyy-MM-dd. Two offers with the same key that end on the same day get the same
        /// identifier.
        /// </summary>
        public string GetEventIdentifier()
        {
            return this.LocalizationKey + "-" + this.EndDate.Date.ToString("yyyy-MM-dd");
        }
    }
    
    /// <summary>
    /// One reward of an offer, parsed from JSON. Amounts, durations and chest and card ids are held
    /// in the anti-cheat library's ObscuredInt and ObscuredString. Being a struct, each copy read
    /// from Offer.Rewards is independent of the list entry.
    /// </summary>
    public struct Reward
    {
        public RewardType Type;

        private ObscuredInt m_Amount;
        private eBuildingType m_Building;
        private UnitTypes m_Leader;
        private InGameCurrency m_BoostCurrency;
        private ObscuredInt m_Duration;
        private ObscuredString m_Chest;
        private ObscuredString m_Card;
        
        public Reward (JSONObject json)
        {
            // Type stays SKULLS unless 'type' is present and ToolKit.TryParseEnum sets it. The
            // same text variable is reused for every later string field.
            this.Type = RewardType.SKULLS;
            var text = string.Empty;
            if (json.GetField(ref text, "type"))
                ToolKit.TryParseEnum<RewardType>(ref this.Type, text);
            // Amount and duration are read into a plain int first, because a ref argument must be
            // exactly an int, and are then stored in the obscured fields. A missing key gives 0.
            var number = 0;
            json.GetField(ref number, "amount");
            this.m_Amount = number;
            number = 0;
            json.GetField(ref number, "duration");
            this.m_Duration = number;
            // Building, leader and boost currency default to NONE, NONE and GOLD. A token reward
            // lacking its key therefore grants nothing, since the Add methods ignore NONE, while a
            // RESOURCE_BOOST without 'resource' becomes a gold boost.
            this.m_Building = eBuildingType.NONE;
            if (json.GetField(ref text, "building"))
                ToolKit.TryParseEnum<eBuildingType>(ref this.m_Building, text);
            this.m_Leader = UnitTypes.NONE;
            if (json.GetField(ref text, "leader"))
                ToolKit.TryParseEnum<UnitTypes>(ref this.m_Leader, text);
            this.m_BoostCurrency = InGameCurrency.GOLD;
            if (json.GetField(ref text, "resource"))
                ToolKit.TryParseEnum<InGameCurrency>(ref this.m_BoostCurrency, text);

            // Chest and card ids fall back to empty strings when absent.
            this.m_Chest = json.GetString("chest", string.Empty);
            this.m_Card = json.GetString("card", string.Empty);
        }

        public eBuildingType GetBuilding ()
        {
            return this.m_Building;
        }

        public UnitTypes GetLeader ()
        {
            return this.m_Leader;
        }

        public InGameCurrency GetBoostCurrency ()
        {
            return this.m_BoostCurrency;
        }

        /// <summary>
        /// Builds display text from a localized template in the 'Text' table. It replaces {X}, and
        /// {Y} for cards, with the amount, the duration, or a localized building, unit or card
        /// name. A type value outside the listed cases returns an empty string.
        /// </summary>
        public string GetName ()
        {
            switch (this.Type)
            {
                case RewardType.SKULLS:
                    return Language.Get("OFFER_REWARD_SKULLS", "Text").Replace("{X}", this.m_Amount.ToString());
                case RewardType.FILL_UP:
                    return Language.Get("OFFER_REWARD_FILL_UP", "Text");
                case RewardType.BUILDING_UPGRADE:
                    return Language.Get("OFFER_REWARD_BUILDING_UPGRADE", "Text").Replace("{X}", Language.Get(this.m_Building.ToString(), "Buildings"));
                case RewardType.CARPENTER_UPGRADE:
                    return Language.Get("OFFER_REWARD_BUILDING_UPGRADE", "Text").Replace("{X}", Language.Get("CARPENTER", "Buildings"));
                case RewardType.DECORATIVE_BUILDING:
                    return Language.Get(this.m_Building.ToString(), "Buildings");
                case RewardType.UNLOCK_LEADER:
                    return Language.Get("OFFER_REWARD_UNLOCK_LEADER", "Text").Replace("{X}", Language.Get(this.m_Leader.ToString(), "Units"));
                case RewardType.RESOURCE_BOOST:
                    // Any boost currency other than GOLD gets the rum wording.
                    if (this.m_BoostCurrency == InGameCurrency.GOLD)
                        return Language.Get("OFFER_REWARD_RESOURCE_BOOST_GOLD", "Text").Replace("{X}", this.m_Duration.ToString());
                    return Language.Get("OFFER_REWARD_RESOURCE_BOOST_RUM", "Text").Replace("{X}", this.m_Duration.ToString());
                case RewardType.IMMUNITY:
                    return Language.Get("OFFER_REWARD_IMMUNITY", "Text").Replace("{X}", this.m_Duration.ToString());

                //Droppables
                case RewardType.CHEST:
                    return Language.Get("SPECIAL_OFFER_CHEST", "Text");
                case RewardType.CARD:
                    // The card id is prefixed with CARD_ for lookup in the 'Cards' table, so an id
                    // X is looked up as CARD_X. {X} receives the amount.
                    return Language.Get("SPECIAL_OFFER_FREE_CARD", "Text").Replace("{X}", this.m_Amount.ToString()).Replace("{Y}", Language.Get("CARD_" + this.m_Card.ToString(), "Cards"));
            }
            return string.Empty;
        }

        /// <summary>
        /// Applies the reward to the running game. Token rewards go through the OffersManager
        /// singleton, so Instance must exist. Tokens added here are not saved, which is why
        /// OnOfferPurchased calls SaveTokens afterwards.
        /// </summary>
        public void GiveReward ()
        {
            switch (this.Type)
            {
                case RewardType.SKULLS:
                    GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() + (int)this.m_Amount);
                    break;
                case RewardType.FILL_UP:
                    // Adds the gap between GetFreeGoldSpace and the current gold amount, then does
                    // the same for rum. For example, 5000 and 3200 give 1800 gold.
                    int iFoodToGive = GameManager.Instance.GetFreeGoldSpace() - GameManager.Instance.LocalPlayerGoldAmount();
                    GameManager.Instance.AddGold(iFoodToGive, false);
                    int iRumToGive = GameManager.Instance.GetFreeRumSpace() - GameManager.Instance.LocalPlayerRumAmount();
                    GameManager.Instance.AddRum(iRumToGive, false);
                    break;
                case RewardType.BUILDING_UPGRADE:
                    Instance.AddFreeBuildingUpgradeToken(m_Building);
                    break;
                case RewardType.CARPENTER_UPGRADE:
                    // Only the first carpenter found is upgraded, after the camera jumps to it.
                    // With no carpenter, the method returns without granting anything.
                    List<Building> carpenters = Building.GetAllBuildingsByType(eBuildingType.CARPENTER);
                    if (carpenters.Count <= 0)
                        return;
                    Building carpenter = carpenters[0];
                    RtsCamera.instance.JumpTo(carpenter.transform.position, false);
                    carpenter.BeginUpgrading(false);
                    break;
                case RewardType.DECORATIVE_BUILDING:
                    Instance.AddFreeBuildingToken(m_Building);
                    break;
                case RewardType.UNLOCK_LEADER:
                    Instance.AddFreeLeaderToken(m_Leader);
                    break;
                case RewardType.RESOURCE_BOOST:
                    // The buff length is the reward's duration times 24, so a duration of 3 is
                    // passed as 72. Currencies other than GOLD and RUM add no buff.
                    if (m_BoostCurrency == InGameCurrency.GOLD)
                        BuffManager.Instance.AddBuff(BuffID.OFFER_GOLD_BOOST, m_Duration * 24);
                    else if (m_BoostCurrency == InGameCurrency.RUM)
                        BuffManager.Instance.AddBuff(BuffID.OFFER_RUM_BOOST, m_Duration * 24);
                    break;
                case RewardType.IMMUNITY:
                    // Immunity passes the raw duration, unlike the boost, which multiplies it by
                    // 24.
                    GameManager.Instance.ActivateShield((int)this.m_Duration, true, 0);
                    break;

                //Droppables
                case RewardType.CHEST:
                    // Chest and card rewards pass their ids to ChestManager. OnOfferPurchased
                    // attaches the chest listener before this runs, so the resulting chest event
                    // is caught.
                    ChestManager.PurchaseChest(this.m_Chest);
                    break;
                case RewardType.CARD:
                    ChestManager.GiveCard(this.m_Card, this.m_Amount, false, "PLAYER STRONGHOLD");
                    break;
            }
        }
    }

    
    /// <summary>
    /// A stored token. Only the target field that matches tokenType is set by the Add methods; the
    /// other keeps its default.
    /// </summary>
    private struct TokenReward
    {
        public TokenType tokenType;
        public eBuildingType buildingType;
        public UnitTypes leaderType;

        /// <summary>
        /// Writes all three fields as enum names under the same keys that ParseToken reads back, so
        /// a saved list reloads into the same tokens.
        /// </summary>
        public JSONObject ToJSONObject ()
        {
            JSONObject data = new JSONObject(JSONObject.Type.OBJECT);
            data.AddField("building", this.buildingType.ToString());
            data.AddField("leader", this.leaderType.ToString());
            data.AddField("type", this.tokenType.ToString());
            return data;
        }
    }


    /// <summary>
    /// Set by Setup on the first instance; any later instance destroys itself.
    /// </summary>
    private static OffersManager s_Instance;
    
    /// <summary>
    /// Static hooks raised by purchase code. Awake subscribes to both. The StoreData variant is
    /// matched to an offer by comparing productId with StoreId.
    /// </summary>
    public static Action<StoreData> onOfferPurchased;
    public static Action<Offer> onOfferPurchasedWithSoftCurrency;
    
    /// <summary>
    /// Marks that an offer-viewed event is owed. SetPendingEvent sets it, and SendPendingEvent
    /// clears it.
    /// </summary>
    bool m_PendingEvent;
    /// <summary>
    /// Tracks whether OnReceivedNewChest is currently subscribed, so the handler is never added
    /// twice.
    /// </summary>
    bool m_ChestWindowTimeoutSet = false;
    bool m_OffersReceived;
    /// <summary>
    /// Offers from the last valid server reply; the whole list is replaced on each such reply.
    /// </summary>
    List<Offer> m_OffersList = new List<Offer>();
    /// <summary>
    /// Tokens the player holds. There is at most one per token type and target, because each Add
    /// method checks before adding.
    /// </summary>
    List<TokenReward> m_TokensList = new List<TokenReward>();

    public static OffersManager Instance { get { return s_Instance; } }

    /// <summary>
    /// Initial setup
    /// </summary>
    bool Setup ()
    {
        // Returns false for a duplicate so that Awake skips all subscriptions. The duplicate's
        // OnDestroy then unsubscribes nothing, because it is not s_Instance.
        if (s_Instance != null)
        {
            Destroy(this.gameObject);
            return false;
        }
        ToolKit.DontDestroyOnLoad(this.gameObject);
        s_Instance = this;
        return true;
    }

    /// <summary>
    /// Request the coroutine to download the image of the given offer (return true if there is an image)
    /// </summary>
    public bool LoadImage (Offer offer)
    {
        // Returning false means no download was started. ImageReceived is already true for such an
        // offer, so nothing waits on it.
        if (offer == null || string.IsNullOrEmpty(offer.ImageUrl))
            return false;

        this.StartCoroutine(this.LoadOfferImage(offer));
        return true;
    }

    /// <summary>
    /// Coroutine to load the given offer image
    /// </summary>
    IEnumerator LoadOfferImage(Offer offer)
    {
        // Tries the download up to NetworkManager.MaxErrors times. After the loop, download is
        // non-null only when a request finished without error, because both timeouts and errors
        // set it to null.
        if(offer != null && !string.IsNullOrEmpty(offer.ImageUrl))
        {
            Stopwatch timer = Stopwatch.StartNew();
            WWW download = null;
            for (int i = 1; i <= NetworkManager.MaxErrors; i++)
            {
                //Create request
                download = new WWW(offer.ImageUrl);
                
                //Dynamic timeout
                float attemptTimeout = Mathf.Min(NetworkManager.TimeoutStep * i, 60);

                #region Wait for Answer

                // Each attempt's timeout grows with its attempt number and is capped at 60; a step
                // of 15 gives 15, 30, 45, 60, then 60 again. The clock restarts whenever upload or
                // download progress changes, so it measures time without progress, not total time.
                float lastDownloadActivity = Time.realtimeSinceStartup;
                float lastUploadProgress = 0;
                float lastDownloadProgress = 0;

                while (download != null && !download.isDone)
                {
                    if (lastUploadProgress != download.uploadProgress || lastDownloadProgress != download.progress)
                    {
                        lastDownloadActivity = Time.realtimeSinceStartup;
                        lastDownloadProgress = download.progress;
                        lastUploadProgress = download.uploadProgress;
                    }

                    if (Time.realtimeSinceStartup - lastDownloadActivity > attemptTimeout)
                    {
                        UnityEngine.Debug.LogError("Offer Image timed out (" + i + ")");

                        // The request is destroyed before the reference is dropped, and the loop
                        // then moves on to the next attempt.
                        NetworkManager.DestroyDownload(download); //Cancel

                        download = null;
                        break;
                    }
                    yield return null;
                }

                #endregion
                

                #region Error handling

                // A null download here means the attempt timed out, so the loop simply retries.
                if (download != null)
                {
                    if (!string.IsNullOrEmpty(download.error))
                    {
                        // An error containing 403 or 404 ends the retries at once; any other error
                        // keeps the loop going for another attempt.
                        bool lastAttemptBeforeGivingUp = download.error.Contains("403") || download.error.Contains("404");

                        UnityEngine.Debug.LogError("Offer image returned error: " + download.error);

                        NetworkManager.DestroyDownload(download);
                        download = null;

                        if (lastAttemptBeforeGivingUp)
                            break; //Game Over
                    }
                    else if(download.isDone)
                    {
                        break; //Yey! It worked!
                    }
                }
                #endregion
            }

            // On success the texture is stored and the request released. Otherwise ImageUrl is
            // cleared, so the offer counts as received and nobody waits for it forever.
            if (download != null)
            {
                offer.image = download.textureNonReadable;
                NetworkManager.DestroyDownload(download);
            }
            else
            {
                offer.ImageUrl = null;
            }
        }

        yield break;
    }

    /// <summary>
    /// Whether it has any offer or not
    /// </summary>
    public bool HasOffers ()
    {
        // True only when at least one offer exists and every offer's image is resolved. It can
        // therefore stay false for a while after offers arrive.
        if (m_OffersList.Count == 0)
            return false;

        for (int i = m_OffersList.Count - 1; i >= 0; --i)
        {
            Offer offer = m_OffersList[i];
            if (!offer.ImageReceived)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// How many offers we have
    /// </summary>
    public int GetNumberOfOffers ()
    {
        return this.m_OffersList.Count;
    }

    /// <summary>
    /// Get the offer at the given index
    /// So that we can iterate through them
    /// </summary>
    public Offer GetOfferAt (int index)
    {
        // Out-of-range indexes return null instead of throwing.
        if(this.m_OffersList.Count <= index || index < 0)
            return null;
            
        return this.m_OffersList[index];
    }

    /// <summary>
    /// Get time left until the next offer expires
    /// </summary>
    public TimeSpan GetTimeUntilNextEnds ()
    {
        // Finds the earliest EndDate by a linear scan and returns it minus now, or a zero span
        // when there are no offers. The result can be negative, because UNIQUE and PROMOTION
        // offers are kept past their end.
        DateTime utcNow = NetworkManager.GetCurrentUTCTime();
        Offer expireOffer = null;
        DateTime expireDate = DateTime.MaxValue;
        for (int i = 0; i < m_OffersList.Count; i++)
        {
            if (expireOffer == null || m_OffersList[i].EndDate < expireDate)
            {
                expireOffer = m_OffersList[i];
                expireDate = m_OffersList[i].EndDate;
            }
        }

        if (expireOffer == null)
            return new TimeSpan();

        return expireDate - utcNow;
    }

    /// <summary>
    /// Have Free Building Upgrade Token?
    /// </summary>
    public bool HasBuildingUpgradeToken (eBuildingType building)
    {
        // Linear search matching both the token type and the target building; the other Has
        // methods work the same way.
        for (int i = 0; i < m_TokensList.Count; i++)
        {
            TokenReward reward = m_TokensList[i];
            if (reward.tokenType == TokenType.FREE_BUILDING_UPGRADE)
            {
                if (m_TokensList[i].buildingType == building)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Have Free Building Token?
    /// </summary>
    public bool HasFreeBuildingToken (eBuildingType building)
    {
        for (int i = 0; i < m_TokensList.Count; i++)
        {
            TokenReward reward = m_TokensList[i];
            if (reward.tokenType == TokenType.FREE_BUILDING)
            {
                if (m_TokensList[i].buildingType == building)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Free Leader Token?
    /// </summary>
    public bool HasFreeLeaderToken (UnitTypes leader)
    {
        for (int i = 0; i < m_TokensList.Count; i++)
        {
            TokenReward reward = m_TokensList[i];
            if (reward.tokenType == TokenType.FREE_LEADER)
            {
                if (m_TokensList[i].leaderType == leader)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Add new Leader Token
    /// </summary>
    public void AddFreeLeaderToken (UnitTypes leader)
    {
        // Duplicates and NONE are ignored, so repeated grants or tokens reloaded from the server
        // never stack. The list is not saved here.
        if (HasFreeLeaderToken(leader))
            return;
        if (leader == UnitTypes.NONE)
            return;
            
        TokenReward token = new TokenReward();
        token.leaderType = leader;
        token.tokenType = TokenType.FREE_LEADER;
        m_TokensList.Add(token);
        
        // A leader token shows a plus indicator above every leaders' lounge.
        SpawnIndicators(eBuildingType.LEADERS_LOUNGE, RewardType.UNLOCK_LEADER);
    }

    /// <summary>
    /// Add new Building Token
    /// </summary>
    public void AddFreeBuildingToken (eBuildingType building)
    {
        // A free building token gets no indicator.
        if (HasFreeBuildingToken(building))
            return;
        if (building == eBuildingType.NONE)
            return;

        TokenReward token = new TokenReward();
        token.buildingType = building;
        token.tokenType = TokenType.FREE_BUILDING;
        m_TokensList.Add(token);
    }

    /// <summary>
    /// Add new Free Upgrade Token
    /// </summary>
    public void AddFreeBuildingUpgradeToken (eBuildingType building)
    {
        if (HasBuildingUpgradeToken(building))
            return;
        if (building == eBuildingType.NONE)
            return;

        TokenReward token = new TokenReward();
        token.buildingType = building;
        token.tokenType = TokenType.FREE_BUILDING_UPGRADE;
        m_TokensList.Add(token);
        
        // An upgrade token shows an arrow above every building of that type.
        SpawnIndicators(building, RewardType.BUILDING_UPGRADE);
    }
    
    /// <summary>
    /// Remove Free Building Token
    /// </summary>
    public void RemoveFreeBuildingToken (eBuildingType building)
    {
        // Only the first matching token is removed. SaveTokens runs even when nothing matched.
        for (int i = 0; i < m_TokensList.Count; i++)
        {
            TokenReward reward = m_TokensList[i];
            if (reward.tokenType == TokenType.FREE_BUILDING)
            {
                if (m_TokensList[i].buildingType == building)
                {
                    m_TokensList.RemoveAt(i);
                    break;
                }
            }
        }
        
        SaveTokens();
    }

    /// <summary>
    /// Remove Free Building Upgrade Token
    /// </summary>
    public void RemoveFreeBuildingUpgradeToken (eBuildingType building)
    {
        for (int i = 0; i < m_TokensList.Count; i++)
        {
            TokenReward reward = m_TokensList[i];
            if (reward.tokenType == TokenType.FREE_BUILDING_UPGRADE)
            {
                if (m_TokensList[i].buildingType == building)
                {
                    m_TokensList.RemoveAt(i);
                    break;
                }
            }
        }
        
        // Indicators are destroyed on every building of this type, since SpawnIndicators placed
        // one on each.
        List<Building> buildings = Building.GetAllBuildingsByType(building);
        for (int i = 0; i < buildings.Count; i++)
        {
            Building b = buildings[i];
            if (b.FreeUpgradeIndicator != null)
                Destroy(b.FreeUpgradeIndicator);
        }
        
        SaveTokens();
    }

    /// <summary>
    /// Remove Free Leader Token
    /// </summary>
    public void RemoveFreeLeaderToken (UnitTypes leader)
    {
        for (int i = 0; i < m_TokensList.Count; i++)
        {
            TokenReward reward = m_TokensList[i];
            if (reward.tokenType == TokenType.FREE_LEADER)
            {
                if (m_TokensList[i].leaderType == leader)
                {
                    m_TokensList.RemoveAt(i);
                    break;
                }
            }
        }
        
        // All lounge indicators are cleared whenever this runs, regardless of how many leader
        // tokens remain.
        List<Building> buildings = Building.GetAllBuildingsByType(eBuildingType.LEADERS_LOUNGE);
        for (int i = 0; i < buildings.Count; i++)
        {
            Building b = buildings[i];
            if (b.FreeUpgradeIndicator != null)
                Destroy(b.FreeUpgradeIndicator);
        }
        
        SaveTokens();
    }
    
    /// <summary>
    /// Places one indicator 3.5 units above each building of the given type, converted to a screen
    /// position, and replaces any indicator that building already had. If GUIManager returns null,
    /// the building is left untouched. An object without a FreeUpgradeIndicator component is
    /// destroyed.
    /// </summary>
    private void SpawnIndicators(eBuildingType building, RewardType reward)
    {
        List<Building> buildings = Building.GetAllBuildingsByType(building);
        Building b;
        GameObject obj;
        FreeUpgradeIndicator fui;
        for (int i = 0; i < buildings.Count; i++)
        {
            b = buildings[i];
            Vector3 indicatorPosOnScreen = ToolKit.GetPositionOnScreen(b.cachedTransform.position + Vector3.up * 3.5f);
            obj = GUIManager.Instance.AddFreeUpgradeIndicator(indicatorPosOnScreen);
            if (obj != null)
            {
                if (b.FreeUpgradeIndicator != null)
                    Destroy(b.FreeUpgradeIndicator);
                b.FreeUpgradeIndicator = obj;
                fui = obj.GetComponent<FreeUpgradeIndicator>();
                if (fui != null)
                {
                    fui.OwnerBuilding = b;
                    if (reward == RewardType.UNLOCK_LEADER)
                        fui.ShowPlus();
                    else
                        fui.ShowArrow();
                }
                else
                {
                    Destroy(obj);
                }
            }
        }
    }

    /// <summary>
    /// Get an offer by its Store Id
    /// </summary>
    Offer GetOfferByStoreId (string storeId)
    {
        // Returns the first offer whose StoreId is equal, or null.
        for (int i = 0; i < m_OffersList.Count; i++)
        {
            if (m_OffersList[i].StoreId == storeId)
            {
                return m_OffersList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Unity Awake
    /// </summary>
    void Awake ()
    {
        // A duplicate stops here and never subscribes.
        if (!Setup())
            return;
            
        GameManager.onPlayerLoaded += this.OnPlayerLoaded;
        // If the player finished loading before this object woke, the event has already fired, so
        // OnPlayerLoaded is called directly.
        if (GameManager.PlayerLoaded)
            this.OnPlayerLoaded();

        //Rewards
        onOfferPurchased += this.OnOfferPurchased;
        // Both purchase hooks end in OnOfferPurchased(Offer); the StoreData overload resolves the
        // offer first.
        onOfferPurchasedWithSoftCurrency += this.OnOfferPurchased;
        GUIManager.onWindowClose += OnWindowClose;
        BuildingManager.onBuildingsLoaded += OnLoadingBuildingsComplete;
        BuildingManager.onBuildingUpgraded += OnBuildingUpgraded;
        PurchaseManager.onPurchase += OnPurchase;
    }

    /// <summary>
    /// Destoyed object
    /// </summary>
    void OnDestroy()
    {
        // Only the registered instance unsubscribes, matching Awake, where only it subscribed. The
        // chest listener is removed as well, so ChestManager keeps no handler on a destroyed
        // object.
        if (s_Instance == this)
        {
            GameManager.onPlayerLoaded -= this.OnPlayerLoaded;
            onOfferPurchased -= this.OnOfferPurchased;
            onOfferPurchasedWithSoftCurrency -= this.OnOfferPurchased;
            GUIManager.onWindowClose -= OnWindowClose;
            BuildingManager.onBuildingsLoaded -= OnLoadingBuildingsComplete;
            BuildingManager.onBuildingUpgraded -= OnBuildingUpgraded;
            PurchaseManager.onPurchase -= OnPurchase;

            EndChestListener();
        }

        //Stop coroutines
        StopAllCoroutines();
    }
    
    /// <summary>
    /// Building finished loading, add indicators if needed
    /// </summary>
    private void OnLoadingBuildingsComplete (bool loadingSavedBuildings)
    {
        // Indicators are spawned only after a building load that is not a saved one, and only in
        // the player's stronghold. Each token spawns its own set, and repeated leader tokens
        // replace the same lounge indicators.
        if (loadingSavedBuildings)
            return;
        if (GameManager.Instance.CurrentLevel == null)
            return;
        if (GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
            return;
        for (int i = 0; i < m_TokensList.Count; i++)
        {
            TokenReward reward = m_TokensList[i];
            if (reward.tokenType == TokenType.FREE_BUILDING_UPGRADE)
            {
                SpawnIndicators(reward.buildingType, RewardType.BUILDING_UPGRADE);
            }
            if (reward.tokenType == TokenType.FREE_LEADER)
            {
                SpawnIndicators(eBuildingType.LEADERS_LOUNGE, RewardType.UNLOCK_LEADER);
            }
        }
    }

    private void OnBuildingUpgraded (Building b)
    {
        // Any building upgrade triggers a new offer request.
        RequestOffers();
    }

    #region Handling Offers ---------------------
    
    /// <summary>
    /// First thing we do when we have the player loaded
    /// </summary>
    void OnPlayerLoaded()
    {
        // Starts three requests: the offer list, the stored tokens, and the SHOW_OFFER parameter
        // that decides whether the offer window opens by itself.
        RequestOffers(); //Request Offers
        NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/tokens/" + GameManager.Instance.GetPlayerId(), null, OnRequestedTokens, false, 0));
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("SHOW_OFFER", OnRequestedShowOfferChanged, true));
    }

    /// <summary>
    /// When someone purchased an offer, handle that
    /// </summary>
    void OnOfferPurchased (StoreData data)
    {
        // Store purchases that match no current offer are ignored.
        Offer offerPurchased = GetOfferByStoreId(data.productId);
        if (offerPurchased == null)
            return;

        OnOfferPurchased(offerPurchased);
    }

    /// <summary>
    /// When someone purchased an offer, handle that
    /// </summary>
    void OnOfferPurchased (Offer offer)
    {
        // Rewards are granted in list order. For a chest or card reward, the listener is attached
        // before GiveReward, so the chest it creates is caught. After all rewards, the purchase is
        // reported, which leads to an offer refresh, and the token list is saved.
        GUIManager.Instance.HideCurrentInGamePanelImmediate();
            
        for (int i = 0; i < offer.Rewards.Count; i++)
        {
            Reward reward = offer.Rewards[i];
            if (reward.Type == RewardType.CHEST || reward.Type == RewardType.CARD)
            {
                BeginChestListener();
            }
            reward.GiveReward();
        }
        
        SendPurchase(offer.Id);
        SaveTokens();
    }

    /// <summary>
    /// Begin the event to catch and open the chest when we receive the first chest of an offer
    /// </summary>
    void BeginChestListener()
    {
        // The flag keeps the handler from being added twice when an offer has several chest or
        // card rewards.
        if (!m_ChestWindowTimeoutSet)
        {
            ChestManager.onChestReceived += OnReceivedNewChest;
            m_ChestWindowTimeoutSet = true;
        }
    }
    /// <summary>
    /// End listening to chest received events
    /// </summary>
    void EndChestListener ()
    {
        if (m_ChestWindowTimeoutSet)
        {
            ChestManager.onChestReceived -= OnReceivedNewChest;
            m_ChestWindowTimeoutSet = false;
        }
    }

    /// <summary>
    /// When a new chest is received determine if we should open the chest or not
    /// </summary>
    private void OnReceivedNewChest (Chest chest)
    {
        // Unsubscribes at once, so only the first chest after a purchase triggers an opening. A
        // null chest still ends the listening.
        EndChestListener();

        if (chest != null)
        {
            // While the purchase results dialog is showing, the opening waits until it is gone.
            if (PurchaseResultsDialog.instance)
            {
                StartCoroutine(DelayedOpenNextChestInWindow());
            }
            else
            {
                OpenNextChestInWindow();
            }
        }
    }

    /// <summary>
    /// Open the next chest in our window, but first wait until the purchase results dialog is gone
    /// </summary>
    IEnumerator DelayedOpenNextChestInWindow ()
    {
        while (PurchaseResultsDialog.instance)
        {
            yield return null;
        }

        OpenNextChestInWindow();
    }

    /// <summary>
    /// Open the next chest in our window
    /// </summary>
    void OpenNextChestInWindow ()
    {
        // Opens whatever ChestManager returns as the next chest, which need not be the chest that
        // just arrived.
        Chest chest = ChestManager.GetNextChest();
        if (chest != null)
        {
            chest.Open(false, null);
        }
    }

    /// <summary>
    /// Sends the purchased offer to the server
    /// </summary>
    void SendPurchase (string offerId)
    {
        Hashtable postData;

        JSONObject data = new JSONObject();
        data.AddField("offer_id", offerId);

        // Posts the offer id as JSON text in the form field 'data'. The reply triggers
        // RequestOffers.
        NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/offer_purchased/" + GameManager.Instance.GetPlayerId(), postData = new Hashtable { { "data", data.ToString() } }, OnSendPurchaseComplete, false, 0));
    }

    /// <summary>
    /// Refresh the offers once the purchase was sent
    /// </summary>
    void OnSendPurchaseComplete(string response)
    {
        this.RequestOffers();
    }

    /// <summary>
    /// Request the current offers from the server
    /// </summary>
    public void RequestOffers()
    {
        // The bundle identifier is sent with the player id. The reply goes to OnRequestedOffers,
        // which replaces the offer list.
        string url = string.Format("/offers/{0}?bundle={1}", GameManager.Instance.GetPlayerId(), Application.bundleIdentifier);
        NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(url, null, this.OnRequestedOffers, false, 0));
    }

    /// <summary>
    /// Handle when we or someone closes the offer window, to send a notification to PirateEventCreator
    /// </summary>
    private void OnWindowClose(PanelContainer.ContainerID container)
    {
        // Only the offer window closing sends the pending event, with the action 'Close'.
        if (container != PanelContainer.ContainerID.OFFER)
            return;

        //Send the pending event
        this.SendPendingEvent("Close");
    }

    /// <summary>
    /// Sets the pending event
    /// </summary>
    public void SetPendingEvent()
    {
        //Tell manager that we need to send a ddna_offer_viewed event later on
        //depending on what happens to the offer window
        m_PendingEvent = true;
    }

    /// <summary>
    /// Sends the pending event
    /// </summary>
    public void SendPendingEvent(string action)
    {
        // The flag is cleared before sending, so each SetPendingEvent yields at most one event.
        // With an empty offer list, the event is dropped silently.
        if (!m_PendingEvent) 
            return;
        m_PendingEvent = false;

        //Make sure we send an offer to PirateEventCreator
        if (this.m_OffersList.Count > 0)
        {
            //Get the first offer in our offer list
            Offer offer = this.m_OffersList[0];
            // Only the first offer and the total offer count are reported.
            if (offer == null)
                return;

            //Send the event
            PirateEventCreator.OfferViewedDDNA(offer, action, this.m_OffersList.Count);
        }
    }

    /// <summary>
    /// Save tokens to server
    /// </summary>
    private void SaveTokens ()
    {
        Hashtable postData;
        JSONObject data = SerializeTokens();
        // Posts the whole token list each time, not a change set, with no reply handler.
        NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/tokens/" + GameManager.Instance.GetPlayerId(), postData = new Hashtable { { "data", data.ToString() } }, null, false, 0));
    }

    /// <summary>
    /// Serialize tokens to Json to send to the server
    /// </summary>
    private JSONObject SerializeTokens ()
    {
        // Produces an object whose 'tokens' array holds one entry per token. With no tokens, the
        // array is sent empty.
        JSONObject wholeObject = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject tokens = new JSONObject(JSONObject.Type.ARRAY);
        wholeObject.AddField("tokens", tokens);
        for (int i = 0; i < m_TokensList.Count; i++)
        {
            tokens.Add(m_TokensList[i].ToJSONObject());
        }
        return wholeObject;
    }
    
    void OnRequestedTokens (string data)
    {
        // The this == null test uses Unity's overloaded comparison to skip a reply that arrives
        // after this object was destroyed. Parsed tokens are added to whatever the list already
        // holds, duplicates are skipped by the Add methods, and nothing is saved back.
        if (string.IsNullOrEmpty(data))
            return;
        if (this == null)
            return;
        JSONObject json = new JSONObject(data);
        if (!json.HasField("tokens"))
            return;
        for (int i = 0; i < json["tokens"].list.Count; i++)
        {
            ParseToken(json["tokens"][i]);
        }
    }
    
    void ParseToken(JSONObject json)
    {
        if (json == null)
            return;
        // The aux string is reused for each field, and a field is parsed only if GetField reports
        // it present. An unknown type stays NONE and matches no case.
        TokenType tokenType = TokenType.NONE;
        string aux = string.Empty;
        if (json.GetField(ref aux, "type"))
        {
            ToolKit.TryParseEnum<TokenType>(ref tokenType, aux);
        }
        eBuildingType buildingType = eBuildingType.NONE;
        if (json.GetField(ref aux, "building"))
        {
            ToolKit.TryParseEnum<eBuildingType>(ref buildingType, aux);
        }
        UnitTypes leaderType = UnitTypes.NONE;
        if (json.GetField(ref aux, "leader"))
        {
            ToolKit.TryParseEnum<UnitTypes>(ref leaderType, aux);
        }
        switch (tokenType)
        {
            case TokenType.FREE_BUILDING:
                AddFreeBuildingToken(buildingType);
                break;
            case TokenType.FREE_BUILDING_UPGRADE:
                AddFreeBuildingUpgradeToken(buildingType);
                break;
            case TokenType.FREE_LEADER:
                AddFreeLeaderToken(leaderType);
                break;
        }
    }

    /// <summary>
    /// Complete the offer request
    /// </summary>
    void OnRequestedOffers(string data)
    {
        // An empty or non-container reply leaves the previous offers in place; only a valid reply
        // clears the list.
        this.m_OffersReceived = true;

        //Do nothing if no data
        if (string.IsNullOrEmpty(data))
            return;

        if (this == null)
            return;

        JSONObject j = new JSONObject(data);
        if (j == null || !j.isContainer)
            return;

        //Save the offers
        if(m_OffersList == null)
            m_OffersList = new List<Offer>();
        m_OffersList.Clear();
        // An entry is kept if its end is still ahead or its type is UNIQUE or PROMOTION, and its
        // image download starts right away. Expired offers of other types are dropped.
        for (int i = 0; i < j.list.Count; i++)
        {
            Offer offerCreated = new Offer(j.list[i]);
            if (offerCreated.EndDate > NetworkManager.GetCurrentUTCTime() ||
                offerCreated.Type == OfferType.UNIQUE ||
                offerCreated.Type == OfferType.PROMOTION)
            {
                m_OffersList.Add(offerCreated);
                this.LoadImage(offerCreated);
            }
        }
    }

    void OnRequestedShowOfferChanged (string data)
    {
        // 'value' defaults to false, so a reply without it never opens the window.
        if (this == null)
            return;

        JSONObject j = new JSONObject(data);

        bool showOffers = j.GetBool("value", false);
        if (showOffers)
        {
            StartCoroutine(CheckOfferWindow());
        }
    }

    /// <summary>
    /// Waits, in order, for the loading screen to close, for tutorial progress to load, and for the
    /// player to be in the stronghold. It then gives up if main tutorials or the card tip remain,
    /// or if there are no offers. Finally it waits for every offer image to resolve and shows the
    /// offer panel.
    /// </summary>
    IEnumerator CheckOfferWindow ()
    {
        //Verify that we pass the FTUE and the game initialized
        while (GUIManager.Instance.loadingSreenIsOn)
            yield return null;

        while (!TutorialsManager.Instance.m_ProgressLoaded)
            yield return null;

        //Wait until we are in the home state
        while (!GameManager.Instance.IsInPlayerStronghold())
            yield return null;

        if (TutorialsManager.Instance != null &&
            (TutorialsManager.Instance.AnyMainTutorialsLeftToDo() || TutorialsManager.Instance.TodoContains(TutorialsManager.Tutorial.TipCardSystem)))
        {
            //Cancel because the player has to get through tutorials first
            yield break;
        }

        //Make sure we have offers to show
        if (m_OffersList == null || m_OffersList.Count == 0)
            yield break;

        //Wait for offer textures
        bool waitingForTextures = false;
        // The list is rescanned each frame, and the count is cached only within one scan. Failed
        // downloads clear ImageUrl, so this loop ends once every download has finished or given
        // up.
        do
        {
            waitingForTextures = false;
            for (int i = 0, c = this.m_OffersList.Count; i < c; ++i)
            {
                Offer offer = this.m_OffersList[i];
                if (!offer.ImageReceived)
                {
                    waitingForTextures = true;
                    break;
                }
            }
            if (waitingForTextures)
                yield return null;
        } while (waitingForTextures);

        //Show window
        GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.OFFER, true);

        yield break;
    }

    /// <summary>
    /// Reports each purchase amount to the server as a float and requests the offers again once the
    /// server answers.
    /// </summary>
    void OnPurchase(PurchaseInformation info)
    {
        Hashtable postData;

        JSONObject data = new JSONObject();
        data.AddField("amount", (float)info.Amount);
        NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/purchase_made/" + GameManager.Instance.GetPlayerId(), postData = new Hashtable { { "data", data.ToString() } },
            delegate (string response) 
            {
                RequestOffers();
            }, false, 0));
    }
    
    #endregion
}
