/*
 * Shows ranked leaderboards in three categories: players worldwide, players in the local country,
 * and tribes. Awake asks the server whether a local list exists, and the local tab appears only
 * when it does; LoadData then fetches the chosen category. Player results are split into a first
 * page and a window of players around the own rank, MergeRows combines them with arrow marker rows
 * into shownRows, and BuildRows turns shownRows into prefab instances under the grid. Paid browse
 * calls replace that window. Each response handler compares its request id with
 * NetworkManager.lastRequestId to drop stale replies, and spawnedRows holds every instantiated row
 * so the next reply can destroy it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class TopLists : BaseTribePanel {

	/// <summary>
	/// The values are compared with TopListSelection.type to mark which category button is
	/// selected.
	/// </summary>
	public enum TopListType {
		GLOBAL = 0,
		NATIONAL = 1,
		TRIBES = 2
	};

	public GameObject LocalButton;
	public UILabel LocalLabel;
	public UILabel LocalTitleLabel;

	public List<TopListSelection> CategoryButtons = new List<TopListSelection>();

	public GameObject list;
	public UILabel notAvailableLabel;

	public UITable grid;
	public UIDraggablePanel dragPanel;

	/// <summary>
	/// Set by LoadData; it picks the browse URL segment and decides whether BuildRows passes real
	/// ranks to the rows.
	/// </summary>
	TopListType selectedCategory = TopListType.GLOBAL;

	public TopListType SelectedCategory {
		get {
			return selectedCategory;
		}
	}

	public DisplayRudder _rudder;

	/// <summary>
	/// Filled only when the server reports a local list, then substituted for {X} in the tab and
	/// title texts.
	/// </summary>
	string localCountry = string.Empty;

	/// <summary>
	/// browseStartRank and browseEndRank bound the nearby window; MergeRows keeps nearby entries
	/// whose rank lies in this inclusive range. Browsing up sends the start rank to the server, and
	/// browsing down sends the end rank.
	/// </summary>
	int browseStartRank = 0;
	int browseEndRank = 0;
	int pendingRequestId = -1;
	/// <summary>
	/// -1 means no list request is outstanding; handlers reset it after use, and LoadData and
	/// OnDestroy cancel it while set.
	/// </summary>
	int currentRequestId = -1;
	/// <summary>
	/// Lets LoadData initialise the rudder only on its first call.
	/// </summary>
	bool rudderInitialized = false;

	/// <summary>
	/// Static, so prefabs loaded once are shared by all instances and reused each time the panel
	/// opens.
	/// </summary>
	static Object upArrowPrefab;
	static Object downArrowPrefab;
	static Object itemPrefab;

	/// <summary>
	/// Ordered entries BuildRows renders, including marker entries; nearbyPlayers is the window
	/// around the own rank and topPlayers is the first page.
	/// </summary>
	List<TopListEntry> shownRows;
	List<TopListEntry> nearbyPlayers;
	List<TopListEntry> topPlayers;
	/// <summary>
	/// Every row object instantiated by this panel, so a handler can destroy them all before
	/// rebuilding and rows never pile up.
	/// </summary>
	List<GameObject> spawnedRows = new List<GameObject>();
	List<TribeData> tribes;

	/// <summary>
	/// Read from "playerrank"; a value of -1 makes the list handler show only the first page.
	/// </summary>
	int playerRank;

	/// <summary>
	/// The lists are created here, before any network callback can use them, and the local tab
	/// stays hidden until the server confirms a local list.
	/// </summary>
	private void Awake() {
		shownRows = new List<TopListEntry>();
		nearbyPlayers = new List<TopListEntry>();
		topPlayers = new List<TopListEntry>();
		tribes = new List<TribeData>();

		if (notAvailableLabel) {
			notAvailableLabel.text = Language.Get("LIGHTHOUSE_NEEDED_TOPLIST", "Sheet1");
			// The notice is visible only while the player has no lighthouse.
			NGUITools.SetActive(notAvailableLabel.gameObject, !BuildingManager.Instance.HasLighthouse());
		}

		NGUITools.SetActive(list, true);
		NGUITools.SetActive(LocalButton, false);

		// The reply is handled later by OnLocalListInfo.
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(
			"/top_local_list/" + GameManager.Instance.GetPlayerId(),
			null,
			OnLocalListInfo,
			false,
			0));
	
	}

	void OnLocalListInfo(string sTopList) {

		// A destroyed Unity object compares equal to null, so a reply that arrives after the panel
		// is gone is ignored.
		if (this == null) {
			return;
		}

		JSONObject obj = new JSONObject(sTopList);
		if (obj == null)
			return;

		// Starts as false, so a missing "available" field keeps the local tab hidden.
		bool available = false;
		obj.GetField(ref available, "available");
		if (available) {
			obj.GetField(ref localCountry, "country");

			if (LocalLabel) {
				LocalLabel.text = Language.Get("TOP_LIST_LOCAL_TAB", "Sheet1").Replace("{X}", localCountry);
			}
			if (LocalTitleLabel) {
				LocalTitleLabel.text = Language.Get("TOP_LIST_LOCAL_DESC", "Sheet1").Replace("{X}", localCountry);
			}
		}

		NGUITools.SetActive(LocalButton, available);
	}

	void Start() {
		// HUD buttons stay hidden while the panel exists; OnDestroy shows them again.
		HUDElement.HideAllHudButtons();
		if (_rudder) {
			_rudder.Init(_rudder.gameObject);
		}
	}

	/// <summary>
	/// Cancels any request still outstanding and restores the HUD buttons hidden in Start.
	/// NetworkManager.Instance is checked before each cancel because it may be null at this point.
	/// </summary>
	void OnDestroy() {
		if (pendingRequestId != -1) {
			if (NetworkManager.Instance) {
				NetworkManager.Instance.CancelNetworkRequest(pendingRequestId);
			}
			pendingRequestId = -1;
		}
		if (currentRequestId != -1) {
			if (NetworkManager.Instance) {
				NetworkManager.Instance.CancelNetworkRequest(currentRequestId);
			}
			currentRequestId = -1;
		}
		HUDElement.ShowAllHudButtons();
	}

	/// <summary>
	/// Instantiates one row per shownRows entry, in order, under the grid. The two marker ids get
	/// arrow prefabs whose ToplistBrowse points back to this panel, and every other entry gets an
	/// item row. Earlier rows are not removed here, so callers destroy spawnedRows first.
	/// </summary>
	void BuildRows() {
		if (shownRows != null && grid != null && grid.transform != null) {
			if (upArrowPrefab == null) {
				upArrowPrefab = Resources.Load("GUI/Buttons/Toplist_UpArrow");
			}
			if (downArrowPrefab == null) {
				downArrowPrefab = Resources.Load("GUI/Buttons/Toplist_DownArrow");
			}
			if (itemPrefab == null) {
				itemPrefab = Resources.Load("GUI/Buttons/Toplist_Item");
			}

			foreach (TopListEntry entry in shownRows) {
				switch (entry.playerId) {
				// Marker ids are inserted by MergeRows and never come from server data.
				case "UP-YARRRR-OW":
					{
						if (upArrowPrefab) {
							GameObject rowUp = UnityEngine.Object.Instantiate(upArrowPrefab) as GameObject;
							if (rowUp != null) {
								rowUp.transform.parent = grid.transform;
								rowUp.transform.localPosition = Vector3.zero;
								rowUp.transform.localScale = Vector3.one;
								spawnedRows.Add(rowUp);

								ToplistBrowse browse = rowUp.GetComponent<ToplistBrowse>();
								if (browse) {
									browse.parentPanel = this;
								}
							}
						}
					} break;
				case "DOWN-YARRRR-OW":
					{
						if (downArrowPrefab) {
							GameObject rowDown = UnityEngine.Object.Instantiate(downArrowPrefab) as GameObject;
							if (rowDown != null) {
								rowDown.transform.parent = grid.transform;
								rowDown.transform.localPosition = Vector3.zero;
								rowDown.transform.localScale = Vector3.one;
								spawnedRows.Add(rowDown);

								ToplistBrowse browse = rowDown.GetComponent<ToplistBrowse>();
								if (browse) {
									browse.parentPanel = this;
								}
							}
						}
					} break;
				default:
					{
						if (itemPrefab) {

							// The loader keeps a reference to its row, so the asynchronous tribe
							// reply can colour the emblem of that exact row.
							TribeIconLoader loader = new TribeIconLoader();
							loader.panel = this;

							loader.row = UnityEngine.Object.Instantiate(itemPrefab) as GameObject;

							if (loader.row != null && loader.row.transform != null) {

								// request the tribe shield online...
								if (entry.tribeId != string.Empty) {
									NetworkManager.Instance.BeginNetworkRequest(new TribeRequest(entry.tribeId, true, loader.OnTribeReceived));
								} else {
									TopListItem item = loader.row.GetComponent<TopListItem>();
									if (item) {
										item.ClanNameLabel.text = Language.Get("NOT_AVAILABLE_SHORT", "Text");
										UISprite icon = item.ClanIcon;
										float alpha = 0.2f;
										item.ClanSymbol.alpha = alpha;
										item.ClanEdge.alpha = alpha;
										icon.alpha = alpha;
									}
								}

								loader.row.transform.parent = grid.transform;
								loader.row.transform.localPosition = Vector3.zero;
								loader.row.transform.localScale = Vector3.one;

								TopListItem topListItem = loader.row.GetComponent<TopListItem>();
								if (topListItem) {
									topListItem.PlayerId = entry.playerId;
									topListItem.parentPanel = this;
									// Only the player categories pass a real rank; any other
									// category passes -1.
									if (selectedCategory == TopListType.GLOBAL || selectedCategory == TopListType.NATIONAL) {
										topListItem.SetupInfo(entry.hasLighthouse, entry.playerName, entry.rank);
									} else {
										topListItem.SetupInfo(entry.hasLighthouse, entry.playerName, -1);
									}

									UpdateRowLabels(entry, topListItem);
								}
								spawnedRows.Add(loader.row);
							}
						}
					} break;
				}
			}

			// Reposition lays the rows out at once, and repositionNow asks the table to lay them
			// out again on its next update.
			if (grid) {
				grid.Reposition();
				grid.repositionNow = true;
			}
		}
	}

	/// <summary>
	/// Fills the name, notoriety and rank labels. The row whose player id equals the local player's
	/// id shows BGMe instead of BGGrey, which highlights the user's own row.
	/// </summary>
	void UpdateRowLabels(TopListEntry srLine, TopListItem topListItem) {

		if (topListItem == null)
			return;

		if (topListItem.ClanNameLabel) {
			topListItem.ClanNameLabel.text = srLine.playerName;
		}

		if (topListItem.ClanNotorietyLabel) {
			topListItem.ClanNotorietyLabel.text = srLine.notoriety.ToString();
		}

		if (topListItem.ClanPositionLabel) {
			topListItem.ClanPositionLabel.text = srLine.rank.ToString();
		}

		bool weKnowTheUserAndItIsTheUser = (srLine.playerId == GameManager.Instance.GetPlayerId());

		if (topListItem.BGGrey) {
			NGUITools.SetActive(topListItem.BGGrey, !weKnowTheUserAndItIsTheUser);
		}

		if (topListItem.BGMe) {
			NGUITools.SetActive(topListItem.BGMe, weKnowTheUserAndItIsTheUser);
		}
	}

	/// <summary>
	/// Switches to a category: shows the rudder, marks the matching button, cancels the previous
	/// list request and starts a new one. The tribe path and the player path parse different
	/// replies, and each one hides the rudder when its reply arrives.
	/// </summary>
	public void LoadData(TopListType type) {

		if (!rudderInitialized && _rudder) {
			_rudder.Init(_rudder.gameObject);
			rudderInitialized = true;
		}
		if (_rudder) {
			_rudder.SetActive(true, -10);
		}

		if (notAvailableLabel) {
			NGUITools.SetActive(notAvailableLabel.gameObject, !BuildingManager.Instance.HasLighthouse());
		}
	
		selectedCategory = type;
		// The local description is visible only for the national list.
		NGUITools.SetActive(LocalTitleLabel.gameObject, selectedCategory == TopListType.NATIONAL);

		foreach (TopListSelection topListSelection in CategoryButtons) {
			if (topListSelection != null) {
				topListSelection.Selected = topListSelection.type == type;
			}
		}

		// The tribe category does not use this path; it keeps the global default.
		string sRequestPhase = "top_player_list";
		switch (type) {
		case TopListType.GLOBAL:
			{
				sRequestPhase = "top_player_list";
			} break;
		case TopListType.NATIONAL:
			{
				sRequestPhase = "top_local_list";
			} break;
		}

		// Canceling the old request means that only the newest category's reply is applied.
		if (currentRequestId != -1) {
			NetworkManager.Instance.CancelNetworkRequest(currentRequestId);
		}

		if (type == TopListType.TRIBES) {
			currentRequestId = NetworkManager.Instance.BeginNetworkRequest(new CachedPathRequest(
				"tribes",
				120,
				delegate(string addr) {
					if (this == null) {
						return;
					}

					// The reply is dropped unless it belongs to the latest request issued through
					// NetworkManager.
					if (currentRequestId != -1 && NetworkManager.Instance.lastRequestId != currentRequestId) {
						// It's NOT the latest request ... and it's NOT the one we're looking for...
						return;
					}

					if (_rudder) {
						_rudder.SetActive(false);
					}

					tribes.Clear();

					for (int i = 0; i < spawnedRows.Count; i++) {
						UnityEngine.Object.DestroyImmediate(spawnedRows[i]);
					}
					spawnedRows.Clear();

					JSONObject json = new JSONObject(addr);

					ParseTribeResults(json, ref tribes);

					// Sort by notoriety
					tribes.Sort(delegate(TribeData x, TribeData y) {
						return y.notoriety.CompareTo(x.notoriety);
					});

					// TribeData is a value type, so each modified copy must be written back into
					// the list.
					for (int i=0; i<tribes.Count; i++) {
						TribeData ptd = tribes [i];
						ptd.rank = i + 1;
						tribes [i] = ptd;
					}

					// When the player belongs to a tribe, that tribe's rank is fetched so it can
					// be appended after the top twenty.
					if (GameManager.Instance.getTribeId() != string.Empty) {
						string url = "/triberank/" + GameManager.Instance.getTribeId();
						NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(url, null,
						                                        delegate(string obj) {

							JSONObject jsonTribe = new JSONObject(obj);

							// A missing rank field yields -1.
							int rank = (jsonTribe["rank"] != null) ? (int)jsonTribe["rank"].n : -1;

							TribeData? ownTribeData = ParseTribe(jsonTribe["tribe"], rank);	
							ShowTribes(ownTribeData.Value);
						}, false, 0));
					} else {
						ShowTribes(null);
					}

					// This reset runs right after the own-tribe request starts, not when that
					// request finishes.
					currentRequestId = -1;
				}
			));
		} else {
			// Asks for the first 20 entries, and for the own rank only when the player has a
			// lighthouse.
			Hashtable parameters = new Hashtable();
			parameters.Add("start", 0);
			parameters.Add("limit", 20);
			parameters.Add("getRank", BuildingManager.Instance.HasLighthouse() ? "1" : "0");

			currentRequestId = NetworkManager.Instance.BeginNetworkRequest(new CachedPathRequest(
				sRequestPhase,
				GameManager.Instance.GetPlayerId(),
				120,
				parameters,
				delegate(string addr) {

					if (this == null) {
						return;
					}

					if (_rudder) {
						_rudder.SetActive(false);
					}

					if (currentRequestId != -1 && NetworkManager.Instance.lastRequestId != currentRequestId) {
						// It's NOT the latest request ... and it's NOT the one we're looking for...
						return;
					}

					// An "offline" reply keeps the rows already on screen.
					if (addr == "offline") {
						return;
					}

					shownRows.Clear();
					topPlayers.Clear();
					nearbyPlayers.Clear();
					
					for (int i = 0; i < spawnedRows.Count; i++) {
						UnityEngine.Object.DestroyImmediate(spawnedRows[i]);
					}
					spawnedRows.Clear();
					
					JSONObject json = new JSONObject(addr);
					// First-page ranks follow the server positions 1..n. An entry without an _id
					// is skipped but still uses up its index, so later ranks do not shift.
					if (json.HasField("toplist")) {
						if (json["toplist"].isContainer) {
							for (int i = 0, ic=json["toplist"].list.Count; i < ic; i++) {
								JSONObject j = json["toplist"].list[i];
								if (j == null || !j.HasField("_id")) {
									continue;
								}
								topPlayers.Add(TopListEntry.FromJson(j, i + 1));
							}
						}
					}
					
					// Index of the local player inside playerlist, or -1 when the player is not in
					// it.
					int ownIndex = -1;
					if (json.HasField("playerrank")) {
						playerRank = (int)json["playerrank"].n;
					}
					
					if (json.HasField("playerlist")) {
						if (json["playerlist"].isContainer) {
							for (int i = 0, ic = json["playerlist"].list.Count; i < ic; i++) {
								JSONObject json2 = json["playerlist"].list[i];
								if (json2 == null || !json2.HasField("_id")) {
									continue;
								}
								if (json2["_id"].str == GameManager.Instance.GetPlayerId()) {
									ownIndex = i;
								}
								nearbyPlayers.Add(TopListEntry.FromJson(json2, i + i));
							}
						}
					}
					
					// Without an own rank, only the first page is rendered and no arrow markers
					// are added.
					if (playerRank == -1) {
						foreach (TopListEntry entry in topPlayers) {
							shownRows.Add(entry);
						}
						BuildRows();
						return;
					} else {
						// Example: playerRank 57, ownIndex 3 and 7 nearby entries give ranks
						// 54..60. Then playersBelow is 3, which is below 5, so browseEndRank =
						// max(57+2, 20) = 59 and browseStartRank = 55. With 5 or more players
						// below, the start is playerRank-2 and the end is start+4, but the end is
						// never below the size of the first page.
						int firstBelow = ownIndex + 1;
						int playersBelow = nearbyPlayers.Count - firstBelow;
						for (int k = 0; k < nearbyPlayers.Count; k++) {
							TopListEntry value = nearbyPlayers[k];
							value.rank = playerRank + (k - ownIndex);
							nearbyPlayers[k] = value;
						}
						if (playersBelow < 5) {
							browseEndRank = Mathf.Max(playerRank + Mathf.Min(playersBelow, 2), topPlayers.Count);
							browseStartRank = Mathf.Max(0, browseEndRank - 4);
						} else {
							browseStartRank = Mathf.Max(0, playerRank - 2);
							browseEndRank = Mathf.Max(browseStartRank + 4, topPlayers.Count);
						}
					}
					
					currentRequestId = -1;
					// If the first page is empty, no rows are built.
					if (topPlayers.Count > 0) {
						MergeRows();
					}
					
					// Scrolls back to the top after a fresh load.
					if (dragPanel) {
						dragPanel.ResetPosition();
					}
				}
			));
		}
	}

	/// <summary>
	/// Appends the entries under "players" to nearbyPlayers with rank 0; the browse handlers assign
	/// the real ranks afterwards.
	/// </summary>
	void ParsePlayers(string addr, bool me) {
		JSONObject json = new JSONObject(addr);
		int num = 0;
		if (json.HasField("players")) {
			if (json["players"].isContainer) {
				num = json["players"].list.Count;
				for (int i = 0; i < num; i++) {
					JSONObject json2 = json["players"].list[i];
					if (json2 == null || !json2.HasField("_id")) {
						continue;
					}
					nearbyPlayers.Add(TopListEntry.FromJson(json2, 0));
				}
			}
		}
	}

	/// <summary>
	/// Builds shownRows from the first page, then adds nearby entries whose rank lies in the browse
	/// window and comes after the first page. An up marker goes in when there is a rank gap, and a
	/// down marker goes at the end when nearby entries exist. Example: first page 1..20 and window
	/// 55..59 give 1..20, UP, 55..59, DOWN.
	/// </summary>
	void MergeRows() {
		if (currentRequestId != -1 && NetworkManager.Instance.lastRequestId != currentRequestId) {
			return;
		}

		for (int i = 0; i < topPlayers.Count; i++) {
			shownRows.Add(topPlayers[i]);
		}

		// Example: 20 top players and a window starting at 55 give max(0, -34) = 0, so every entry
		// is scanned; a start of 15 gives 6, so the scan begins at index 6.
		int num = Mathf.Max(0, topPlayers.Count + 1 - browseStartRank);
		for (int j = num; j < nearbyPlayers.Count; j++) {
			// The range check is inclusive on both ends, from browseStartRank to browseEndRank.
			if (nearbyPlayers[j].rank > browseStartRank + -1 && nearbyPlayers[j].rank < browseEndRank + 1) {
				if (nearbyPlayers[j].rank > topPlayers.Count) {
					shownRows.Add(nearbyPlayers[j]);
				}
			}
		}

		// Example: last top rank 20 followed by 55 inserts the up marker; 20 followed by 21 does
		// not.
		if (topPlayers.Count > 1 && shownRows.Count > 1 && shownRows.Count > topPlayers.Count
			&& shownRows[topPlayers.Count].rank > shownRows[topPlayers.Count - 1].rank + 1) {
			// Marker entries carry rank -1; BrowseDownNearbyPlayers relies on this to find and
			// remove a trailing down marker.
			shownRows.Insert(topPlayers.Count, new TopListEntry("UP-YARRRR-OW", -1, string.Empty, string.Empty, -1, false, string.Empty));
		}

		if (nearbyPlayers.Count > 0) {
			shownRows.Add(new TopListEntry("DOWN-YARRRR-OW", -1, string.Empty, string.Empty, -1, false, string.Empty));
		}

		BuildRows();
		currentRequestId = -1;
	}

	/// <summary>
	/// Returns whether a browse may go ahead. When rum is short, it shows the shortfall, for
	/// example price 10 and balance 4 shows 6, and returns false. Otherwise the price is deducted
	/// before any request is sent.
	/// </summary>
	bool PayBrowseEnergy() {
		if (GameManager.Instance.LocalPlayerRumAmount() < GameManager.Instance.topListBrowsePriceRum) {
			int num = GameManager.Instance.topListBrowsePriceRum - GameManager.Instance.LocalPlayerRumAmount();
			GUIManager.Instance.ShowNotEnoughResourcesDialog(0, num);
			return false;
		}
		GameManager.Instance.RemoveRum(GameManager.Instance.topListBrowsePriceRum);
		return true;
	}

	public void BrowseUpNearbyPlayers() {
		if (PayBrowseEnergy()) {
			// Every category other than global browses the "local" list.
			string text = (selectedCategory != TopListType.GLOBAL) ? "local" : "toplist";
			string addr = string.Format("/prev_players/{0}/{1}/{2}", GameManager.Instance.GetPlayerId(), browseStartRank, text);
			currentRequestId = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(addr, null, delegate(string arg) {
				if (this == null) {
					return;
				}

				if (currentRequestId != -1 && NetworkManager.Instance.lastRequestId != currentRequestId) {
					// It's NOT the latest request ... and it's NOT the one we're looking for...
					return;
				}

				shownRows.Clear();
				nearbyPlayers.Clear();
				for (int i = 0; i < spawnedRows.Count; i++) {
					UnityEngine.Object.DestroyImmediate(spawnedRows[i]);
				}
				spawnedRows.Clear();
				ParsePlayers(arg, false);
				if (nearbyPlayers.Count > 0) {
					// Example: old start 55 with 4 returned players gives end max(54, 20) = 54 and
					// start max(0, 54-4+1) = 51, so the window becomes 51..54. The window never
					// moves into the first page.
					browseEndRank = Mathf.Max(browseStartRank - 1, topPlayers.Count);
					browseStartRank = Mathf.Max(0, browseEndRank - nearbyPlayers.Count + 1);
				}
				for (int j = 0; j < nearbyPlayers.Count; j++) {
					TopListEntry value = nearbyPlayers[j];
					value.rank = browseStartRank + j;
					nearbyPlayers[j] = value;
				}
				currentRequestId = -1;
				MergeRows();
			}, false, 60));
		}
	}

	public void BrowseDownNearbyPlayers() {
		if (PayBrowseEnergy()) {
			string text = (selectedCategory != TopListType.GLOBAL) ? "local" : "toplist";
			string addr = string.Format("/next_players/{0}/{1}/{2}", GameManager.Instance.GetPlayerId(), browseEndRank, text);
			currentRequestId = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(addr, null, delegate(string arg) {
				if (this == null) {
					return;
				}

				if (currentRequestId != -1 && NetworkManager.Instance.lastRequestId != currentRequestId) {
					// It's NOT the latest request ... and it's NOT the one we're looking for...
					return;
				}

				nearbyPlayers.Clear();
				for (int i = 0; i < spawnedRows.Count; i++) {
					UnityEngine.Object.DestroyImmediate(spawnedRows[i]);
				}
				spawnedRows.Clear();
				ParsePlayers(arg, false);
				if (nearbyPlayers.Count > 0) {
					// Example: old end 59 with 5 returned players gives a new window of 60..64.
					browseStartRank = browseEndRank + 1;
					browseEndRank = (browseStartRank + nearbyPlayers.Count) - 1;
					// shownRows is cleared only when new players arrived; topPlayers is kept, so
					// MergeRows adds it again.
					shownRows.Clear();
				} else {
					// With nothing further down, the earlier rows are rebuilt without their
					// trailing down marker, because the row objects were destroyed above.
					if (shownRows[shownRows.Count - 1].rank == -1) {
						shownRows.RemoveAt(shownRows.Count - 1);
					}
					currentRequestId = -1;
					BuildRows();
					return;
				}
				for (int j = 0; j < nearbyPlayers.Count; j++) {
					TopListEntry value = nearbyPlayers[j];
					value.rank = browseStartRank + j;
					nearbyPlayers[j] = value;
				}
				currentRequestId = -1;
				MergeRows();
			}, false, 60));
		}
	}

	/// <summary>
	/// Shows the profile panel for the given player id.
	/// </summary>
	internal override void OpenPlayerProfile(string playerId) {
		GUIManager.Instance.ShowProfile(playerId, PanelContainer.ContainerID.PLAYERPROFILE);
	}

	/// <summary>
	/// Loads the tribe prefab and adds the first 20 tribes of the sorted list. The player's own
	/// tribe is added as one extra last row only when its rank is above 20; for example, rank 35
	/// becomes the 21st row.
	/// </summary>
	void ShowTribes(TribeData? ownTribe) {

		Object prefab_TribeItem = Resources.Load("GUI/Buttons/Tribe_Item");
		if (prefab_TribeItem != null) {
			if (shownRows != null && grid != null && grid.transform != null) {

				int count = 0;

				foreach (TribeData tribeData in tribes) {
					AddTribeItem(prefab_TribeItem, tribeData);

					count++;
					if (count == 20) {
						break; // only load the first 20!
					}
				}

				// now add the final one on ...
				if (ownTribe.HasValue) {
					
					TribeData tribeData = ownTribe.Value;

					if (tribeData.rank > 20) {
						AddTribeItem(prefab_TribeItem, tribeData);
					}
					
				}

				if (grid) {
					grid.repositionNow = true;
				}
			}
		}
	}

	/// <summary>
	/// Instantiates one tribe row under the grid and fills it through UpdateTribeItem. It then
	/// records the row in spawnedRows so the next reload destroys it, and initialises the row with
	/// the tribe's rank.
	/// </summary>
	void AddTribeItem(Object prefab_TribeItem, TribeData tribeData) {
		GameObject topTribeItemGO = (GameObject)UnityEngine.Object.Instantiate(prefab_TribeItem);
		if (topTribeItemGO != null) {
			if (grid != null) {
				topTribeItemGO.transform.parent = grid.transform;
				topTribeItemGO.transform.localPosition = Vector3.zero;
				topTribeItemGO.transform.localScale = Vector3.one;
				TribeListItem item = topTribeItemGO.GetComponent<TribeListItem>();
				if (item) {
					UpdateTribeItem(tribeData, item);

					item.TribeId = tribeData.id;
					item.parentPanel = this;
				}
				spawnedRows.Add(topTribeItemGO);
				item.Init(tribeData.rank);
			}
		}
	}

	/// <summary>
	/// Data for one player row. Arrow markers reuse this type with special ids and rank -1.
	/// </summary>
	private sealed class TopListEntry {
		public int rank;
		public int notoriety;
		public bool hasLighthouse;
		public string playerId = string.Empty;
		public string playerName = string.Empty;
		public string tribeId = string.Empty;
		public string facebookId = string.Empty;

		public TopListEntry() {
		}
		
		/// <summary>
		/// facebookId is kept as given when it is a number; otherwise it is decoded from Base64.
		/// </summary>
		public TopListEntry(string msid, int entryRank, string pname, string tribeid, int pnotoriety, bool lighthouse, string fbOr_gsid_s) {
			this.playerId = msid;
			this.rank = entryRank;
			this.playerName = pname;
			this.tribeId = tribeid;
			this.notoriety = pnotoriety;
			this.hasLighthouse = lighthouse;
			this.facebookId = fbOr_gsid_s;

			if (!facebookId.IsNumber()) {
				facebookId = NetworkManager.DecodeFromBase64(facebookId);
			}
		}

		/// <summary>
		/// The rank comes from the caller, and fields missing from the JSON keep their defaults.
		/// hasLighthouse is true only for lighthouse_level above 1, so level 1 counts as no
		/// lighthouse.
		/// </summary>
		public static TopListEntry FromJson(JSONObject eBob, int i) {
			TopListEntry res = new TopListEntry();
			res.rank = i;
			eBob.GetField(ref res.playerId, "_id");
			eBob.GetField(ref res.playerName, "name");
			eBob.GetField(ref res.tribeId, "tribe");
			eBob.GetField(ref res.notoriety, "notoriety");			
			res.hasLighthouse = ((eBob["lighthouse_level"] != null) && eBob["lighthouse_level"].n > 1);
			res.facebookId = eBob["facebook_id"] != null ? eBob["facebook_id"].str : string.Empty;

			if (!res.facebookId.IsNumber()) {
				res.facebookId = NetworkManager.DecodeFromBase64(res.facebookId);
			}
			return res;
		}
	}

	private sealed class TribeIconLoader {

		internal GameObject row;

		internal TopLists panel;

		/// <summary>
		/// Colours one row's emblem from a tribe reply. The reply is ignored if the panel, the
		/// reply text, the row or its TopListItem is missing. Colours and symbol start from fixed
		/// defaults, and those defaults stay when a field is absent.
		/// </summary>
		internal void OnTribeReceived(string addr) {
			if (this.panel == null) {
				return;
			}
			if (string.IsNullOrEmpty(addr)) {
				return;
			}
			if ((this.row == null) || (this.row.transform == null)) {
				return;
			}

			TopListItem item = row.GetComponent<TopListItem>();
			if (item == null) {
				return;
			}

			JSONObject eBob = new JSONObject(addr);

			EmblemColor primaryColor = EmblemColor.DarkBlue;
			EmblemColor secondaryColor = EmblemColor.LightGreen;
			int symbol = 1;
			if (eBob.HasField("primary_color")) {
				ToolKit.TryParseEnum<EmblemColor>(ref primaryColor, eBob["primary_color"].str);
			}
			if (eBob.HasField("secondary_color")) {
				ToolKit.TryParseEnum<EmblemColor>(ref secondaryColor, eBob["secondary_color"].str);
			}
			if (eBob.HasField("symbol")) {
				symbol = (int)eBob["symbol"].n;
			}

			item.ClanIcon.color = BaseTribePanel.EnumToColor(primaryColor);
			item.ClanEdge.color = BaseTribePanel.EnumToColor(secondaryColor);
			item.ClanSymbol.color = BaseTribePanel.EnumToColor(secondaryColor);
			// The symbol number selects the sprite; for example, symbol 3 gives "Emblem_symbol_3".
			item.ClanSymbol.spriteName = "Emblem_symbol_" + symbol;
		}
	}
}
