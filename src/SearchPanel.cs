/*
 * Runs gang and player searches against the server and lists up to 20 results as rows made from
 * the Search_Item prefab under _resultList. A click on a type button goes through SetSearchType,
 * which resets the panel and, for gangs, submits at once. Submit allows one request at a time,
 * guarded by m_SearchId, and its callbacks parse the JSON reply, build the rows and set m_SearchId
 * back to -1. The search type, name, average glory and both filter modes sit in static fields, so
 * Restore can rebuild and rerun the last search on a new panel instance. Friend buttons on player
 * rows are refreshed whenever GameManager raises accountUpdated.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SearchPanel : BaseTribePanel
{

    /// <summary>
    /// NONE shows the type selector and sends no request; GANG and PLAYER choose which request
    /// Submit sends.
    /// </summary>
    public enum eSearchType
    {
        NONE,
        GANG,
        PLAYER
    }

    public GameObject _searchBanner;
    public GameObject _searchInput;
    public GameObject _typeSelect;
    public GameObject _gangOptions;
    public GameObject _backButton;
    public GameObject _gangButton;
    public GameObject _playerButton;
    public GameObject _searchButton;
    public GameObject _openGangsToggle;
    public GameObject _showGangsToggle;
    public UIInput _averageGloryInput;
    public UILabel _averageGloryInputLabel;
    public UIInput _searchNameInput;
    public UILabel _resultsLabel;
    public GameObject _resultList;
    public UITable _resultListTable;
    public DisplayRudder _rudder;

    public int _searchStartValue = 500000;
    /// <summary>
    /// Fraction added to the average glory to form the gang band in UpdateResults; with 0.1 and
    /// glory 1000 the band is -1100 to 1100.
    /// </summary>
    public float _searchMarginPercent = 0.1f;

    private List<GameObject> m_CurrentResults = new List<GameObject>();
    /// <summary>
    /// Id of the search request in flight, or -1 when there is none. Submit does nothing while it
    /// is not -1, so each result handler and OnDisable must set it back.
    /// </summary>
    private int m_SearchId = -1;

    /// <summary>
    /// These statics outlive the panel instance and are read back by Restore; the glory and filter
    /// values are stored only when gang results arrive.
    /// </summary>
    private static eSearchType m_SearchType = eSearchType.NONE;
    private static string m_SearchName = string.Empty;
    private static int m_SearchAverageNotoriety = 0;

    private static GANGTYPE m_SGType = GANGTYPE.ALL;
    private static OPENTYPE m_SOType = OPENTYPE.OPENS_CLOSED;

    /// <summary>
    /// Live filter modes that follow the two toggles; Reset sets them to ONLY_AVAILABLE and
    /// JUST_OPENS.
    /// </summary>
    private GANGTYPE gangType = GANGTYPE.ALL;
    private OPENTYPE openType = OPENTYPE.OPENS_CLOSED;

    /// <summary>
    /// ALL adds full=true to the query and lets full gangs through the local filter; ONLY_AVAILABLE
    /// keeps gangs with members below MembersMax.
    /// </summary>
    private enum GANGTYPE
    {
        ALL = 0,
        ONLY_AVAILABLE = 1
    }

    /// <summary>
    /// JUST_OPENS adds open=true to the query and keeps only gangs with Type 0 and fastJoin;
    /// OPENS_CLOSED keeps both kinds.
    /// </summary>
    private enum OPENTYPE
    {
        OPENS_CLOSED = 0,
        JUST_OPENS = 1
    }



    /// <summary>
    /// One row of player results; ParsePlayerResults always passes 0 for gangPosition.
    /// </summary>
    struct PlayerSearchResult
    {
        public string playerId;
        public int gangPosition;
        public string clanName;
        public string tribeId;
        public int averageNotoriety;
        public bool godLike;
        public string fbID;
        public PlayerSearchResult(string _playerId, int _gangPosition, string _clanName, string _tribeId,
                int _averageNotoriety, bool _godLike, string _fbID)
        {
            playerId = _playerId;
            gangPosition = _gangPosition;
            clanName = _clanName;
            tribeId = _tribeId;
            averageNotoriety = _averageNotoriety;
            godLike = _godLike;
            fbID = _fbID;

            // An fbID that fails IsNumber is replaced by its base64 decoding through
            // NetworkManager.
            if (!fbID.IsNumber())
            {
                fbID = NetworkManager.DecodeFromBase64(fbID);
            }
        }
    }

    /// <summary>
    /// Hooks every button and input, then calls Reset before showing the type selector, because
    /// Reset hides _typeSelect. Last, the glory input is seeded with the troop level and copied
    /// into its label.
    /// </summary>
    void Awake()
    {

        if (_gangButton)
        {
            UIEventListener.Get(_gangButton).onClick += SetSearchType;
        }

        if (_playerButton)
        {
            UIEventListener.Get(_playerButton).onClick += SetSearchType;
        }

        if (_backButton)
        {
            // The back button shares the handler with the type buttons; SetSearchType(GameObject)
            // tells them apart by the sender.
            UIEventListener.Get(_backButton).onClick += SetSearchType; 
        }

        if (_searchButton)
        {
            UIEventListener.Get(_searchButton).onClick += Search;
        }

        if (_showGangsToggle)
        {
            UIEventListener.Get(_showGangsToggle).onClick += ChangeGangType;
        }

        if (_openGangsToggle)
        {
            UIEventListener.Get(_openGangsToggle).onClick += ChangeOpenSpot;
        }

        if (GameManager.Instance)
        {
            GameManager.accountUpdated += UpdateFriendStatus;
        }

        if(_rudder)
        {
            _rudder.Init( _rudder.gameObject);
        }

        // Reset touches _searchNameInput and both toggles without null checks, so they must be
        // assigned in the scene.
        Reset();
        NGUITools.SetActive(_typeSelect, true);

        if (_searchNameInput)
        {
            EventDelegate.Add(_searchNameInput.onSubmit, new EventDelegate.Callback(this.Submit));
        }

        if (_averageGloryInput)
        {
            EventDelegate.Add(_averageGloryInput.onChange, new EventDelegate.Callback(this.ChangeAverageGlory));
        }

        if (_averageGloryInputLabel && _averageGloryInput && GameManager.Instance)
        {
            _averageGloryInput.value = _averageGloryInputLabel.text = GameManager.Instance.GetTroopLevel().ToString();
        }

        ChangeAverageGlory();
    }

    /// <summary>
    /// Unhooks the listeners and cancels any pending search; callbacks that still arrive return
    /// early through their this == null check.
    /// </summary>
    void OnDestroy()
    {
        if (_searchNameInput)
        {
            EventDelegate.Remove(_searchNameInput.onSubmit, new EventDelegate.Callback(this.Submit));
        }

        if (_averageGloryInput)
        {
            EventDelegate.Remove(_averageGloryInput.onChange, new EventDelegate.Callback(this.ChangeAverageGlory));
        }

        if (_gangButton)
        {
            UIEventListener.Get(_gangButton).onClick -= SetSearchType;
        }
        if (_playerButton)
        {
            UIEventListener.Get(_playerButton).onClick -= SetSearchType;
        }
        if (_backButton)
        {
            UIEventListener.Get(_backButton).onClick -= SetSearchType;
        }
        if (_searchButton)
        {
            UIEventListener.Get(_searchButton).onClick -= Search;
        }
        if (_showGangsToggle)
        {
            UIEventListener.Get(_showGangsToggle).onClick -= ChangeGangType;
        }
        if (NetworkManager.Instance)
        {
            NetworkManager.Instance.CancelNetworkRequest(m_SearchId);
        }

        GameManager.accountUpdated -= UpdateFriendStatus;
    }
    
	/// <summary>
	/// Clearing m_SearchId here matters: if the panel is disabled mid-request, a stale id would
	/// make every later Submit return at once.
	/// </summary>
	private void OnDisable()
	{
        if (NetworkManager.Instance)
        {
            NetworkManager.Instance.CancelNetworkRequest(m_SearchId);
            m_SearchId = -1;
        }
	}

	/// <summary>
	/// Clears the name, puts both filters back to their defaults, hides every section including the
	/// type selector and destroys the rows. It leaves the statics and m_SearchId alone.
	/// </summary>
	private void Reset()
    {
        _searchNameInput.value = string.Empty;
        ChangeAverageGlory();

        ChangeGangType(GANGTYPE.ONLY_AVAILABLE);
        ChangeOpenSpot(OPENTYPE.JUST_OPENS);

		NGUITools.SetActive(_typeSelect, false);
        NGUITools.SetActive(_searchBanner, false);
        NGUITools.SetActive(_searchInput, false);
        NGUITools.SetActive(_gangOptions, false);

        ClearCurrentResults();
    }

    /// <summary>
    /// SetSearchType goes first because its Reset clears the name and filters, which are written
    /// back afterwards before the search is sent again.
    /// </summary>
    public void Restore()
    {
        SetSearchType(m_SearchType);
        _searchNameInput.value = m_SearchName;
        _averageGloryInput.value =  _averageGloryInputLabel.text = m_SearchAverageNotoriety.ToString();
        ChangeGangType(m_SGType);
        ChangeOpenSpot(m_SOType);

		Search(null);
    }

	/// <summary>
	/// Maps the clicked button to a search type; any other sender is ignored.
	/// </summary>
	private void SetSearchType(GameObject go)
    {
        if (go == _gangButton)
        {
            SetSearchType(eSearchType.GANG);
        }
        else if (go == _playerButton)
        {
            SetSearchType(eSearchType.PLAYER);
        }
        else if (go == _backButton)
        {
            SetSearchType(eSearchType.NONE);
        }
	}

    /// <summary>
    /// Every choice starts from Reset, so only the sections of the chosen type end up visible.
    /// </summary>
    public void SetSearchType(eSearchType type)
    {
        Reset();
        m_SearchType = type;
        switch (m_SearchType)
        {
            default:
                break;
            case eSearchType.PLAYER:
		        NGUITools.SetActive(_searchBanner, true);
		        NGUITools.SetActive(_searchInput, true);
                if (_searchInput)
                {
                    // For players the input sits centred; for gangs it is moved 380 units right,
                    // and _gangOptions is shown alongside.
                    _searchInput.transform.localPosition = Vector3.zero;
                }
                _resultsLabel.text = Language.Get("UI_LABEL_SEARCH_PLAYERS");
                PirateEventCreator.StartTimetrack("player_search");
                break;
			case eSearchType.GANG:
                PirateEventCreator.StopTimetrack("player_search");
		        NGUITools.SetActive(_searchBanner, true);
		        NGUITools.SetActive(_searchInput, true);
		        NGUITools.SetActive(_gangOptions, true);
                if (_searchInput)
                {
                    _searchInput.transform.localPosition = new Vector3(380.0f, 0.0f, 0.0f);
                }
                _resultsLabel.text = Language.Get("UI_BUTTON_SEARCH_GANGS");
                // The gang search is sent at once with the name Reset has just cleared.
                Submit();
                break;
            case eSearchType.NONE:
                PirateEventCreator.StopTimetrack("player_search");
                NGUITools.SetActive(_typeSelect, true);
                break;
        }
    }

    /// <summary>
    /// UpdateResults reads the glory from this label, not from the input, so the two must stay in
    /// step.
    /// </summary>
    private void ChangeAverageGlory()
    {
        if (_averageGloryInputLabel && _averageGloryInput)
        {
            _averageGloryInputLabel.text = _averageGloryInput.value;
        }
    }

    /// <summary>
    /// A toggle click flips the current mode; the clicked object is not used.
    /// </summary>
    private void ChangeGangType(GameObject go)
    {
        switch(gangType)
        {
            case GANGTYPE.ALL: 
                ChangeGangType(GANGTYPE.ONLY_AVAILABLE);
                break;
            case GANGTYPE.ONLY_AVAILABLE:
                ChangeGangType(GANGTYPE.ALL);
                break;
        }
    }

    /// <summary>
    /// The UIToggle is written only when its value differs: checked for ALL, unchecked for
    /// ONLY_AVAILABLE.
    /// </summary>
    private void ChangeGangType(GANGTYPE type)
    {
        switch(type)
        {
            case GANGTYPE.ALL:
                if(!_showGangsToggle.GetComponent<UIToggle>().value)
                    _showGangsToggle.GetComponent<UIToggle>().value = true;
                break;
            case GANGTYPE.ONLY_AVAILABLE:
                if(_showGangsToggle.GetComponent<UIToggle>().value)
                    _showGangsToggle.GetComponent<UIToggle>().value = false;
                break;
            default:
                break;
        }
        
        gangType = type;
        
    }

    private void ChangeOpenSpot(GameObject go)
    {
        switch(openType)
        {
            case OPENTYPE.JUST_OPENS:
                ChangeOpenSpot(OPENTYPE.OPENS_CLOSED);
                break;
            case OPENTYPE.OPENS_CLOSED:
                ChangeOpenSpot(OPENTYPE.JUST_OPENS);
                break;
        }
    }

    /// <summary>
    /// Checked for JUST_OPENS, unchecked for OPENS_CLOSED; the mode is stored whatever the toggle
    /// held.
    /// </summary>
    private void ChangeOpenSpot(OPENTYPE type)
    {
        switch(type){
            case OPENTYPE.JUST_OPENS:
                if(!_openGangsToggle.GetComponent<UIToggle>().value)
                    _openGangsToggle.GetComponent<UIToggle>().value = true;
                break;
            case OPENTYPE.OPENS_CLOSED:
                if(_openGangsToggle.GetComponent<UIToggle>().value)
                    _openGangsToggle.GetComponent<UIToggle>().value = false;
                break;
            default:
                break;
        }
        
        openType = type;
    }

    private void Search(GameObject go)
    {
        Submit();
    }

    /// <summary>
    /// Starts the request for the current search type. The visible list is cleared and the banner
    /// and options stay hidden until a result handler shows them again.
    /// </summary>
    private void Submit()
    {
        if (m_SearchId != -1)
        {
            return;
        }

        // The name is kept as typed (for Restore and the labels) and sent base64-encoded.
        m_SearchName = _searchNameInput ? _searchNameInput.value : string.Empty;

        switch (m_SearchType)
        {
            case eSearchType.GANG:
                // With JUST_OPENS and ALL the path is "/tribes?search=<escaped base64
                // name>&open=true&full=true"; with ONLY_AVAILABLE the full part is left out.
                m_SearchId = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/tribes?search=" + WWW.EscapeURL(NetworkManager.EncodeToBase64(m_SearchName))
                                               + (openType == OPENTYPE.JUST_OPENS ? "&open=true" : string.Empty)
                                               + (gangType == GANGTYPE.ALL ? "&full=true" : string.Empty), null, (resp) => {
                    // The reply may arrive after the panel is destroyed; Unity's null test on this
                    // catches that.
                    if (this == null) { return; }

                    JSONObject callResult = new JSONObject(resp);
                    List<TribeData> results = new List<TribeData>();
                    ParseTribeResults(callResult, ref results);
                    UpdateResultsLabel();
                    UpdateResults(results);
                }));
                break;
            case eSearchType.PLAYER:
                // The typed name, spaces removed, needs at least 2 characters; on failure no
                // request is sent and m_SearchId stays -1.
                int nameLength = (_searchNameInput ? _searchNameInput.value : string.Empty).Replace(" ", string.Empty).Length;
                // A name of " a " counts as 1 character and is refused with a message.
                if (nameLength < 2)
                {
                    string message = Language.Get("UI_LABEL_MINIMUM_CHARACTERS").Replace("{X}", "2");
                    GUIManager.Instance.ShowImportantMessage(message);
                    return;
                }

                m_SearchId = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/player_search/" + GameManager.Instance.GetPlayerId(), 
                                               new Hashtable { { "name", NetworkManager.EncodeToBase64(m_SearchName) } }, 
                                               (resp) =>
                    {
                        if (this == null)
                        {
                            return;
                        }
                        JSONObject callResult = new JSONObject(resp);
                        List<PlayerSearchResult> results = new List<PlayerSearchResult>();
                        ParsePlayerResults(callResult, ref results);
                        UpdateResultsLabel();
                        UpdateResults(results);
                }));
                break;
        }

        // These steps run even for NONE, where no request was sent.
        if (_rudder)
        {
            _rudder.SetActive(true);
        }
        NGUITools.SetActive(_searchBanner.gameObject, false);
        NGUITools.SetActive(_gangOptions.gameObject, false);
        ClearCurrentResults();
    }

    /// <summary>
    /// Adds one PlayerSearchResult for each entry in the "players" array. Null entries and entries
    /// without _id are skipped, missing fields default to an empty string or 0, and godLike is true
    /// only when lighthouse_level is above 1.
    /// </summary>
    private void ParsePlayerResults(JSONObject fromServer, ref List<PlayerSearchResult> p_results)
    {
        int arrayCount = 0;
        if (fromServer.HasField("players"))
        {
            if (fromServer["players"].isContainer)
            {
                arrayCount = fromServer["players"].list.Count;
                for (int i = 0; i < arrayCount; i++)
                {

                    JSONObject result = fromServer["players"].list[i];
                    if (result == null || !result.HasField("_id"))
                    {
                        continue;
                    }
                    p_results.Add(new PlayerSearchResult(result["_id"].str,
                            0,
                            result["name"] == null ? string.Empty : result["name"].str,
                            result["tribe"] == null ? string.Empty : result["tribe"].str,
                            result["notoriety"] == null ? 0 : (int)result["notoriety"].n,
                            result["lighthouse_level"] != null && result["lighthouse_level"].n > 1.0f,
                            result["facebook_id"] == null ? string.Empty : result["facebook_id"].str));
                }
            }
        }
    }

    /// <summary>
    /// Filters and orders the gang results against the typed average glory, then builds the rows. A
    /// glory label that is not an integer counts as 0 and resets both the input and the label to
    /// "0".
    /// </summary>
    private void UpdateResults(List<TribeData> p_results)
    {
        ClearCurrentResults();
        int averageGlory;
        if (!int.TryParse(_averageGloryInputLabel.text, out averageGlory))
        {
            averageGlory = 0;
            _averageGloryInput.value =  _averageGloryInputLabel.text = "0";
        }

        // The statics are saved only here, so Restore replays the filters of the last gang search
        // that got an answer.
        m_SearchAverageNotoriety = averageGlory;
        m_SGType = gangType;
        m_SOType = openType;

        if (_rudder)
        {
            _rudder.SetActive(false);
        }
         
        if (p_results.Count > 0)
        {
	        // Sorted by AverageNotoriety, highest first.
	        p_results.Sort ( (a, b) => b.AverageNotoriety.CompareTo(a.AverageNotoriety) );
	        List<TribeData> s_filteredResults = new List<TribeData>();
	        int isn = 0;
	        float marginSearchStart = averageGlory + (averageGlory * _searchMarginPercent);
	        
	        foreach(TribeData a in p_results) {
		        isn = (int)a.AverageNotoriety;
		        // First pass: keep gangs inside the band that also pass the availability and open
		        // filters, at most 20.
		        if(isn >= -marginSearchStart && isn <= marginSearchStart) {
					if(gangType == GANGTYPE.ALL || a.members < a.MembersMax) {
					 	if(openType == OPENTYPE.OPENS_CLOSED || (a.Type == 0 && a.fastJoin)) {
					 		s_filteredResults.Add(a);
					 		if(s_filteredResults.Count >= 20) {
					 		 break;	
					 		}
					 	}
					}
		        }
	        }
	        // Second pass: from the last kept gang onward, add gangs not yet kept that pass the
	        // same two filters, still capped at 20.
	        if(s_filteredResults.Count != 0) { //If we found the right range of glory add everything
		        int lastIndex = p_results.LastIndexOf(s_filteredResults[s_filteredResults.Count-1]);
		        for(int ip = lastIndex; ip < p_results.Count; ip++) {
			        if(!s_filteredResults.Contains(p_results[ip])) {
						if(gangType != GANGTYPE.ALL && 
							(p_results[ip].members >= p_results[ip].MembersMax)) { 
							continue;
						}
						if(openType != OPENTYPE.OPENS_CLOSED && (p_results[ip].Type != 0 || !p_results[ip].fastJoin)) {
							continue;
						}
			        	s_filteredResults.Add(p_results[ip]);
			        	if(s_filteredResults.Count >= 20) {
							break;
						}
			        }
		        }
	        } else if(s_filteredResults.Count <= 0) {
	        
	        	s_filteredResults.AddRange(p_results);
	        
		        // With glory 100: [5000, 3000] all lie at or above it and are reversed to [3000,
		        // 5000]; [5000, 3000, -500] has its entries before -500 removed, leaving [-500].
		        // If the top entry does not exceed the glory, the order is kept.
		        if(p_results[0].AverageNotoriety > averageGlory) {
		        	if(p_results[p_results.Count-1].AverageNotoriety >= averageGlory) {
		        		s_filteredResults.Reverse();
		        	} else {
				        int removeUntil = -1;
				        foreach(TribeData a in s_filteredResults) {
					        if(a.AverageNotoriety < averageGlory) {
							 	removeUntil = s_filteredResults.IndexOf(a);
							 	break;
							}
				        }
				        if(removeUntil != -1) {
							s_filteredResults.RemoveRange(0, removeUntil);
						}
					}
		        }
	        }

            UpdateTribeResults(s_filteredResults);
        }
        else if (string.IsNullOrEmpty(m_SearchName))
        {
            // An empty reply to a search without a name hides the label; with a name, it says no
            // results were found.
            NGUITools.SetActive(_resultsLabel.gameObject, false);
        }
        else
        {
            NGUITools.SetActive(_resultsLabel.gameObject, true);
            _resultsLabel.text = Language.Get("UI_LABEL_NO_RESULTS_FOR").Replace("{X}", m_SearchName);
        }

		NGUITools.SetActive(_searchBanner.gameObject, true);
		NGUITools.SetActive(_gangOptions.gameObject, true);

        // Frees the guard so the next Submit can run.
        m_SearchId = -1;
    }

    /// <summary>
    /// Builds one row per gang, at most 20.
    /// </summary>
    private void UpdateTribeResults(List<TribeData> p_Results)
    {
        TribeListItem tli;
        GameObject go;
        SearchItem s;
        if (!p_Results.IsNullOrEmpty())
        {
            var prefab = Resources.Load("GUI/Buttons/Search_Item");
            if (prefab != null || _resultList != null && _resultList.transform != null)
            {
                int ii = 0;
                bool hasLastTribe = false;
                if (!string.IsNullOrEmpty(GameManager.Instance.getTribeId()))
                {
                    hasLastTribe = true;
                }
                foreach (var result in p_Results)
                {
                    go = Instantiate(prefab) as GameObject;
                    tli = go.GetComponent<TribeListItem>();
                    s = go.GetComponent<SearchItem>();
                    NGUITools.SetActive(s._gangObject, true);
                    NGUITools.SetActive(s._playerObject, false);
                    if (go != null)
                    {
                        // A player who already has a tribe id, or a gang that is not Type 0 or
                        // lacks fastJoin, gets a blue info button; otherwise the button is a green
                        // Join.
                        if (hasLastTribe || result.Type != 0 || !result.fastJoin)
                        {
                            tli.moreButtonBackgroundSprite.spriteName = "BUTTON_RectangleButtonBlue";
                            tli.moreButtonLabel.text = Language.Get("TAB_INFO", "Buildings");
                            UIEventListener.Get(tli.MoreButton).onClick += OnTribeInfoClicked;
                        }
                        else
                        {
                            tli.moreButtonBackgroundSprite.spriteName = "BUTTON_RectangleButtonGreen";
                            tli.moreButtonLabel.text = Language.Get("UI_JOIN");
                            UIEventListener.Get(tli.MoreButton).onClick += OnTribeJoinClicked;
                        }
                        ii++;
                        go.transform.parent = _resultList.transform;
                        go.transform.localPosition = Vector3.zero;
                        go.transform.localScale = Vector3.one;
                        if (tli)
                        {
                            UpdateTribeItem(result, tli);
                            // The click handlers find the gang through this TribeId on the row's
                            // TribeListItem.
                            tli.TribeId = result.id;
                            tli.parentPanel = this;
                        }

                        m_CurrentResults.Add(go);
                    }
                    if (ii >= 20)
                    {
                        _resultListTable.repositionNow = true;
                        break;
                    }
                }
                _resultListTable.repositionNow = true;
            }
        }
    }

    /// <summary>
    /// Builds up to 20 player rows, marks the player's own row and then sets the friend buttons.
    /// </summary>
    private void UpdateResults(List<PlayerSearchResult> p_Results)
	{
        ClearCurrentResults();
        if (_rudder)
        {
            _rudder.SetActive(false);
		}

        GameObject go;
        TopListItem tli;
        GangLogo gl;
        SearchItem s;
        int ii = 0;
        var prefab = Resources.Load("GUI/Buttons/Search_Item");
		if (prefab != null)
        {
            if (_resultList != null && _resultList.transform != null)
            {
                foreach (var result in p_Results)
                {
                    go = Instantiate(prefab) as GameObject;
                    tli = go.GetComponent<TopListItem>();
                    gl = go.GetComponent<GangLogo>();
                    s = go.GetComponent<SearchItem>();
                    NGUITools.SetActive(s._gangObject, false);
                    NGUITools.SetActive(s._playerObject, true);
                    // SetPlayerId and IsSelf run before the go != null test, so they assume the
                    // prefab was instantiated.
                    s.SetPlayerId(result.playerId);
                    s.IsSelf(result.playerId == GameManager.Instance.GetPlayerId());
                    if (go != null)
                    {
                        ii++;
                        go.transform.parent = _resultList.transform;
                        go.transform.localPosition = Vector3.zero;
                        go.transform.localScale = Vector3.one;
                        if (tli && gl)
                        {
                            UpdatePlayerItem(result, tli, gl);
                        }

                        m_CurrentResults.Add(go);
                    }
                    if (ii >= 20)
                    {
                        _resultListTable.repositionNow = true;
                        break;
                    }
                }
				if( _resultListTable ) {
					_resultListTable.repositionNow = true;
				}
            }
        }

        // The text set here replaces the one UpdateResultsLabel wrote just before.
        if (ii == 0)
        {
            if (string.IsNullOrEmpty(m_SearchName))
            {
                NGUITools.SetActive(_resultsLabel.gameObject, false);
            }
            else
            {
                NGUITools.SetActive(_resultsLabel.gameObject, true);
                _resultsLabel.text = Language.Get("UI_LABEL_NO_RESULTS_FOR").Replace("{X}", m_SearchName);
            }
        }

        UpdateFriendStatus();
        NGUITools.SetActive(_searchBanner.gameObject, true);

        m_SearchId = -1;
    }

    /// <summary>
    /// Fills the labels and gang logo of one row; BGMe is shown only on the player's own row and
    /// BGGrey only on the others.
    /// </summary>
    private void UpdatePlayerItem(PlayerSearchResult p_Result, TopListItem item, GangLogo itemlogo)
    {
        if (item == null)
        {
            return;
        }
        if (item.ClanNameLabel)
        {
            item.ClanNameLabel.text = p_Result.clanName;
        }
        if (item.ClanNotorietyLabel)
        {
            item.ClanNotorietyLabel.text = p_Result.averageNotoriety.ToString();
        }
        if (item.ClanPositionLabel)
        {
            item.ClanPositionLabel.text = p_Result.gangPosition.ToString();
        }

        item.PlayerId = p_Result.playerId;
        if (itemlogo)
        {
            itemlogo.SetID(p_Result.tribeId, true);
        }

        bool self = p_Result.playerId == GameManager.Instance.GetPlayerId();
        if (item.BGGrey)
        {
            NGUITools.SetActive(item.BGGrey, !self);
        }
        if (item.BGMe)
        {
            NGUITools.SetActive(item.BGMe, self);
        }
    }

    /// <summary>
    /// For each row with a player id: a cached friend gets REMOVE, a sender of a received friend
    /// request gets PENDING, and anyone else gets ADD. The friend check comes first.
    /// </summary>
    private void UpdateFriendStatus()
    {
        foreach (var item in m_CurrentResults)
        {
            var topItem = item.GetComponent<TopListItem>();
            var searchItem = item.GetComponent<SearchItem>();

            if (!topItem || !searchItem || string.IsNullOrEmpty(topItem.PlayerId))
            {
                continue;
            }

            if (GameManager.Instance.GetCachedFriends().Any(fr => fr.id == topItem.PlayerId))
            {
                searchItem.Status = SearchItem.FriendStatus.REMOVE;
                continue;
            }

            if (GameManager.Instance.receivedFriendRequests.Any(p => p.invite_from == topItem.PlayerId))
            {
                searchItem.Status = SearchItem.FriendStatus.PENDING;
            }
            else
            {
                searchItem.Status = SearchItem.FriendStatus.ADD;
            }
        }
    }

    private void ClearCurrentResults()
    {
        for (int ii = 0; ii < m_CurrentResults.Count; ii++)
        {
            // DestroyImmediate removes the old rows at once, so they are gone before new rows are
            // added and the table repositions.
            DestroyImmediate( m_CurrentResults[ii] );
        }
        m_CurrentResults.Clear();
    }

    /// <summary>
    /// Walks up from the clicked button to its TribeListItem, logs a join event and sends a
    /// fastjoin action with the player id as JSON under "data".
    /// </summary>
    private void OnTribeJoinClicked(GameObject obj)
    {
        TribeListItem item = obj.transform.parent.GetComponentInParent<TribeListItem>();
		if (!item) {
			return;
		}

		if(EventManager.Instance) {
			EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Join, item.TribeId));
		}

		JSONObject param = new JSONObject(JSONObject.Type.OBJECT);
		param.AddField("action", "fastjoin");
		param.AddField("playerid", GameManager.Instance.GetPlayerId());
		if(NetworkManager.Instance) {
			NetworkManager.Instance.BeginNetworkRequest(new OutboundTribeRequest(item.TribeId,
			                                            new Hashtable { { "data", param.Print() } }, 
			                                            OnTribeJoin));
		}
    }

    private void OnTribeInfoClicked(GameObject obj)
    {
        TribeListItem item = obj.transform.parent.GetComponentInParent<TribeListItem>();
        if (!item)
        {
            return;
        }

        GUIManager.Instance.ShowProfile(item.TribeId, PanelContainer.ContainerID.GANGPROFILE);
    }

    /// <summary>
    /// When the reply names a tribe, it becomes the player's tribe id if it differs; the gang
    /// profile opens only for a non-empty id.
    /// </summary>
    private void OnTribeJoin(string resp){
        if(this == null) {
			return;
        }
		string tribeID = null;
		var js = new JSONObject(resp);
		if(js["tribe"] != null) {
			tribeID = js["tribe"].str;
			if(GameManager.Instance.getTribeId() != tribeID)
            {
				GameManager.Instance.setTribeId(tribeID);
            }
        }

		if(!string.IsNullOrEmpty(tribeID)){
            GUIManager.Instance.ShowProfile(tribeID, PanelContainer.ContainerID.GANGPROFILE);
        }
	}

    /// <summary>
    /// With no search name the label is hidden; otherwise it shows the name.
    /// </summary>
    private void UpdateResultsLabel()
    {
        if (string.IsNullOrEmpty(m_SearchName))
        {
            NGUITools.SetActive(_resultsLabel.gameObject, false);
        }
        else
        {
            // The name goes in as typed, not base64-encoded.
            _resultsLabel.text = Language.Get("UI_RESULTS_FOR").Replace("{X}", m_SearchName);
            NGUITools.SetActive(_resultsLabel.gameObject, true);
        }
    }
}
