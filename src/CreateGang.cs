/*
 * Shows a form that either creates a new tribe or edits the current tribe's info. Both modes share
 * one set of emblem, gang-type and notoriety fields. InitTribeCreation picks the mode: creation
 * resets the fields and shows the create button, while update hides the name box and fills the
 * fields from a server reply. On its first call it also rebuilds three grids of selection buttons,
 * each handed this panel as parentPanel; the Set* setters store a choice and redraw the banner
 * preview. CreateTribe and UpdateTribe check the input, pack the same fields into JSON and post
 * them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CreateGang : BaseTribePanel
{
	public GameObject createTribeButton;
	public UISprite createTribeBGLeft;
	public UISprite createTribeBGRight;
	public UISprite createTribeBGCenter;
	public UISprite createTribeIcon;
	public UISprite createTribeEdge;
	public UISprite createTribeSymbol;

	public UILabel gangTypeText;

	public GameObject cancelButton;
	public GameObject applyButton;

	public GameObject nameBox;
	public GameObject gangTypeButton;

	public UIInput nameBoxInput;
	public UILabel bannerNameText;

	public UILabel descBoxText;
	public UILabel notorietyRequiredLabel;

	/// <summary>
	/// Sent as gang_type; NextGangType sets 1 only for the invitation choice and 0 for the other
	/// two.
	/// </summary>
	private int gangTypeID;

	/// <summary>
	/// Position in the three-step type cycle: 0 is on request, 1 is invitation, 2 is open.
	/// UpdatetGangtypeText reads it together with joinWithoutRequest to pick the label.
	/// </summary>
	private int gangTypeSelectIndex;
	private bool joinWithoutRequest;

	/// <summary>
	/// Makes the grid rebuild in InitTribeCreation happen once per panel instance.
	/// </summary>
	private bool symbolsCreated = false;

	public Transform symbolGrid;
	public Transform primaryGrid;
	public Transform secondaryGrid;

	public UIInput NameInput;
	public UIInput DescriptionInput;
	public UIInput NotorietyInput;

	public DisplayRudder _mainRudderScript;

	/// <summary>
	/// A value of -1 means no create request is pending. CreateTribe stores the request id here and
	/// ignores clicks until the reply sets it back to -1.
	/// </summary>
	private int _sendRequestID = -1;

	/// <summary>
	/// These defaults match Reset. On the update path the server reply overrides them, falling back
	/// to Gold and Ivory when a color field is absent.
	/// </summary>
	private EmblemColor emblemPrimaryColor = EmblemColor.DarkBlue;
	private EmblemColor emblemSecondaryColor = EmblemColor.LightGreen;
	private int emblemSymbol = 1;

	/// <summary>
	/// Each click hook added here is removed again in OnDestroy, so a new hook needs a matching
	/// removal there.
	/// </summary>
	private void Start()
	{
		if (createTribeButton)
		{
			UIEventListener.Get(createTribeButton).onClick += CreateTribe;
		}

		if (gangTypeButton)
		{
			UIEventListener.Get(gangTypeButton).onClick += NextGangType;
		}

		if (cancelButton)
		{
			UIEventListener.Get(cancelButton).onClick += CancelCreateUpdateTribe;
		}
		if (applyButton)
		{
			UIEventListener.Get(applyButton).onClick += UpdateTribe;
		}


		if (_mainRudderScript)
		{
			_mainRudderScript.Init(gameObject);
		}
	}

	private void OnDestroy()
	{
		if (createTribeButton)
		{
			UIEventListener.Get(createTribeButton).onClick -= CreateTribe;
		}

		if (gangTypeButton)
		{
			UIEventListener.Get(gangTypeButton).onClick -= NextGangType;
		}

		if (cancelButton)
		{
			UIEventListener.Get(cancelButton).onClick -= CancelCreateUpdateTribe;
		}
		if (applyButton)
		{
			UIEventListener.Get(applyButton).onClick -= UpdateTribe;
		}
	}

	// Reset to default visuals.
	private void Reset()
	{
		if (nameBoxInput)
		{
			nameBoxInput.value = string.Empty;
		}
		// Runs after the name box is cleared, so the banner text is emptied as well.
		UpdateBannerName();
		emblemPrimaryColor = EmblemColor.DarkBlue;
		emblemSecondaryColor = EmblemColor.LightGreen;
		emblemSymbol = 1;

		if (DescriptionInput)
		{
			DescriptionInput.value = string.Empty;
		}
		if (NotorietyInput)
		{
			NotorietyInput.value = "0";
		}

		// Index 2 with joinWithoutRequest true is the open type, so a new tribe starts as open;
		// the label is refreshed to match.
		gangTypeID = 0;
		gangTypeSelectIndex = 2;
		joinWithoutRequest = true;
		UpdatetGangtypeText();
		UpdateCreateTribeVisuals();
	}

	/// <summary>
	/// With update false, the form is blanked and shown at once. With update true, the panel
	/// becomes visible only when the tribe info reply arrives. In both modes the grids are built on
	/// the first call only.
	/// </summary>
	public void InitTribeCreation(bool update = false)
	{
		if (!update)
		{
			Reset();

			NGUITools.SetActive(createTribeButton, true);
			NGUITools.SetActive(applyButton, false);
			NGUITools.SetActive(cancelButton, true);

			NGUITools.SetActive(nameBox, true);
			NGUITools.SetActive(this.gameObject, true);
		}
		else
		{
			NGUITools.SetActive(createTribeButton, false);
			NGUITools.SetActive(applyButton, true);
			NGUITools.SetActive(cancelButton, true);

			NGUITools.SetActive(nameBox, false);

			{
				// Fetches the current tribe's info; the callback copies each field present in the
				// reply into the form.
				TribeRequest getInfo = new TribeRequest(GameManager.Instance.getTribeId(), false,
					delegate (string result) {
						// The reply can arrive after the panel has been destroyed; Unity's
						// overloaded equality reports a destroyed object as null, so the reply is
						// dropped.
						if (this == null)
						{
							return;
						}

						JSONObject jsonObject = new JSONObject(result);

						string description = string.Empty;
						string notority_required = "0";

						// Emblem Primary Color get.
						if (jsonObject.HasField("primary_color"))
						{
							// Enum.Parse ignores case here, so "darkblue" and "DarkBlue" give the
							// same color; a name not in EmblemColor makes it throw.
							emblemPrimaryColor = (BaseTribePanel.EmblemColor)System.Enum.Parse(typeof(BaseTribePanel.EmblemColor), jsonObject["primary_color"].str, true);
						}
						else
						{
							emblemPrimaryColor = EmblemColor.Gold;
						}

						// Emblem Secondary Color get. 
						if (jsonObject.HasField("secondary_color"))
						{
							emblemSecondaryColor = (BaseTribePanel.EmblemColor)System.Enum.Parse(typeof(BaseTribePanel.EmblemColor), jsonObject["secondary_color"].str, true);
						}
						else
						{
							emblemSecondaryColor = EmblemColor.Ivory;
						}

						if (jsonObject.HasField("symbol"))
						{
							// The JSON number is held as a float, so the cast truncates it.
							emblemSymbol = (int)jsonObject["symbol"].n;
						}
						else
						{
							emblemSymbol = 1;
						}

						UpdateCreateTribeVisuals();

						// Fields missing from the reply keep whatever values the form already
						// held, since this path does not call Reset.
						if (jsonObject.HasField("fast_join"))
						{
							joinWithoutRequest = (jsonObject.HasField("fast_join") && jsonObject["fast_join"].b);
						}
						if (jsonObject.HasField("gang_type"))
						{
							gangTypeID = (jsonObject.HasField("gang_type") ? (int)jsonObject["gang_type"].n : 0);
						}

						// Maps the server fields back to the cycle index: type 0 with fast join
						// becomes 2 (open), type 0 without it becomes 0 (on request), and type 1
						// becomes 1 (invitation). Any other type leaves the index unchanged.
						if (gangTypeID == 0)
						{
							if (!joinWithoutRequest)
							{
								gangTypeSelectIndex = 0;
							}
							else
							{
								gangTypeSelectIndex = 2;
							}
						}
						else if (gangTypeID == 1)
						{
							gangTypeSelectIndex = 1;
						}
						UpdatetGangtypeText();

						if (jsonObject.HasField("apply_notority_req"))
						{
							// A value such as 150 is formatted as "150" and written to both the
							// input and the label.
							notority_required = ((int)jsonObject["apply_notority_req"].n).ToString();

							if (NotorietyInput)
							{
								NotorietyInput.value = notority_required;
							}
							if (notorietyRequiredLabel)
							{
								notorietyRequiredLabel.text = notority_required;
							}
						}

						if (jsonObject.HasField("name"))
						{
							// The name goes only to the banner, because the name box stays hidden
							// while updating.
							bannerNameText.text = getProperty(jsonObject, "name");
						}
						if (jsonObject.HasField("description"))
						{
							description = NetworkManager.UnEscapeUrl(getProperty(jsonObject, "description"));
							description = NetworkManager.RemoveEmoji(description, "@");


							if (DescriptionInput)
							{
								DescriptionInput.value = description;
							}
							if (descBoxText)
							{
								descBoxText.text = description;
							}
						}

						// The rudder is hidden and the panel shown only at this point, so the form
						// appears already filled.
						if (_mainRudderScript)
						{
							_mainRudderScript.SetActive(false);
						}
						NGUITools.SetActive(this.gameObject, true);
					});

				NetworkManager.Instance.BeginNetworkRequest(getInfo);
			}
		}

		if (!symbolsCreated)
		{
			symbolsCreated = true;

			List<GameObject> symbolMambers = new List<GameObject>();
			// Children are first collected into a list and then destroyed, rather than destroyed
			// while the foreach walks the Transform.
			foreach (Transform obj in symbolGrid)
			{
				symbolMambers.Add(obj.gameObject);
			}
			symbolMambers.ForEach(delegate (GameObject a) {
				Destroy(a);
			});

			if (NameInput)
			{
				// The names are limited to 24 characters and the descriptions to 84. Emoji removal
				// is added to onChange before the banner mirror, so it runs first.
				NameInput.characterLimit = 24;

				EventDelegate.Add(NameInput.onChange, new EventDelegate.Callback(NetworkManager.RemoveEmoji));
				EventDelegate.Add(NameInput.onChange, new EventDelegate.Callback(UpdateBannerName));
			}
			if (DescriptionInput)
			{
				DescriptionInput.characterLimit = 84;

				EventDelegate.Add(DescriptionInput.onChange, new EventDelegate.Callback(NetworkManager.RemoveEmoji));
			}

			UpdatetGangtypeText();

			UIGrid symbolGrid_UIGrid = (symbolGrid != null) ? symbolGrid.GetComponent<UIGrid>() : null;
			UIScrollView symbolScroll_UIScrollView = (symbolGrid != null) ? symbolGrid.GetComponent<UIScrollView>() : null;
			Object prefab = Resources.Load("GUI/Buttons/TribeColorSelection");
			// The grid, the scroll view and the prefab must all exist; if any is missing, the
			// symbol grid is left empty.
			if (symbolGrid_UIGrid && symbolScroll_UIScrollView && prefab)
			{
				// Makes nine symbol buttons with emblem values 1 to 9, the same numbering
				// emblemSymbol uses (default 1).
				for (int i = 0; i < 9; i++)
				{
					GameObject obj = Instantiate(prefab) as GameObject;
					if (!obj)
					{
						continue;
					}
					Transform tObj = obj.transform;

					// Each button is parented to the grid with its local position and scale reset;
					// repositionNow then asks the UIGrid to lay the buttons out.
					tObj.parent = symbolGrid;
					tObj.localPosition = Vector3.zero;
					tObj.localScale = Vector3.one;

					TribeColorSelection upscript = obj.GetComponent<TribeColorSelection>();
					if (!upscript)
					{
						continue;
					}
					upscript.type = TribeColorSelection.Type.Symbol;
					upscript.emblem = i + 1;
					upscript.parentPanel = this;
					upscript.SetSprite();
				}

				if (symbolGrid_UIGrid != null)
				{
					symbolGrid_UIGrid.repositionNow = true;
				}

				symbolScroll_UIScrollView.ResetPosition();
			}

			UIGrid UIGrid = (primaryGrid != null) ? primaryGrid.GetComponent<UIGrid>() : null;
			UIScrollView scroll = (primaryGrid != null) ? primaryGrid.GetComponent<UIScrollView>() : null;
			symbolMambers = new List<GameObject>();
			// This clears the primary grid the same way the symbol grid is cleared, then adds one
			// button per entry in PrimaryColors.
			foreach (Transform obj in primaryGrid)
			{
				symbolMambers.Add(obj.gameObject);
			}
			symbolMambers.ForEach(delegate (GameObject a) {
				Destroy(a);
			});

			if (prefab && UIGrid && scroll)
			{
				foreach (EmblemColor color in PrimaryColors)
				{
					GameObject obj = Instantiate(prefab) as GameObject;
					if (!obj)
					{
						continue;
					}
					Transform tObj = obj.transform;

					tObj.parent = primaryGrid;
					tObj.localPosition = Vector3.zero;
					tObj.localScale = Vector3.one;

					TribeColorSelection upscript = obj.GetComponent<TribeColorSelection>();
					if (!upscript)
					{
						continue;
					}
					upscript.type = TribeColorSelection.Type.PrimaryColor;
					upscript.color = color;
					upscript.parentPanel = this;
					upscript.SetSprite();
				}

				if (UIGrid != null)
				{
					UIGrid.repositionNow = true;
				}

				scroll.ResetPosition();
			}

			UIGrid = (secondaryGrid != null) ? secondaryGrid.GetComponent<UIGrid>() : null;
			scroll = (secondaryGrid != null) ? secondaryGrid.GetComponent<UIScrollView>() : null;
			symbolMambers = new List<GameObject>();
			// The secondary grid is handled in the same way, using SecondaryColors.
			foreach (Transform obj in secondaryGrid)
			{
				symbolMambers.Add(obj.gameObject);
			}
			symbolMambers.ForEach(delegate (GameObject a) {
				Destroy(a);
			});

			if (prefab && UIGrid && scroll)
			{
				foreach (EmblemColor color in SecondaryColors)
				{
					GameObject obj = Instantiate(prefab) as GameObject;
					if (!obj)
					{
						continue;
					}
					Transform tObj = obj.transform;

					tObj.parent = secondaryGrid;
					tObj.localPosition = Vector3.zero;
					tObj.localScale = Vector3.one;

					TribeColorSelection upscript = obj.GetComponent<TribeColorSelection>();
					if (!upscript)
					{
						continue;
					}
					upscript.type = TribeColorSelection.Type.SecondaryColor;
					upscript.color = color;
					upscript.parentPanel = this;
					upscript.SetSprite();
				}

				if (UIGrid != null)
				{
					UIGrid.repositionNow = true;
				}

				scroll.ResetPosition();
			}

			// Redraws the preview after the grids are built.
			UpdateCreateTribeVisuals();
		}
	}

	/// <summary>
	/// Mirrors the typed name into the banner; it is called from the name input's onChange and from
	/// Reset.
	/// </summary>
	private void UpdateBannerName()
	{
		if (bannerNameText && nameBoxInput)
		{
			bannerNameText.text = nameBoxInput.value;
		}
	}

	/// <summary>
	/// Checks the name, then the description, then the notoriety value, and posts a new tribe to
	/// /tribes. Each failed check shows a localized message and returns before any request is made.
	/// </summary>
	private void CreateTribe(GameObject ob)
	{
		if (_sendRequestID != -1)
		{
			return;
		}

		// The name is sanitized before the empty check, so input that sanitizes to nothing is
		// rejected as empty.
		string name = NetworkManager.NameSanitized((nameBoxInput != null) ? nameBoxInput.value : string.Empty);
		if (string.IsNullOrEmpty(name))
		{
			string message = Language.Get("ERROR_GANG_NAME_EMPTY", "Errors");
			GUIManager.Instance.ShowImportantMessage(message);
			return;
		}

		if (NetworkManager.Instance.HasBadWords(name))
		{
			string message = Language.Get("ERROR_GANG_NAME_CONTAINS_BAD_WORDS", "Errors");
			GUIManager.Instance.ShowImportantMessage(message);
			return;
		}

		// The description is read from the descBoxText label, not from DescriptionInput.
		string description = NetworkManager.SanitizeText(descBoxText.text);
		if (NetworkManager.Instance.HasBadWords(description))
		{
			string message = Language.Get("ERROR_GANG_DESCRIPTION_CONTAINS_BAD_WORDS", "Errors");
			GUIManager.Instance.ShowImportantMessage(message);
			return;
		}

		int value = 0;
		// Text that does not parse, or a negative number, becomes 0; for example "abc" and "-5"
		// both give 0. The label is then rewritten so it shows the value that is sent.
		if (!int.TryParse(notorietyRequiredLabel.text, out value))
		{
			value = 0;
		}
		if (value < 0)
		{
			value = 0;
		}
		notorietyRequiredLabel.text = value.ToString();

		JSONObject jsonObject = new JSONObject(JSONObject.Type.OBJECT);

		jsonObject.AddField("name", name);
		jsonObject.AddField("description", description);
		jsonObject.AddField("primary_color", emblemPrimaryColor.ToString());
		jsonObject.AddField("secondary_color", emblemSecondaryColor.ToString());
		jsonObject.AddField("symbol", emblemSymbol);
		jsonObject.AddField("gang_type", gangTypeID);
		jsonObject.AddField("fast_join", joinWithoutRequest);
		jsonObject.AddField("apply_notority_req", value);

		// Storing the returned id blocks further create clicks until the reply arrives.
		_sendRequestID = NetworkManager.Instance.BeginNetworkRequest(
		new NetworkRequest("/tribes", new Hashtable {

				{ "id", GameManager.Instance.GetPlayerId() },
				{ "data", jsonObject.Print(false)}
			},

			delegate (string result) {
				// Error Check
				if (this == null)
				{
					return;
				}

				_sendRequestID = -1;

				JSONObject resultJson = new JSONObject(result);

				// An error reply fills the {X} placeholder of the localized message with the
				// server's error text and leaves the form open.
				if (resultJson.HasField("error"))
				{
					string error = resultJson["error"].str;
					GUIManager.Instance.ShowImportantMessage(Language.Get("ERROR_FAIL", "Errors").Replace("{X}", error));
					return;
				}

				if (resultJson.HasField("tribe"))
				{
					// The new tribe id is stored before UpdateMembers and the create event use it.
					string tribeID = resultJson["tribe"].str;
					GameManager.Instance.setTribeId(tribeID);

					UpdateMembers(tribeID, false);

					EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Create, tribeID));
				}

				// The profile is shown after any reply without an error, even one that carries no
				// tribe field.
				if (SocialHubMenu.Instance)
				{
					SocialHubMenu.Instance.ShowProfile();
				}
			}, false, 0));
	}

	/// <summary>
	/// Only switches to the profile view; the form keeps its contents until the next
	/// InitTribeCreation.
	/// </summary>
	private void CancelCreateUpdateTribe(GameObject ob)
	{
		if (SocialHubMenu.Instance)
		{
			SocialHubMenu.Instance.ShowProfile();
		}
	}

	/// <summary>
	/// Checks the description, hides the panel and shows the rudder, then posts every field with
	/// action updateinfo. The panel comes back only if the reply reports an error.
	/// </summary>
	private void UpdateTribe(GameObject ob)
	{
		string description = NetworkManager.SanitizeText(descBoxText.text);
		if (NetworkManager.Instance.HasBadWords(description))
		{
			string message = Language.Get("ERROR_GANG_DESCRIPTION_CONTAINS_BAD_WORDS", "Errors");
			GUIManager.Instance.ShowImportantMessage(message);
			return;
		}

		if (_mainRudderScript)
		{
			_mainRudderScript.SetActive(true);
		}

		// The panel is hidden only once the description has passed validation.
		NGUITools.SetActive(this.gameObject, false);

		// Same clamp as in CreateTribe: text that does not parse, or a negative number, becomes 0.
		int value = 0;
		if (!int.TryParse(notorietyRequiredLabel.text, out value))
		{
			value = 0;
		}
		if (value < 0)
		{
			value = 0;
		}
		notorietyRequiredLabel.text = value.ToString();

		JSONObject jsonObject = new JSONObject(JSONObject.Type.OBJECT);

		jsonObject.AddField("action", "updateinfo");
		// The name box is hidden during an update: the banner keeps the tribe's name.
		jsonObject.AddField("name", bannerNameText.text);
		jsonObject.AddField("description", description);
		jsonObject.AddField("primary_color", emblemPrimaryColor.ToString());
		jsonObject.AddField("secondary_color", emblemSecondaryColor.ToString());
		jsonObject.AddField("symbol", emblemSymbol);
		jsonObject.AddField("gang_type", gangTypeID);
		jsonObject.AddField("fast_join", joinWithoutRequest);
		jsonObject.AddField("apply_notority_req", value);
		jsonObject.AddField("playerid", GameManager.Instance.GetPlayerId());

		NetworkManager.Instance.BeginNetworkRequest(new OutboundTribeRequest(GameManager.Instance.getTribeId(),
			new Hashtable {

				{ "id", GameManager.Instance.GetPlayerId() },
				{ "data", jsonObject.Print(false)}
			},

			delegate (string result) {
				// Error Check
				if (this == null)
				{
					return;
				}

				JSONObject resultJson = new JSONObject(result);

				// Undoes the hiding done before the request, turning the rudder off and the panel
				// back on, and then shows the error.
				if (resultJson.HasField("error"))
				{
					string error = resultJson["error"].str;
					if (_mainRudderScript)
					{
						_mainRudderScript.SetActive(false);
					}
					NGUITools.SetActive(this.gameObject, true);
					GUIManager.Instance.ShowImportantMessage(Language.Get("ERROR_FAIL", "Errors").Replace("{X}", error));
					return;
				}

				// Updated View 
				if (resultJson.HasField("tribe"))
				{
					if (SocialHubMenu.Instance)
					{
						SocialHubMenu.Instance.ShowProfile();
					}

					EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Unknown, GameManager.Instance.getTribeId()));
				}
			}, false));
	}

	/// <summary>
	/// Cycles the index 0 → 1 → 2 → 0 and sets both sent fields to match. For example, going from 2
	/// (open) gives 0: gangTypeID 0 and joinWithoutRequest false.
	/// </summary>
	private void NextGangType(GameObject ob)
	{
		gangTypeSelectIndex += 1;

		if (gangTypeSelectIndex > 2)
		{
			gangTypeSelectIndex = 0;
		}

		switch (gangTypeSelectIndex)
		{
			case 0:
				gangTypeID = 0;
				joinWithoutRequest = false;
				break;
			case 1:
			default:
				gangTypeID = 1;
				joinWithoutRequest = false;
				break;
			case 2:
				gangTypeID = 0;
				joinWithoutRequest = true;
				break;
		}
		UpdatetGangtypeText();
	}

	/// <summary>
	/// Index 1 shows the invitation text; any other index shows open or on request, depending on
	/// joinWithoutRequest. Nothing happens when no label is assigned.
	/// </summary>
	private void UpdatetGangtypeText()
	{
		if (gangTypeText != null)
		{
			switch (gangTypeSelectIndex)
			{
				default:
					if (joinWithoutRequest)
					{
						gangTypeText.text = Language.Get("GANG_TYPE_OPEN", "Text").ToUpper();
					}
					else
					{
						gangTypeText.text = Language.Get("GANG_TYPE_ONREQUEST", "Text").ToUpper();
					}
					break;
				case 1:
					gangTypeText.text = Language.Get("GANG_TYPE_INVITATION", "Text").ToUpper();
					break;
			}
		}
	}

	/// <summary>
	/// Each setter stores the choice and redraws at once, so the preview always follows the last
	/// selection.
	/// </summary>
	internal void SetEmblemSymbol(int v)
	{
		emblemSymbol = v;
		UpdateCreateTribeVisuals();
	}

	internal void SetPrimaryColor(EmblemColor color)
	{
		emblemPrimaryColor = color;
		UpdateCreateTribeVisuals();
	}

	internal void SetSecondaryColor(EmblemColor color)
	{
		emblemSecondaryColor = color;
		UpdateCreateTribeVisuals();
	}

	/// <summary>
	/// The primary color tints the background pieces and the icon, and the secondary color tints
	/// the symbol and the edge. The sprite name is built from the number; for example, symbol 3
	/// gives "Emblem_symbol_3".
	/// </summary>
	private void UpdateCreateTribeVisuals()
	{
		Color primaryColor = EnumToColor(emblemPrimaryColor);
		Color secondaryColor = EnumToColor(emblemSecondaryColor);
		if (createTribeSymbol)
		{
			createTribeSymbol.spriteName = "Emblem_symbol_" + emblemSymbol;
			createTribeSymbol.color = secondaryColor;
		}
		if (createTribeBGCenter)
		{
			createTribeBGCenter.color = primaryColor;
		}
		if (createTribeBGLeft)
		{
			createTribeBGLeft.color = primaryColor;
		}
		if (createTribeBGRight)
		{
			createTribeBGRight.color = primaryColor;
		}
		if (createTribeIcon)
		{
			createTribeIcon.color = primaryColor;
		}

		if (createTribeEdge)
		{
			createTribeEdge.color = secondaryColor;
		}
	}

}
