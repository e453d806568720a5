/*
 * Lets the player choose a display name. Each edit in the input has emoji stripped. OkClicked
 * cleans and checks the name locally, shows the rudder as a waiting indicator and posts the name
 * to the server. OnUsernameCheckCallback then either applies the name (tutorial) or buys a rename
 * item (after the tutorial). If the name is not accepted, it shows the server's suggestion and an
 * in-use notice that Update hides after six seconds. The isValidating flag blocks repeated submits
 * until the callback or a local rejection clears it.
 */
using System.Collections;
using UnityEngine;

public class PlayerNaming : MonoBehaviour
{
	#region Exposed to inspector variables
	public UILabel			nameLbl;
	public UILabel			header;
	public GameObject		 _alreadyInUse;
	
	public GameObject		rudderParent;
	public DisplayRudder	rudderScript;
	public UIInput			InputScript;

	public GameObject		_inTutorial;
	public GameObject		_outOfTutorial;
	public UILabel			_outOfTutorialOkLabel;
	#endregion

	#region Private variables
	/// <summary>
	/// Set when OK is pressed. Cleared on each local rejection and at the end of the callback, so
	/// clicks made while a request is pending are ignored.
	/// </summary>
	private bool			isValidating = false;
	/// <summary>
	/// Seconds the in-use notice has been visible. The callback resets it to zero each time the
	/// notice is shown.
	/// </summary>
	private float			timeUntilAvailable = 0f;
	/// <summary>
	/// Incremented on each rejected name during the FTUE_Narrative tutorial, up to a maximum of 9.
	/// </summary>
	private int				_tipIndexInNameField = 0;
	// The store item a rename out of the tutorial is paid with, as the panel's prefab names it.
	[SerializeField]
	private string			_outOfTutorialVirtualItemKey;
	#endregion

	/// <summary>
	/// Registered on the input's onChange in Awake. It rewrites the value currently being edited
	/// with emoji removed.
	/// </summary>
	void OnInputChange()
	{
		if (UIInput.current == null)
		{				
			return;
		}				
		UIInput.current.value = NetworkManager.RemoveEmoji(UIInput.current.value);
	}

	#region Unity event functions
	void Awake()
	{
	    if (InputScript)
	        EventDelegate.Add(InputScript.onChange, OnInputChange);
	}
	#region Init
	void Start()
	{
        // Both panels are hidden first, then only the one matching the tutorial state is shown.
        SetVisibleStateCommonSpawnPlayerContent(false);

        if (IsTutorialState())
        {
            if ( _inTutorial != null )
            {
                NGUITools.SetActive( _inTutorial, true );
            }
        }
        else
        {
            if (_outOfTutorial != null)
            {
                NGUITools.SetActive(_outOfTutorial, true);
            }
            
            // The OK label shows the formatted store price of the rename item. It keeps its prefab
            // text when there is no store data.
            if (_outOfTutorialOkLabel != null && PurchaseManager.Instance != null)
            {
                StoreData info = PurchaseManager.Instance.getStoreDataByItemID(_outOfTutorialVirtualItemKey);
                
                if (info != null)
                {
                    _outOfTutorialOkLabel.text = info.formattedPrice;
                }
            }
        }
        if (nameLbl != null)
        {
            nameLbl.text = GameManager.Instance.GetPlayerName();
        }

        if (header != null)
        {
	        header.text = Language.Get("ENTER_NAME", "Tutorial");	
        }

		if (rudderScript)
		{	
			rudderScript.Init(rudderParent);
		}
	}

    private void SetVisibleStateCommonSpawnPlayerContent(bool state)
    {
        NGUITools.SetActive(_inTutorial, state);
        NGUITools.SetActive(_outOfTutorial, state);
    }
    #endregion Init
    void Update()
	{
		if (_alreadyInUse != null && _alreadyInUse.activeSelf)
		{
			timeUntilAvailable += Time.deltaTime;
			// After 6 accumulated seconds the notice is hidden. The timer is left as is here and
			// reset only when the notice is shown again.
			if (timeUntilAvailable >= 6)
			{
				NGUITools.SetActive(_alreadyInUse, false);
			}
		}
	}
	#endregion

	#region Buttons events
	public void OkClicked()
    {
        if (isValidating)
	        return;
        isValidating = true;
        // Sanitizing and then trimming happen before the checks, so a name of only spaces counts
        // as empty.
        nameLbl.text = NetworkManager.SanitizeText(nameLbl.text);
        nameLbl.text = nameLbl.text.Trim();

        if (string.IsNullOrEmpty(nameLbl.text))
	    {
	        isValidating = false;
	        string playerNameEmpty = Language.Get("ERROR_PLAYER_NAME_EMPTY", "Errors");
			GUIManager.Instance.ShowImportantMessage(playerNameEmpty);

	        return;
	    }

	    if ( NetworkManager.Instance.HasBadWords( nameLbl.text ) )
        {
            isValidating = false;
            string swearWords = Language.Get( "ERROR_PLAYER_NAME_CONTAINS_BAD_WORDS", "Errors" );
			GUIManager.Instance.ShowImportantMessage(swearWords);

            return;
        }

        // Any name beginning with "admin" in any letter case, for example "AdminBob", is rejected
        // with the bad-words message.
        if ( nameLbl.text.ToLowerInvariant().StartsWith( "admin" ) )
        {
            isValidating = false;
            string swearWords = Language.Get( "ERROR_PLAYER_NAME_CONTAINS_BAD_WORDS", "Errors" );
			GUIManager.Instance.ShowImportantMessage(swearWords);

            return;
        }

        // The rudder is shown and both panels are hidden while the request runs. The callback
        // reverses this.
        if (rudderScript)
        {
            rudderScript.SetActive(true, 50);
            SetVisibleStateCommonSpawnPlayerContent(false);
        }

        // The name is URL-escaped before it goes into the JSON payload.
        string encodedName = NetworkManager.EscapeUrl(nameLbl.text);
        JSONObject requestData = new JSONObject(JSONObject.Type.OBJECT);
        requestData.AddField("name", encodedName);
        requestData.AddField("idfa", ToolKit.GetIdfa());

        if (_alreadyInUse != null)
        {
            NGUITools.SetActive(_alreadyInUse, false);
        }

        // Outside the tutorial the name is only checked; during it, the identity endpoint is used.
        // The player id is appended, as in "/check_name/" + id.
        string endpoint = !IsTutorialState() ? "/check_name/" : "/playeridentity/";
        Hashtable parameters = new Hashtable();
        parameters.Add("data", requestData.Print(false));
        NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(endpoint + GameManager.Instance.GetPlayerId(), parameters, OnUsernameCheckCallback, false));
    }
	#endregion

	#region Logic functions
	private bool IsTutorialState()
	{
		return !GameManager.Instance.IsMainTutorialCompleted() ||
				TutorialsManager.Instance.AnyMainTutorialsLeftToDo();
	}

	private void OnUsernameCheckCallback( string result )
    {
        SetVisibleStateCommonSpawnPlayerContent(false);
        
        if (rudderScript)
        {
            rudderScript.SetActive(false);
        }

        if (IsTutorialState())
        {
            NGUITools.SetActive(_inTutorial, true);
        }
        else
        {
            NGUITools.SetActive(_outOfTutorial, true);
        }
        
        // Both default to the typed name, which is used when the response lacks "name" or
        // "name_suggestion".
        string availableName = nameLbl.text;
        string nameToDisplay = nameLbl.text;
        bool available = false;
        
        // An empty result, the text "offline", or JSON that is null or falsy all count as
        // available.
        if (!string.IsNullOrEmpty(result) && result != "offline")
        {
            JSONObject JSONResult = new JSONObject(result);
        
            if (!JSONResult || JSONResult.IsNull)
            {
                available = true;
            }
            else
            {
                available = JSONResult.GetBool("available");
                availableName = JSONResult.GetString("name", availableName);
                nameToDisplay = JSONResult.GetString("name_suggestion", nameToDisplay);
            }
        }
        else
        {
            available = true;
        }
        
        // Outside the tutorial, a name equal to the current one is treated as unavailable, so no
        // purchase is made for an unchanged name. During the tutorial it is accepted.
        if (available && (availableName != GameManager.Instance.LocalPlayerData.GetPlayerName() ||
                IsTutorialState()))
        {
            if (!IsTutorialState())
            {
                // After the tutorial the name is not set here. It is stored in nameForTutorial and
                // the rename item's purchase is started, then this object is destroyed.
                GameManager.Instance.nameForTutorial = availableName;
                PurchaseManager.Instance.PurchaseVirtualItem(_outOfTutorialVirtualItemKey);
                Destroy(gameObject);
                return;
            }
            else
            {
                // In the tutorial the name is applied at once. The player-name HUD element is
                // shown only if the main tutorial is complete, and the stronghold naming step is
                // reported as clicked.
                GameManager.Instance.LocalPlayerData.SetPlayerName(availableName);
                Destroy(gameObject);
                HUDElement.ShowElement(eHUDElement.PLAYER_NAME, GameManager.Instance.IsMainTutorialCompleted());

                TutorialElementDescriptor element = new TutorialElementDescriptor();
                element.element = eHLElement.NAME_STRONGHOLD_BUTTON;
                TutorialsManager.Instance.TutorialElementClicked(element);
            }
        }
        else
        {
            // Name not available
            nameLbl.text = nameToDisplay;
            // The suggested name replaces both the label and the input so the player can resubmit
            // it.
            InputScript.value = nameToDisplay;
        
            if (_alreadyInUse != null)
            {
                if (IsTutorialState())
                {
                    TutorialsManager.Tutorial tutorial = TutorialsManager.Instance.GetCurrentRunningTutorial();

                    if (tutorial == TutorialsManager.Tutorial.FTUE_Narrative)
                    {
                        if (_tipIndexInNameField < 9)
                        {
                            _tipIndexInNameField++;
                        }
                    }
                }
                NGUITools.SetActive(_alreadyInUse, true);
            }
            // Restarting the timer gives the notice a full six seconds.
            timeUntilAvailable = 0f;
        }
        
        // Reached on the tutorial and not-available paths. The purchase path returns earlier but
        // destroys this object.
        isValidating = false;
    }
    #endregion
}
