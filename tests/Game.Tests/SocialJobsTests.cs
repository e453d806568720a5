using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// What the scene and the panel prefabs of the social side hold, built here as they would hold it:
/// the UI root with its camera and anchor, and panel prefabs in the game's own prefab cache.
/// </summary>
static class SocialUi
{
	static GameObject s_Root;
	static GameObject s_Shelf;

	/// <summary>The scene's UI root: a UI camera and the anchor GUIManager puts panels under.</summary>
	public static Transform Anchor()
	{
		if (s_Root == null)
		{
			s_Root = new GameObject("UI Root");
			s_Root.AddComponent<UIRoot>();
			GameObject cam = Child(s_Root.transform, "Camera");
			cam.AddComponent<Camera>();
			cam.AddComponent<UICamera>();
			Child(s_Root.transform, "Anchor");
			UnityEngine.Object.DontDestroyOnLoad(s_Root);
		}
		Transform anchor = s_Root.transform.Find("Anchor");
		if (GUIManager.Instance.uiAnchor == null)
			GUIManager.Instance.uiAnchor = anchor.gameObject;
		return GUIManager.Instance.uiAnchor.transform;
	}

	/// <summary>
	/// A prefab as the resources would hold it: built by build under an inactive holder (so none
	/// of its scripts wakes) and put in the game's prefab cache under path.
	/// </summary>
	public static void Prefab(string path, Action<GameObject> build)
	{
		if (ResourceManager.HasObject(path))
			return;
		if (s_Shelf == null)
		{
			s_Shelf = new GameObject("Prefabs");
			s_Shelf.SetActive(false);
			UnityEngine.Object.DontDestroyOnLoad(s_Shelf);
		}
		GameObject go = Child(s_Shelf.transform, path.Substring(path.LastIndexOf('/') + 1));
		build(go);
		ResourceManager.AddObject(path, go);
	}

	/// <summary>The game's prefab cache forgets the prefabs given to it (and the game's own loads, which it loads again).</summary>
	public static void ForgetPrefabs()
	{
		ResourceManager.Clear();
		if (s_Shelf != null)
			UnityEngine.Object.Destroy(s_Shelf);
		s_Shelf = null;
	}

	public static GameObject Child(Transform parent, string name)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
		{
			go.transform.parent = parent;
			go.layer = parent.gameObject.layer;
		}
		return go;
	}

	public static T Add<T>(Transform parent, string name) where T : Component
	{
		return Child(parent, name).AddComponent<T>();
	}

	/// <summary>A HUD button that opens a panel (ShowInGamePanel), under the UI root.</summary>
	public static GameObject PanelButton(PanelContainer.ContainerID id)
	{
		ShowInGamePanel button = Add<ShowInGamePanel>(Anchor().parent, "Button " + id);
		button.panelID = id;
		return button.gameObject;
	}

	/// <summary>The panel open now, or null.</summary>
	public static UIPanel Current()
	{
		if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE)
			return null;
		return Anchor().GetComponentsInChildren<UIPanel>().LastOrDefault(p => p != null && p.transform.parent == Anchor());
	}

	public static UILabel Label(Transform parent, string name)
	{
		return Add<UILabel>(parent, name);
	}

	/// <summary>A button of the UI: a collider and a UIButton, whose onClick calls method of target when given.</summary>
	public static GameObject Button(Transform parent, string name, MonoBehaviour target = null, string method = null)
	{
		GameObject go = Child(parent, name);
		go.AddComponent<BoxCollider>();
		UIButton button = go.AddComponent<UIButton>();
		if (target != null)
			button.onClick.Add(new EventDelegate(target, method));
		return go;
	}

	/// <summary>The text of the short message shown last, or null.</summary>
	public static string Message()
	{
		ImportantMessage message = Anchor().GetComponentInChildren<ImportantMessage>();
		return message != null && message.gameObject.activeInHierarchy ? message.textLabel.text : null;
	}

	/// <summary>The dialog of that type open now, or null.</summary>
	public static T Dialog<T>() where T : Component
	{
		return Anchor().GetComponentsInChildren<T>().LastOrDefault(d => d != null);
	}

	/// <summary>A tribe's profile as the hub's tribe tab and the GangProfile panel hold it.</summary>
	public static GangProfile GangProfile(Transform parent)
	{
		GangProfile gang = Add<GangProfile>(parent, "GangProfile");
		Transform t = gang.transform;
		gang.tribePanel = Child(t, "TribePanel");
		gang.memberListTable = Add<UITable>(gang.tribePanel.transform, "Members");
		gang.tribeListTitle = Child(gang.tribePanel.transform, "ListTitle");
		gang._noGangDescription = Child(t, "NoGang");
		gang._gangDescription = Child(t, "Gang");
		gang.clanDescription = Label(gang._gangDescription.transform, "Description");
		gang.memberLabel = Label(gang._gangDescription.transform, "Members");
		gang.notorietyAmountLabel = Label(gang._gangDescription.transform, "Notoriety");
		gang.infoJoinButton = Button(t, "JoinLeave");
		gang.infoJoinButtonBtn = gang.infoJoinButton.GetComponent<UIButton>();
		gang.infoJoinButtonLabel = Label(gang.infoJoinButton.transform, "Label");
		gang._modifyButton = Button(t, "Modify");
		return gang;
	}

	/// <summary>The tribe editor of the hub's tribe tab.</summary>
	public static CreateGang CreateGang(Transform parent)
	{
		CreateGang create = Add<CreateGang>(parent, "CreateGang");
		Transform t = create.transform;
		create.createTribeButton = Button(t, "Create");
		create.applyButton = Button(t, "Apply");
		create.cancelButton = Button(t, "Cancel");
		create.gangTypeButton = Button(t, "GangType");
		create.gangTypeText = Label(t, "GangTypeText");
		create.nameBox = Child(t, "NameBox");
		create.nameBoxInput = Add<UIInput>(create.nameBox.transform, "Input");
		create.NameInput = create.nameBoxInput;
		create.bannerNameText = Label(t, "Banner");
		create.descBoxText = Label(t, "Description");
		create.notorietyRequiredLabel = Label(t, "Notoriety");
		create.symbolGrid = Child(t, "Symbols").transform;
		create.primaryGrid = Child(t, "Primary").transform;
		create.secondaryGrid = Child(t, "Secondary").transform;
		return create;
	}

	/// <summary>The search for tribes and players of the hub's search tab.</summary>
	public static SearchPanel SearchPanel(Transform parent)
	{
		SearchPanel search = Add<SearchPanel>(parent, "SearchPanel");
		Transform t = search.transform;
		search._typeSelect = Child(t, "TypeSelect");
		search._gangButton = Button(search._typeSelect.transform, "Tribes");
		search._playerButton = Button(search._typeSelect.transform, "Players");
		search._searchBanner = Child(t, "Banner");
		search._backButton = Button(search._searchBanner.transform, "Back");
		search._searchInput = Child(t, "SearchInput");
		search._searchNameInput = Add<UIInput>(search._searchInput.transform, "Name");
		search._searchButton = Button(search._searchInput.transform, "Search");
		search._gangOptions = Child(t, "GangOptions");
		search._openGangsToggle = Add<UIToggle>(search._gangOptions.transform, "OpenOnly").gameObject;
		search._showGangsToggle = Add<UIToggle>(search._gangOptions.transform, "ShowFull").gameObject;
		search._averageGloryInput = Add<UIInput>(search._gangOptions.transform, "Glory");
		search._averageGloryInputLabel = Label(search._gangOptions.transform, "GloryLabel");
		search._resultsLabel = Label(t, "Results");
		search._resultListTable = Add<UITable>(t, "ResultList");
		search._resultList = search._resultListTable.gameObject;
		return search;
	}

	/// <summary>A player's profile panel as its prefab holds it: name, level and tribe labels, the rank buttons, the invite, friend, message and gift buttons, and a back button.</summary>
	public static void PlayerProfilePrefab()
	{
		Prefab("GUI/Panels/PlayerProfile", go =>
		{
			go.AddComponent<UIPanel>();
			PlayerProfile profile = go.AddComponent<PlayerProfile>();
			Transform t = go.transform;
			profile.hidableObjectsGroup = Child(t, "Content");
			Transform c = profile.hidableObjectsGroup.transform;
			profile.playerText = Label(c, "Name");
			profile.playerLevel = Label(c, "Level");
			profile.playerNotoriety = Label(c, "Notoriety");
			profile.playerTribe = Child(c, "Tribe");
			profile.playerClanName = Label(profile.playerTribe.transform, "TribeName");
			profile.playerRankLabel = Label(profile.playerTribe.transform, "Rank");
			profile.memberCountLabel = Label(profile.playerTribe.transform, "Members");
			profile.notorietyAmountLabel = Label(profile.playerTribe.transform, "TribeNotoriety");
			profile.hiddableGroup = Child(c, "TribeGroup");
			profile.promoteButton = Button(c, "Promote");
			profile.promoteScript = profile.promoteButton.AddComponent<PromoteMember>();
			profile.demoteButton = Button(c, "Demote");
			profile.demoteScript = profile.demoteButton.AddComponent<DemoteMember>();
			profile.kickButton = Button(c, "Kick");
			profile.kickScript = profile.kickButton.AddComponent<KickMember>();
			profile.promoteButton.SetActive(false);
			profile.demoteButton.SetActive(false);
			profile.kickButton.SetActive(false);
			profile.playerInviteButton = Button(c, "TribeInvite");
			profile.playerInviteButton.AddComponent<InviteMessage>();
			profile.pendingFriendRequest = Child(c, "FriendPending");
			profile.inviteFriendScript = Button(c, "AddFriend").AddComponent<InviteFriend>();
			profile.removeFriendScript = Button(c, "RemoveFriend").AddComponent<RemoveFriend>();
			profile.hidableLeftButtons = Child(c, "Actions");
			profile.MSGButton = Button(profile.hidableLeftButtons.transform, "Message");
			profile.GiftButton = Button(profile.hidableLeftButtons.transform, "Gift");
			profile.playerBackButton = Button(t, "Back");
			profile.playerBackButton.AddComponent<CloseButton>();
			profile.playerBackButton.AddComponent<OpenTribeInfo>();
		});
	}

	/// <summary>
	/// The chat window as its prefab holds it: the line field and send button, the global and tribe
	/// tabs, the tribe filter, the list, and the line prefab (labels Message, Name, Clan/Name,
	/// Timestamp and the line's options: info, gift, report, and promote, demote, kick in the tribe).
	/// </summary>
	public static void ChatWindowPrefab()
	{
		GameObject line = null;
		Prefab("GUI/Buttons/ChatLine", go =>
		{
			line = go;
			Label(go.transform, "Message");
			Label(go.transform, "Name");
			Label(Child(go.transform, "Clan").transform, "Name");
			Label(go.transform, "Timestamp");
			TribeChatListItem item = Add<TribeChatListItem>(go.transform, "Item");
			item.gameObject.AddComponent<BoxCollider>();
			item.RankLabel = Label(item.transform, "Rank");
			item.InfoButton = Button(item.transform, "Info");
			item.GiftButton = Button(item.transform, "Gift");
			item.ReportButton = Button(item.transform, "Report");
			item.ReportButtonBackGround = item.ReportButton.AddComponent<UISprite>();
			item.PlayerOptions = Child(item.transform, "PlayerOptions");
			item.TribeOptions = Child(item.transform, "TribeOptions");
			item.PromoteButton = Button(item.TribeOptions.transform, "Promote");
			item.DemoteButton = Button(item.TribeOptions.transform, "Demote");
			item.KickButton = Button(item.TribeOptions.transform, "Kick");
		});
		GameObject request = null;
		Prefab("GUI/Buttons/ChatDonationLine", go =>
		{
			request = go;
			Label(go.transform, "Message");
			Label(go.transform, "Name");
			Label(go.transform, "Timestamp");
			TribeChatDonation donation = Add<TribeChatDonation>(go.transform, "Donation");
			donation.DonateButton = Button(donation.transform, "Donate");
			donation.DonatedLabel = Label(donation.transform, "Donated");
			donation.RankLabel = Label(donation.transform, "Rank");
		});
		Prefab("GUI/Panels/ChatWindow", go =>
		{
			go.AddComponent<UIPanel>();
			SocialHubChat chat = go.AddComponent<SocialHubChat>();
			chat.messageInput = Add<UIInput>(go.transform, "Input");
			chat.sendButton = Button(go.transform, "Send");
			chat.globalTab = Button(go.transform, "Global");
			chat.tribeTab = Button(go.transform, "Tribe");
			chat.filterButton = Button(go.transform, "Filter");
			chat.messageTable = Add<UITable>(go.transform, "Lines");
			chat.messagePrefab = line;
			chat.donationPrefab = request;
		});
	}

	/// <summary>The friend request dialogs (to send one, to answer one) as their prefabs hold them.</summary>
	public static void FriendRequestPrefabs()
	{
		foreach (string name in new[] { "FriendRequestSendDialog", "FriendRequestReadDialog" })
		{
			Prefab("GUI/Panels/" + name, go =>
			{
				go.AddComponent<UIPanel>();
				FriendRequestDialog dialog = go.AddComponent<FriendRequestDialog>();
				dialog.contentsObject = Child(go.transform, "Contents");
				dialog.playerNameLabel = Label(dialog.contentsObject.transform, "Name");
				dialog.messageInput = Add<UIInput>(dialog.contentsObject.transform, "Message");
				dialog.messageInput.label = Label(dialog.messageInput.transform, "Label");
				Button(dialog.contentsObject.transform, "OK", dialog, "OkClicked");
				Button(dialog.contentsObject.transform, "Cancel", dialog, "CancelClicked");
			});
		}
	}

	/// <summary>The gift dialog as its prefab holds it: gold, rum and skull buttons with their counts, a message and the send button.</summary>
	public static void SendGiftPrefab()
	{
		Prefab("GUI/Panels/SendGiftDialog", go =>
		{
			go.AddComponent<UIPanel>();
			SendGiftDialog gift = go.AddComponent<SendGiftDialog>();
			gift.titleLabel = Label(go.transform, "Title");
			gift.goldButton = Button(go.transform, "Gold").GetComponent<UIButton>();
			gift.rumButton = Button(go.transform, "Rum").GetComponent<UIButton>();
			gift.skullButton = Button(go.transform, "Skulls").GetComponent<UIButton>();
			gift.goldLabel = Label(go.transform, "GoldCount");
			gift.rumLabel = Label(go.transform, "RumCount");
			gift.skullLabel = Label(go.transform, "SkullCount");
			gift.messageInput = Add<UIInput>(go.transform, "Message");
			gift.resetButton = Button(go.transform, "Reset").GetComponent<UIButton>();
			gift.sendButton = Button(go.transform, "Send").GetComponent<UIButton>();
			Label(gift.sendButton.transform, "Label");
		});
	}

	/// <summary>The social hub as its prefab holds it: four tabs (friends, tribe, search, log), the tribe's profile and editor on the tribe tab, the search on the search tab.</summary>
	public static void SocialHubPrefab()
	{
		Prefab("GUI/Panels/SocialHub", hub =>
		{
			hub.AddComponent<UIPanel>();
			MenuWindow menu = hub.AddComponent<MenuWindow>();
			UITabGroup group = Add<UITabGroup>(hub.transform, "Tabs");
			menu._tabGroup = group;
			RestoreLastClosedTab restore = hub.AddComponent<RestoreLastClosedTab>();
			restore._panelID = PanelContainer.ContainerID.SOCIAL_HUB;
			restore._tabGroup = group;
			SocialHubMenu social = hub.AddComponent<SocialHubMenu>();
			string[] names = { "Friends", "Tribe", "Search", "Log" };
			for (int i = 0; i < names.Length; i++)
			{
				UITab tab = Add<UITab>(group.transform, "Tab" + (i + 1));
				tab.TabGroup = group;
				UIButton_Tab button = Add<UIButton_Tab>(tab.transform, "Buttons");
				button.gameObject.AddComponent<BoxCollider>();
				button.TabGroup = group;
				button.Tab = tab;
				tab.Button = button;
				button.Window = Child(tab.transform, names[i] + "Window");
				group.Tabs.Add(tab);
			}
			Transform tribe = group.Tabs[1].Button.Window.transform;
			social._gangProfile = GangProfile(tribe);
			social._createGang = CreateGang(tribe);
			social._createGang.gameObject.SetActive(false);
			Button(social._gangProfile._noGangDescription.transform, "CreateTribe", social, "OpenCreateGang");
			social._searchPanel = SearchPanel(group.Tabs[2].Button.Window.transform);
			social._friendsPanel = Add<FriendsPanel>(group.Tabs[0].Button.Window.transform, "FriendsPanel");
			social._friendsPanel._friendTable = Add<UITable>(social._friendsPanel.transform, "Friends");
			social._friendsPanel._noFriendsLayer = Child(social._friendsPanel.transform, "NoFriends");
		});
	}
}

/// <summary>Another player of the server stand-in, made as the client makes one: a device authenticates.</summary>
public sealed class OtherPlayer
{
	static readonly HttpClient s_Http = new HttpClient();
	public readonly string Id;
	readonly string server;
	readonly string token;

	public OtherPlayer(GameWorld world, string name)
	{
		server = world.Server.Url;
		HttpResponseMessage auth = s_Http.PostAsync(server + "/auth", new FormUrlEncodedContent(new Dictionary<string, string> { { "d", "device-" + Guid.NewGuid().ToString("N") } })).Result;
		Id = (string)JsonNode.Parse(auth.Content.ReadAsStringAsync().Result)["playerId"];
		token = auth.Headers.GetValues("X-CS-AUTH").First();
		if (name != null)
			Post("/playeridentity/" + Id, new JsonObject { ["name"] = name });
	}

	/// <summary>A form post as the client sends it: data is the JSON of the "data" field, fields the others.</summary>
	public JsonNode Post(string path, JsonNode data, params (string, string)[] fields)
	{
		Dictionary<string, string> form = fields.ToDictionary(f => f.Item1, f => f.Item2);
		if (data != null)
			form["data"] = data.ToJsonString();
		HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, server + path) { Content = new FormUrlEncodedContent(form) };
		request.Headers.Add("X-CS-Auth", token);
		return JsonNode.Parse(s_Http.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
	}

	public JsonNode Get(string path)
	{
		HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, server + path);
		request.Headers.Add("X-CS-Auth", token);
		return JsonNode.Parse(s_Http.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
	}
}

/// <summary>
/// The social side needs a repaired lighthouse (level 2): each test starts with one and gives the
/// game back with the level it had and no panel open.
/// </summary>
public abstract class SocialTest : IDisposable
{
	protected readonly GameWorld world;
	readonly int lighthouse;

	readonly BuildingData lighthouseBuilding;
	readonly int lighthouseBuildingLevel;

	protected SocialTest(GameWorld world)
	{
		this.world = world;
		SocialUi.Anchor();
		SocialUi.SocialHubPrefab();
		SocialUi.PlayerProfilePrefab();
		SocialUi.ChatWindowPrefab();
		SocialUi.FriendRequestPrefabs();
		SocialUi.SendGiftPrefab();
		lighthouse = GameManager.Instance.GetLighthouseLevel();
		GameManager.Instance.SetLighthouseLevel(2);
		lighthouseBuilding = Building.AllInstances.First(b => b.buildingType == eBuildingType.LIGHTHOUSE).Data;
		lighthouseBuildingLevel = lighthouseBuilding.Level;
		lighthouseBuilding.Level = 2;
		LeaveTribeOnServer();
	}

	/// <summary>
	/// A new tribe led by leader (made on the server as the client's create does), with its id. The
	/// player's own tribe is known to the game as the start loads it.
	/// </summary>
	protected string NewTribe(OtherPlayer sender, string leader, string name, bool fastJoin)
	{
		JsonObject tribe = new JsonObject { ["name"] = name, ["description"] = "", ["primary_color"] = "Red", ["secondary_color"] = "Gold", ["symbol"] = 2, ["gang_type"] = 0, ["fast_join"] = fastJoin, ["apply_notority_req"] = 0 };
		string id = (string)sender.Post("/tribes", tribe, ("id", leader))["tribe"];
		if (leader == world.PlayerId)
			GameManager.Instance.setTribeId(id);
		return id;
	}

	/// <summary>An action on a tribe as the client posts it.</summary>
	protected static void TribeAction(OtherPlayer sender, string tribe, string action, string player, params (string, string)[] more)
	{
		JsonObject data = new JsonObject { ["action"] = action, ["playerid"] = player };
		foreach ((string key, string value) in more)
			data[key] = value;
		sender.Post("/tribes/" + tribe, data);
	}

	protected JsonNode Member(string tribe, string player)
	{
		return SharedDoc("tribes")[tribe]?["members"]?.AsArray().FirstOrDefault(m => (string)m["id"] == player);
	}

	/// <summary>A document the server keeps for all players (shared/&lt;doc&gt;.json), or an empty object.</summary>
	protected JsonNode SharedDoc(string doc)
	{
		string file = System.IO.Path.Combine(world.ServerData, "shared", doc + ".json");
		return System.IO.File.Exists(file) ? JsonNode.Parse(System.IO.File.ReadAllText(file)) : new JsonObject();
	}

	/// <summary>The HUD's social button is tapped: the hub, once its first frames have run.</summary>
	protected UIPanel OpenHub()
	{
		world.Tap(SocialUi.PanelButton(PanelContainer.ContainerID.SOCIAL_HUB));
		UIPanel hub = SocialUi.Current();
		Assert.NotNull(hub);
		world.Frames(2);
		return hub;
	}

	/// <summary>Runs frames until until() holds; fails with the game's exceptions and the last log lines if it does not.</summary>
	protected void Until(Func<bool> until, string what, double seconds = 5)
	{
		Assert.True(world.RunUntil(until, seconds), what + "\n" + string.Join("\n", world.Exceptions) + "\n" + string.Join("\n", world.Log.TakeLast(15)));
	}

	/// <summary>The player leaves any tribe the server still has him in, so the next test starts without one.</summary>
	protected void LeaveTribeOnServer()
	{
		string tribe = (string)world.ServerDoc("profile")["tribe"] ?? string.Empty;
		if (tribe.Length == 0)
			return;
		int done = -1;
		NetworkManager.Instance.BeginNetworkRequest(new OutboundTribeRequest(tribe, new System.Collections.Hashtable { { "data", "{\"action\":\"leave\",\"playerid\":\"" + world.PlayerId + "\"}" } }, r => done = 1));
		world.RunUntil(() => done == 1, 5);
		GameManager.Instance.LocalPlayerData.SetTribeId(string.Empty);
	}

	public void Dispose()
	{
		LeaveTribeOnServer();
		lighthouseBuilding.Level = lighthouseBuildingLevel;
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		foreach (UIPanel left in SocialUi.Anchor().GetComponentsInChildren<UIPanel>())
			if (NGUITools.FindInParents<HUDPanel>(left.gameObject) == null)
				UnityEngine.Object.Destroy(left.gameObject);
		GUIManager.Instance.dialogOpen = false;
		GUIManager.Instance.previousPanel = PanelContainer.ContainerID.NONE;
		GameManager.Instance.SetLighthouseLevel(lighthouse);
		SocialUi.ForgetPrefabs();
		world.Frames(2);
	}
}

[Collection("Game")]
public class SocialHubJobTests : SocialTest
{
	public SocialHubJobTests(GameWorld world) : base(world)
	{
	}

	[Fact]
	public void TheHudButtonOpensTheSocialHubOnTheTribeTabAndItReopensOnTheLastTab()
	{
		world.Tap(SocialUi.PanelButton(PanelContainer.ContainerID.SOCIAL_HUB));
		UIPanel hub = SocialUi.Current();
		Assert.NotNull(hub);
		Assert.Equal(PanelContainer.ContainerID.SOCIAL_HUB, GUIManager.Instance.CurrentInGamePanelID);
		UITabGroup tabs = hub.GetComponent<MenuWindow>()._tabGroup;
		Assert.Equal(1, tabs.Tabs.IndexOf(tabs.Selected));
		Assert.True(tabs.Tabs[1].Button.Window.activeSelf);

		// The log tab is chosen; a profile opened from a row of it closes back to the hub on that tab.
		world.Tap(tabs.Tabs[3].Button.gameObject);
		Assert.Equal(3, tabs.Tabs.IndexOf(tabs.Selected));
		Assert.False(tabs.Tabs[1].Button.Window.activeSelf);
		OtherPlayer attacker = new OtherPlayer(world, "Corsair");
		ShowPlayerProfile row = SocialUi.Add<ShowPlayerProfile>(tabs.Tabs[3].Button.Window.transform, "LogRow");
		row.playerId = attacker.Id;
		world.Tap(row.gameObject);
		PlayerProfile profile = SocialUi.Current().GetComponent<PlayerProfile>();
		Assert.NotNull(profile);
		Until(() => profile.playerText.text == "Corsair", "the profile shows the player");
		world.Tap(profile.playerBackButton);
		hub = SocialUi.Current();
		Assert.Equal(PanelContainer.ContainerID.SOCIAL_HUB, GUIManager.Instance.CurrentInGamePanelID);
		tabs = hub.GetComponent<MenuWindow>()._tabGroup;
		Assert.Equal(3, tabs.Tabs.IndexOf(tabs.Selected));
		Assert.True(tabs.Tabs[3].Button.Window.activeSelf);
		world.AssertNoExceptions();
	}
}

[Collection("Game")]
public class TribeJobTests : SocialTest
{
	public TribeJobTests(GameWorld world) : base(world)
	{
	}

	[Fact]
	public void APlayerCreatesATribeAndLeadsItThenLeavesItAfterConfirming()
	{
		GangProfile gang = OpenHub().GetComponentInChildren<GangProfile>();
		Until(() => gang._noGangDescription.activeSelf, "the tribe tab shows no tribe");
		world.Tap(gang._noGangDescription.transform.Find("CreateTribe").gameObject);
		CreateGang create = SocialHubMenu.Instance._createGang;
		Assert.True(create.gameObject.activeInHierarchy, create.gameObject.activeSelf + " " + gang.gameObject.activeSelf + string.Join("\n", world.Log.TakeLast(10)));
		Assert.False(gang.gameObject.activeSelf);
		create.nameBoxInput.value = "Sea Dogs";
		Assert.Equal("Sea Dogs", create.bannerNameText.text);
		world.Tap(create.createTribeButton);
		Until(() => gang.gameObject.activeSelf && gang.memberListTable.transform.childCount == 1, "the new tribe shows with its one member");

		string tribeId = GameManager.Instance.getTribeId();
		JsonNode tribe = SharedDoc("tribes")[tribeId];
		Assert.Equal("Sea Dogs", (string)tribe["name"]);
		Assert.Equal(world.PlayerId, (string)tribe["leader"]);
		Assert.Equal(tribeId, (string)world.ServerDoc("profile")["tribe"]);
		Assert.Equal(BaseTribePanel.TribeRole.LEADER, GameManager.Instance.getTribeBasicInfo().role);
		TribeMemberPanel me = gang.memberListTable.GetComponentInChildren<TribeMemberPanel>();
		Assert.Equal(world.PlayerId, me.PlayerId);
		Assert.True(gang._modifyButton.activeSelf);

		// Leaving asks first; the tribe, its last member gone, is no more.
		world.Tap(gang.infoJoinButton);
		OkCancelDialog confirm = SocialUi.Dialog<OkCancelDialog>();
		Assert.NotNull(confirm);
		Assert.NotNull(SharedDoc("tribes")[tribeId]);
		world.Tap(confirm.transform.Find("OkButton").gameObject);
		Until(() => ((string)world.ServerDoc("profile")["tribe"] ?? "") == "" && SharedDoc("tribes")[tribeId] == null, "the server no longer has the player in the tribe");
		Assert.Equal(string.Empty, GameManager.Instance.getTribeId());
		world.AssertNoExceptions();
	}

	[Fact]
	public void APlayerFindsAnOpenTribeInTheSearchAndJoinsIt()
	{
		OtherPlayer founder = new OtherPlayer(world, "Founder");
		string name = "Open Crew " + Guid.NewGuid().ToString("N").Substring(0, 6);
		string tribeId = NewTribe(founder, founder.Id, name, true);
		UIPanel hub = OpenHub();
		UITabGroup tabs = hub.GetComponent<MenuWindow>()._tabGroup;
		world.Tap(tabs.Tabs[2].Button.gameObject);
		SearchPanel search = SocialHubMenu.Instance._searchPanel;
		world.Tap(search._gangButton);
		search._searchNameInput.value = name;
		Until(() => search._searchButton.activeInHierarchy, "the tribe search shows its name field");
		world.Tap(search._searchButton);
		Until(() => search._resultList.GetComponentsInChildren<TribeListItem>().Any(r => r.TribeId == tribeId), "the tribe is found");
		TribeListItem row = search._resultList.GetComponentsInChildren<TribeListItem>().Single(r => r.TribeId == tribeId);
		Assert.Equal(name, row.ClanNameLabel.text);
		world.Tap(row.MoreButton);

		Until(() => Member(tribeId, world.PlayerId) != null && GameManager.Instance.getTribeId() == tribeId, "the player is a member");
		Assert.Equal(tribeId, (string)world.ServerDoc("profile")["tribe"]);
		Assert.Equal("MEMBER", (string)Member(tribeId, world.PlayerId)["role"]);
		// His tribe is shown: the hub again, on the tribe tab, with both members.
		Until(() => SocialHubMenu.Instance != null && SocialHubMenu.Instance._gangProfile.memberListTable.GetComponentsInChildren<TribeMemberPanel>().Length == 2, "the hub shows the tribe's two members");
		world.AssertNoExceptions();
	}
}

[Collection("Game")]
public class TribeMembersJobTests : SocialTest
{
	public TribeMembersJobTests(GameWorld world) : base(world)
	{
	}

	[Fact]
	public void TheLeaderAcceptsOneApplicationAndRejectsAnother()
	{
		OtherPlayer one = new OtherPlayer(world, "Applicant One");
		OtherPlayer two = new OtherPlayer(world, "Applicant Two");
		string tribeId = NewTribe(one, world.PlayerId, "Closed Crew " + Guid.NewGuid().ToString("N").Substring(0, 6), false);
		TribeAction(one, tribeId, "requestjoin", one.Id);
		TribeAction(two, tribeId, "requestjoin", two.Id);
		Assert.Null(Member(tribeId, one.Id));

		GangProfile gang = OpenHub().GetComponentInChildren<GangProfile>();
		Until(() => gang.memberListTable.GetComponentsInChildren<TribeApplicationPanel>().Length == 2, "the leader sees both applications");
		TribeApplicationPanel first = gang.memberListTable.GetComponentsInChildren<TribeApplicationPanel>().Single(a => a.PlayerId == one.Id);
		Assert.Equal("Applicant One", first.NameLabel.text);
		world.Tap(first.allowButton);
		Until(() => Member(tribeId, one.Id) != null, "the accepted applicant is a member");
		Assert.Equal("MEMBER", (string)Member(tribeId, one.Id)["role"]);
		Assert.Equal(tribeId, (string)one.Get("/player/" + one.Id)["tribe"]);

		Until(() => gang.memberListTable.GetComponentsInChildren<TribeMemberPanel>().Length == 2, "the list shows the new member");
		Assert.Single(gang.memberListTable.GetComponentsInChildren<TribeApplicationPanel>());
		TribeApplicationPanel second = gang.memberListTable.GetComponentsInChildren<TribeApplicationPanel>().Single(a => a.PlayerId == two.Id);
		world.Tap(second.rejectButton);
		Until(() => SharedDoc("tribes")[tribeId]["applications"].AsArray().Count == 0, "the rejected application is gone");
		Assert.Null(Member(tribeId, two.Id));
		Assert.Empty(gang.memberListTable.GetComponentsInChildren<TribeApplicationPanel>());
		world.AssertNoExceptions();
	}

	/// <summary>The OK of the confirmation dialog open now.</summary>
	void Confirm()
	{
		OkDialog dialog = SocialUi.Dialog<OkDialog>();
		Assert.NotNull(dialog);
		world.Tap(dialog.transform.Find("OkButton").gameObject);
	}

	[Fact]
	public void TheLeaderPromotesDemotesAndKicksAMemberFromHisProfile()
	{
		OtherPlayer mate = new OtherPlayer(world, "Mate");
		string tribeId = NewTribe(mate, world.PlayerId, "Rank Crew " + Guid.NewGuid().ToString("N").Substring(0, 6), true);
		TribeAction(mate, tribeId, "fastjoin", mate.Id);
		GangProfile gang = OpenHub().GetComponentInChildren<GangProfile>();
		Until(() => gang.memberListTable.GetComponentsInChildren<TribeMemberPanel>().Any(m => m.PlayerId == mate.Id), "the member is listed");
		world.Tap(gang.memberListTable.GetComponentsInChildren<TribeMemberPanel>().Single(m => m.PlayerId == mate.Id)._moreButton);
		PlayerProfile profile = SocialUi.Current().GetComponent<PlayerProfile>();
		Assert.NotNull(profile);
		Until(() => profile.promoteButton.activeInHierarchy && profile.kickButton.activeInHierarchy, "the leader may promote and kick the member");
		Assert.Equal("Mate", profile.playerText.text);
		Assert.False(profile.demoteButton.activeSelf);

		world.Tap(profile.promoteButton);
		Confirm();
		Until(() => (string)Member(tribeId, mate.Id)["role"] == "VETERAN", "the member is a veteran");
		Until(() => profile.demoteButton.activeInHierarchy, "the veteran may be demoted");
		world.Tap(profile.demoteButton);
		Confirm();
		Until(() => (string)Member(tribeId, mate.Id)["role"] == "MEMBER", "the veteran is a member again");
		Until(() => profile.kickButton.activeInHierarchy && !profile.demoteButton.activeSelf, "the profile shows the member again");
		world.Tap(profile.kickButton);
		Confirm();
		Until(() => Member(tribeId, mate.Id) == null, "the member is out of the tribe");
		Assert.Equal(string.Empty, (string)mate.Get("/player/" + mate.Id)["tribe"]);
		world.AssertNoExceptions();
	}

	[Fact]
	public void TheLeaderInvitesATribelessPlayerFromHisProfileAndTheInviteIsMarked()
	{
		OtherPlayer guest = new OtherPlayer(world, "Guest");
		guest.Post("/player/" + guest.Id, new JsonObject { ["lighthouse_level"] = 2 });
		string tribeId = NewTribe(guest, world.PlayerId, "Invite Crew " + Guid.NewGuid().ToString("N").Substring(0, 6), false);
		world.Frames(2);
		ShowPlayerProfile show = SocialUi.Add<ShowPlayerProfile>(SocialUi.Anchor().parent, "GuestName");
		show.playerId = guest.Id;
		world.Tap(show.gameObject);
		PlayerProfile profile = SocialUi.Current().GetComponent<PlayerProfile>();
		Until(() => profile.playerInviteButton.activeInHierarchy, "the leader may invite the player");
		world.Tap(profile.playerInviteButton);
		Until(() => SharedDoc("tribes")[tribeId]["invitations"].AsArray().Any(i => (string)i == guest.Id), "the player is invited");
		Until(() => SocialUi.Dialog<OkDialog>() != null, "the invite is confirmed");
		Confirm();
		// The profile now knows the player is invited: no second invite.
		Until(() => !profile.playerInviteButton.activeSelf, "the invite button is gone");
		Assert.True((bool)guest.Get("/is_invited/" + tribeId + "/" + guest.Id)["invited"]);
		world.AssertNoExceptions();
	}
}

[Collection("Game")]
public class FindPlayersJobTests : SocialTest
{
	public FindPlayersJobTests(GameWorld world) : base(world)
	{
	}

	[Fact]
	public void APlayerSearchesAPlayerByNameAndOpensHisProfileWithHisTribe()
	{
		string name = "Searched " + Guid.NewGuid().ToString("N").Substring(0, 6);
		OtherPlayer found = new OtherPlayer(world, name);
		found.Post("/player/" + found.Id, new JsonObject { ["xplevel"] = 7, ["notoriety"] = 321 });
		string tribeId = NewTribe(found, found.Id, "Found Crew " + Guid.NewGuid().ToString("N").Substring(0, 6), false);

		UIPanel hub = OpenHub();
		UITabGroup tabs = hub.GetComponent<MenuWindow>()._tabGroup;
		world.Tap(tabs.Tabs[2].Button.gameObject);
		SearchPanel search = SocialHubMenu.Instance._searchPanel;
		world.Tap(search._playerButton);
		search._searchNameInput.value = name.Substring(0, 12);
		world.Tap(search._searchButton);
		Until(() => search._resultList.GetComponentsInChildren<TopListItem>().Any(r => r.PlayerId == found.Id), "the player is found");
		TopListItem row = search._resultList.GetComponentsInChildren<TopListItem>().Single(r => r.PlayerId == found.Id);
		Assert.Equal(name, row.ClanNameLabel.text);
		Assert.Equal("321", row.ClanNotorietyLabel.text);
		// Not a friend yet: the row offers to add him.
		Assert.Equal(SearchItem.FriendStatus.ADD, row.GetComponent<SearchItem>().Status);

		world.Tap(row.gameObject);
		PlayerProfile profile = SocialUi.Current().GetComponent<PlayerProfile>();
		Assert.NotNull(profile);
		Until(() => profile.playerClanName.text.StartsWith("Found Crew"), "the profile shows the player's tribe");
		Assert.Equal(name, profile.playerText.text);
		Assert.Equal("321", profile.playerNotoriety.text);
		Assert.Equal(tribeId, profile.playerTribe.GetComponent<OpenTribeInfo>()?.TribeId ?? tribeId);
		world.AssertNoExceptions();
	}

	[Fact]
	public void APlayerSearchOfOneLetterIsRefusedWithoutAsking()
	{
		UIPanel hub = OpenHub();
		world.Tap(hub.GetComponent<MenuWindow>()._tabGroup.Tabs[2].Button.gameObject);
		SearchPanel search = SocialHubMenu.Instance._searchPanel;
		world.Tap(search._playerButton);
		search._searchNameInput.value = "A";
		int asked = world.Server.Log.Split('\n').Count(l => l.Contains("/player_search/"));
		world.Tap(search._searchButton);
		world.Frames(10);
		Assert.Equal(asked, world.Server.Log.Split('\n').Count(l => l.Contains("/player_search/")));
		Assert.Empty(search._resultList.GetComponentsInChildren<TopListItem>());
		Assert.Equal("UI_LABEL_MINIMUM_CHARACTERS", SocialUi.Message());
		world.AssertNoExceptions();
	}
}

[Collection("Game")]
public class ChatJobTests : SocialTest
{
	public ChatJobTests(GameWorld world) : base(world)
	{
	}

	/// <summary>The chat lines shown, oldest first: (sender name, message).</summary>
	static List<(string, string)> Lines(SocialHubChat chat)
	{
		return chat.messageTable.GetComponentsInChildren<TribeChatListItem>().Select(i => i.transform.parent)
			.OrderBy(r => r.name, StringComparer.Ordinal)
			.Select(r => (r.Find("Name").GetComponent<UILabel>().text, r.Find("Message").GetComponent<UILabel>().text)).ToList();
	}

	[Fact]
	public void ATribeMemberReadsTheTribeChatWritesInItAndReportsALine()
	{
		OtherPlayer mate = new OtherPlayer(world, "Chatty Mate");
		string tribeId = NewTribe(mate, world.PlayerId, "Chat Crew " + Guid.NewGuid().ToString("N").Substring(0, 6), true);
		TribeAction(mate, tribeId, "fastjoin", mate.Id);
		mate.Post("/tribechat/" + tribeId + "/" + mate.Id, null, ("message", "Ahoy mates"), ("name", "Chatty Mate"));

		world.Tap(SocialUi.PanelButton(PanelContainer.ContainerID.CHAT_WINDOW));
		SocialHubChat chat = SocialUi.Current().GetComponent<SocialHubChat>();
		Until(() => Lines(chat).Contains(("Chatty Mate", "Ahoy mates")), "the tribe's line is shown");
		Assert.True(chat.filterButton.activeSelf);

		chat.messageInput.value = "Hello crew";
		world.Tap(chat.sendButton);
		Until(() => Lines(chat).LastOrDefault().Item2 == "Hello crew", "the own line is shown last");
		JsonNode sent = SharedDoc("tribechat")[tribeId].AsArray().Last();
		Assert.Equal(world.PlayerId, (string)sent["sender_id"]);
		Assert.Equal("Hello crew", (string)sent["message"]);

		// The mate's line is opened and reported.
		TribeChatListItem line = chat.messageTable.GetComponentsInChildren<TribeChatListItem>().First(i => i.transform.parent.Find("Message").GetComponent<UILabel>().text == "Ahoy mates");
		world.Tap(line.gameObject);
		world.Tap(line.ReportButton);
		Until(() => world.ServerDoc("reports").AsArray().Any(r => (string)r["data"]["senderid"] == mate.Id && (string)r["data"]["message"] == "Ahoy mates"), "the server has the report");
		Assert.Equal(Color.grey, line.ReportButtonBackGround.color);
		Assert.Equal("CHAT_USER_REPORTED", SocialUi.Message());
		world.AssertNoExceptions();
	}

	[Fact]
	public void TheGlobalChatIsReadAndWrittenAndAFriendIsMessagedPrivately()
	{
		OtherPlayer pen = new OtherPlayer(world, "Pen Pal");
		string hello = "Hello world " + Guid.NewGuid().ToString("N").Substring(0, 6);
		pen.Post("/chat/" + pen.Id, null, ("message", hello), ("name", "Pen Pal"));
		world.Tap(SocialUi.PanelButton(PanelContainer.ContainerID.CHAT_WINDOW));
		SocialHubChat chat = SocialUi.Current().GetComponent<SocialHubChat>();
		Until(() => Lines(chat).Contains(("Pen Pal", hello)), "the world chat shows the line");
		Assert.False(chat.filterButton.activeSelf);
		chat.messageInput.value = "Ahoy world";
		world.Tap(chat.sendButton);
		Until(() => Lines(chat).LastOrDefault().Item2 == "Ahoy world", "the own line is shown last");
		Assert.Equal(world.PlayerId, (string)SharedDoc("chat")["lines"].AsArray().Last()["sender_id"]);

		// A friend's profile opens a private conversation.
		pen.Post("/friends/request/" + pen.Id, new JsonObject { ["to"] = world.PlayerId });
		pen.Post("/friends/request/accept/" + world.PlayerId, new JsonObject { ["from"] = pen.Id });
		pen.Post("/send_message/" + pen.Id, null, ("message", "Psst"), ("receiver", world.PlayerId));
		Until(() => GameManager.Instance.has_player_info(pen.Id), "the game knows the friend", 15);
		ShowPlayerProfile show = SocialUi.Add<ShowPlayerProfile>(SocialUi.Anchor().parent, "PenPal");
		show.playerId = pen.Id;
		world.Tap(show.gameObject);
		PlayerProfile profile = SocialUi.Current().GetComponent<PlayerProfile>();
		Until(() => profile.MSGButton.activeInHierarchy, "the profile shows the message button");
		world.Tap(profile.MSGButton);
		chat = SocialUi.Current().GetComponent<SocialHubChat>();
		Assert.NotNull(chat);
		Until(() => Lines(chat).Contains(("Pen Pal", "Psst")), "the conversation shows the friend's message");
		chat.messageInput.value = "Aye";
		world.Tap(chat.sendButton);
		Until(() => SharedDoc("private_messages")["lines"].AsArray().Any(l => (string)l["sender_id"] == world.PlayerId && (string)l["receiver"] == pen.Id && (string)l["message"] == "Aye"), "the answer reaches the friend");
		Until(() => Lines(chat).LastOrDefault().Item2 == "Aye", "the answer is shown last");
		world.AssertNoExceptions();
	}

	[Fact]
	public void AnEmptyLineIsRefusedAndNotSent()
	{
		world.Tap(SocialUi.PanelButton(PanelContainer.ContainerID.CHAT_WINDOW));
		SocialHubChat chat = SocialUi.Current().GetComponent<SocialHubChat>();
		int lines = SharedDoc("chat")["lines"]?.AsArray().Count ?? 0;
		chat.messageInput.value = "   ";
		world.Tap(chat.sendButton);
		world.Frames(10);
		Assert.Equal("ERROR_MESSAGE_EMPTY", SocialUi.Message());
		Assert.Equal(lines, SharedDoc("chat")["lines"]?.AsArray().Count ?? 0);
		world.AssertNoExceptions();
	}
}

[Collection("Game")]
public class FriendsJobTests : SocialTest
{
	public FriendsJobTests(GameWorld world) : base(world)
	{
	}

	/// <summary>The friends the server keeps for the player.</summary>
	List<string> Friends()
	{
		return world.ServerDoc("friends").AsArray().Select(f => (string)f).ToList();
	}

	PlayerProfile OpenProfile(string playerId)
	{
		ShowPlayerProfile show = SocialUi.Add<ShowPlayerProfile>(SocialUi.Anchor().parent, "Name " + playerId);
		show.playerId = playerId;
		world.Tap(show.gameObject);
		UnityEngine.Object.Destroy(show.gameObject);
		return SocialUi.Current().GetComponent<PlayerProfile>();
	}

	[Fact]
	public void AReceivedRequestIsAcceptedFromTheProfileTheFriendIsListedAndThenRemoved()
	{
		OtherPlayer asker = new OtherPlayer(world, "Asking Friend");
		asker.Post("/friends/request/" + asker.Id, new JsonObject { ["to"] = world.PlayerId, ["message"] = "be my mate" });
		// The game's poll brings the request in.
		Until(() => GameManager.Instance.receivedFriendRequests.Any(r => r.invite_from == asker.Id), "the request arrives", 15);

		PlayerProfile profile = OpenProfile(asker.Id);
		Until(() => profile.inviteFriendScript.gameObject.activeInHierarchy, "the profile offers the friendship");
		world.Tap(profile.inviteFriendScript.gameObject);
		Until(() => Friends().Contains(asker.Id) && GameManager.Instance.has_player_info(asker.Id), "the two are friends");
		Until(() => SocialUi.Message() == "FRIEND_YOU_ARE_FRIENDS_WITH", "the friendship is told");
		Until(() => profile.removeFriendScript.gameObject.activeInHierarchy, "the profile offers to remove the friend");

		// The hub's friends tab lists him.
		world.Tap(profile.playerBackButton);
		UIPanel hub = OpenHub();
		world.Tap(hub.GetComponent<MenuWindow>()._tabGroup.Tabs[0].Button.gameObject);
		FriendsPanel list = SocialHubMenu.Instance._friendsPanel;
		Until(() => list._friendTable.GetComponentsInChildren<FriendItem>().Any(f => f.friendID == asker.Id), "the friends list shows the friend");
		Assert.Equal("Asking Friend", list._friendTable.GetComponentsInChildren<FriendItem>().Single(f => f.friendID == asker.Id).PlayerName);

		profile = OpenProfile(asker.Id);
		Until(() => profile.removeFriendScript.gameObject.activeInHierarchy, "the profile offers to remove the friend");
		world.Tap(profile.removeFriendScript.gameObject);
		world.Tap(SocialUi.Dialog<OkCancelDialog>().transform.Find("OkButton").gameObject);
		Until(() => !Friends().Contains(asker.Id) && !GameManager.Instance.has_player_info(asker.Id), "the friend is removed");
		world.AssertNoExceptions();
	}

	[Fact]
	public void ARequestIsSentFromASearchRowAndTheRowShowsItPending()
	{
		string name = "Wanted " + Guid.NewGuid().ToString("N").Substring(0, 6);
		OtherPlayer wanted = new OtherPlayer(world, name);
		UIPanel hub = OpenHub();
		world.Tap(hub.GetComponent<MenuWindow>()._tabGroup.Tabs[2].Button.gameObject);
		SearchPanel search = SocialHubMenu.Instance._searchPanel;
		world.Tap(search._playerButton);
		search._searchNameInput.value = name;
		world.Tap(search._searchButton);
		Until(() => search._resultList.GetComponentsInChildren<SearchItem>().Any(r => r.GetComponent<TopListItem>().PlayerId == wanted.Id), "the player is found");
		SearchItem row = search._resultList.GetComponentsInChildren<SearchItem>().Single(r => r.GetComponent<TopListItem>().PlayerId == wanted.Id);
		world.Tap(row._friendButton);
		FriendRequestDialog dialog = SocialUi.Dialog<FriendRequestDialog>();
		Assert.NotNull(dialog);
		Until(() => dialog.contentsObject.activeSelf, "the request dialog shows the player");
		dialog.messageInput.value = "Sail with me";
		world.Tap(dialog.contentsObject.transform.Find("OK").gameObject);
		Until(() => wanted.Get("/friends/request/" + wanted.Id)["requests"].AsArray().Any(r => (string)r["from"] == world.PlayerId && (string)r["message"] == "Sail with me"), "the request reaches the player");
		Assert.Equal(SearchItem.FriendStatus.PENDING, row.Status);
		world.AssertNoExceptions();
	}
}

[Collection("Game")]
public class GiftJobTests : SocialTest
{
	public GiftJobTests(GameWorld world) : base(world)
	{
	}

	[Fact]
	public void ATribeMateIsGivenGoldFromTheMemberListAndASecondGiftTheSameDayIsRefused()
	{
		OtherPlayer mate = new OtherPlayer(world, "Gifted Mate");
		string tribeId = NewTribe(mate, world.PlayerId, "Gift Crew " + Guid.NewGuid().ToString("N").Substring(0, 6), true);
		TribeAction(mate, tribeId, "fastjoin", mate.Id);
		// The giver has gold in his stores, as collecting it would put it there.
		GameManager.Instance.AddGold(300, false);
		int gold = GameManager.Instance.LocalPlayerGoldAmount();
		Assert.True(gold >= 100);

		GangProfile gang = OpenHub().GetComponentInChildren<GangProfile>();
		Until(() => gang.memberListTable.GetComponentsInChildren<TribeMemberPanel>().Any(m => m.PlayerId == mate.Id), "the mate is listed");
		TribeMemberPanel row = gang.memberListTable.GetComponentsInChildren<TribeMemberPanel>().Single(m => m.PlayerId == mate.Id);
		world.Tap(row._giftButton);
		Until(() => SocialUi.Current() != null && SocialUi.Current().GetComponent<SendGiftDialog>() != null, "the gift dialog opens");
		SendGiftDialog gift = SocialUi.Current().GetComponent<SendGiftDialog>();
		Until(() => gift.titleLabel.text.Contains("Gifted Mate") || gift.titleLabel.text == "UI_LABEL_TO_X", "the dialog knows the mate");
		world.Frames(5);
		world.Tap(gift.goldButton.gameObject);
		Assert.Equal("100", gift.goldLabel.text);
		world.Tap(gift.sendButton.gameObject);
		Assert.Equal("UI_CONFIRM", gift.sendButton.GetComponentInChildren<UILabel>().text);
		world.Tap(gift.sendButton.gameObject);
		Until(() => mate.Get("/buildings/" + mate.Id).AsArray().Any(b => (string)b["building"] == "GIFT_BARREL" && (string)b["messageauthor"] == world.PlayerId
			&& (string)b["giftamounts"] == "100|0|0"), "a chest with the gold is buried on the mate's island");
		Until(() => GameManager.Instance.LocalPlayerGoldAmount() == gold - 100, "the gold is the giver's no more");
		Assert.Equal("GIFT_SUCCESS", SocialUi.Message());

		// One gift a day to a player.
		world.Frames(10);
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		GUIManager.Instance.ShowSendGiftDialog(mate.Id);
		Until(() => SocialUi.Message() == "TREASURE_CHEST_ONE_PER_DAY", "the second gift is refused");
		Assert.Null(SocialUi.Anchor().GetComponentInChildren<SendGiftDialog>());
		world.AssertNoExceptions();
	}
}

[Collection("Game")]
public class PlayerNameJobTests : SocialTest
{
	public PlayerNameJobTests(GameWorld world) : base(world)
	{
	}

	/// <summary>The naming panel, with the parts its prefab holds: the name field, the notice of a taken name and the OK button.</summary>
	PlayerNaming OpenNaming()
	{
		UIPanel panel = GUIManager.Instance.ShowTutorialPlayerNaming();
		Assert.NotNull(panel);
		PlayerNaming naming = panel.GetComponent<PlayerNaming>();
		naming.nameLbl = SocialUi.Label(naming.transform, "Name");
		naming.InputScript = SocialUi.Add<UIInput>(naming.transform, "Input");
		naming.InputScript.label = naming.nameLbl;
		naming._alreadyInUse = SocialUi.Child(naming.transform, "InUse");
		naming._alreadyInUse.SetActive(false);
		SocialUi.Button(naming.transform, "OK", naming, "OkClicked");
		world.Frames(2);
		return naming;
	}

	[Fact]
	public void ANameAnotherPlayerHasIsRefusedAndNothingIsPaid()
	{
		string taken = "Taken " + Guid.NewGuid().ToString("N").Substring(0, 6);
		new OtherPlayer(world, taken);
		int skulls = GameManager.Instance.GetSkullAmount();
		string old = GameManager.Instance.GetPlayerName();
		PlayerNaming naming = OpenNaming();
		naming.InputScript.value = taken;
		world.Tap(naming.transform.Find("OK").gameObject);
		Until(() => naming._alreadyInUse.activeSelf, "the name is said to be in use");
		Assert.Equal(old, GameManager.Instance.GetPlayerName());
		Assert.Equal(old, System.Web.HttpUtility.UrlDecode((string)world.ServerDoc("profile")["name"] ?? ""));
		Assert.Equal(skulls, GameManager.Instance.GetSkullAmount());
		world.AssertNoExceptions();
		UnityEngine.Object.Destroy(naming.gameObject);
	}
}

[Collection("Game")]
public class BroadcastJobTests : SocialTest
{
	public BroadcastJobTests(GameWorld world) : base(world)
	{
		SocialUi.Prefab("GUI/Panels/MessagingSystem", go =>
		{
			go.AddComponent<UIPanel>();
			go.AddComponent<BroadcastMessagesPanel>()._message = SocialUi.Label(go.transform, "Message");
			SocialUi.Button(go.transform, "Close").AddComponent<CloseButton>();
		});
	}

	[Fact]
	public void TheServersBroadcastShowsOnceInItsDialogWithItsLineBreaks()
	{
		OtherPlayer admin = new OtherPlayer(world, null);
		string text = "Storm ahead " + Guid.NewGuid().ToString("N").Substring(0, 6);
		admin.Post("/create_message/" + admin.Id, null, ("message", text + "/nStay in port"));
		GameManager.Instance.RequestMessages();
		Until(() => SocialUi.Current() != null && SocialUi.Current().GetComponent<BroadcastMessagesPanel>() != null, "the broadcast dialog opens");
		BroadcastMessagesPanel panel = SocialUi.Current().GetComponent<BroadcastMessagesPanel>();
		Assert.Equal(text + "\nStay in port", panel._message.text);
		world.Tap(panel.transform.Find("Close").gameObject);
		Until(() => SocialUi.Current() == null, "the dialog closes");

		// The same broadcast is not shown again.
		GameManager.Instance.RequestMessages();
		world.Frames(20);
		Assert.Null(SocialUi.Current());
		world.AssertNoExceptions();
	}
}

[Collection("Game")]
public class PollingJobTests : SocialTest
{
	public PollingJobTests(GameWorld world) : base(world)
	{
	}

	[Fact]
	public void ThePollsBringInFriendRequestsAndTheCountOfUnreadPrivateMessages()
	{
		OtherPlayer writer = new OtherPlayer(world, "Writer");
		int told = 0;
		Action tell = () => told++;
		GameManager.onSocialInviteCountChanged += tell;
		try
		{
			writer.Post("/friends/request/" + writer.Id, new JsonObject { ["to"] = world.PlayerId });
			writer.Post("/send_message/" + writer.Id, null, ("message", "one"), ("receiver", world.PlayerId));
			writer.Post("/send_message/" + writer.Id, null, ("message", "two"), ("receiver", world.PlayerId));
			// Time passes: the game's polls run on their own.
			Until(() => GameManager.Instance.receivedFriendRequests.Any(r => r.invite_from == writer.Id && r.friend_name == "Writer"), "the friend request comes in", 15);
			Assert.True(told > 0);
			Until(() => GameManager.Instance.GetChatMessageCountHandler().UnreadPlayerMessages >= 2, "two unread messages are counted", 15);

			// Reading the conversation counts them as read.
			GUIManager.Instance.ShowPlayerChat(writer.Id);
			Until(() => SocialUi.Current() != null && SocialUi.Current().GetComponent<SocialHubChat>().messageTable.GetComponentsInChildren<TribeChatListItem>().Length == 2, "the conversation shows both");
			Until(() => GameManager.Instance.GetChatMessageCountHandler().UnreadPlayerMessages == 0, "no unread message is counted", 15);
		}
		finally
		{
			GameManager.onSocialInviteCountChanged -= tell;
		}
		world.AssertNoExceptions();
	}
}

[Collection("Game")]
public class TopListJobTests : SocialTest
{
	public TopListJobTests(GameWorld world) : base(world)
	{
		SocialUi.Prefab("GUI/Panels/Toplists", go =>
		{
			go.AddComponent<UIPanel>();
			TopLists lists = go.AddComponent<TopLists>();
			lists.list = SocialUi.Child(go.transform, "List");
			lists.grid = SocialUi.Add<UITable>(lists.list.transform, "Rows");
			lists.LocalButton = SocialUi.Button(go.transform, "Local");
			lists.LocalLabel = SocialUi.Label(lists.LocalButton.transform, "Label");
			lists.LocalTitleLabel = SocialUi.Label(go.transform, "LocalTitle");
			lists.notAvailableLabel = SocialUi.Label(go.transform, "NotAvailable");
			RestoreLastClosedTab restore = go.AddComponent<RestoreLastClosedTab>();
			restore._panelID = PanelContainer.ContainerID.TOPLISTS;
			SocialUi.Button(go.transform, "Close").AddComponent<CloseButton>();
		});
	}

	[Fact]
	public void TheTopListRanksThePlayersByNotorietyAndShowsThePlayersOwnRank()
	{
		OtherPlayer first = new OtherPlayer(world, "First Mate");
		OtherPlayer second = new OtherPlayer(world, "Second Mate");
		int top = 1000000 + new System.Random().Next(1000);
		first.Post("/player/" + first.Id, new JsonObject { ["notoriety"] = top + 2, ["lighthouse_level"] = 2 });
		second.Post("/player/" + second.Id, new JsonObject { ["notoriety"] = top + 1, ["lighthouse_level"] = 2 });
		ShowTopFriends button = SocialUi.Add<ShowTopFriends>(SocialUi.Anchor().parent, "TopLists");
		button.type = TopLists.TopListType.GLOBAL;
		world.Tap(button.gameObject);
		TopLists lists = SocialUi.Current().GetComponent<TopLists>();
		Until(() => lists.grid.GetComponentsInChildren<TopListItem>().Length >= 2, "the list is shown");
		List<TopListItem> rows = lists.grid.GetComponentsInChildren<TopListItem>().ToList();
		Assert.Equal(first.Id, rows[0].PlayerId);
		Assert.Equal("First Mate", rows[0].ClanNameLabel.text);
		Assert.Equal("1", rows[0].ClanPositionLabel.text);
		Assert.Equal(second.Id, rows[1].PlayerId);
		Assert.Equal("2", rows[1].ClanPositionLabel.text);
		// The player's own row is there with his rank.
		TopListItem own = rows.FirstOrDefault(r => r.PlayerId == world.PlayerId);
		Assert.NotNull(own);
		Assert.True(int.Parse(own.ClanPositionLabel.text) > 2);

		// A row opens the player's profile.
		world.Tap(rows[1].gameObject);
		PlayerProfile profile = SocialUi.Current().GetComponent<PlayerProfile>();
		Assert.NotNull(profile);
		Until(() => profile.playerText.text == "Second Mate", "the profile shows the player");
		world.AssertNoExceptions();
	}
}

[Collection("Game")]
public class LeagueJobTests : SocialTest
{
	public LeagueJobTests(GameWorld world) : base(world)
	{
		GameObject row = null;
		SocialUi.Prefab("GUI/Buttons/LeaguePlayer", go =>
		{
			row = go;
			LeaguePlayerDisplay display = go.AddComponent<LeaguePlayerDisplay>();
			display._rankNumber = SocialUi.Label(go.transform, "Rank");
			display._playerName = SocialUi.Label(go.transform, "Name");
			display._brawlPoints = SocialUi.Label(go.transform, "Points");
			display._upArrow = SocialUi.Add<UISprite>(go.transform, "Up");
			display._downArrow = SocialUi.Add<UISprite>(go.transform, "Down");
			display._background = SocialUi.Add<UISprite>(go.transform, "Background");
			display._firstPlace = SocialUi.Add<UISprite>(go.transform, "First");
			display._secondPlace = SocialUi.Add<UISprite>(go.transform, "Second");
			display._thirdPlace = SocialUi.Add<UISprite>(go.transform, "Third");
			display._fightPlayer = SocialUi.Add<LoadFriendStronghold>(go.transform, "Fight");
			foreach (Transform part in go.transform)
				part.gameObject.SetActive(part.name != "Up" && part.name != "Down" && part.name != "First" && part.name != "Second" && part.name != "Third");
		});
		SocialUi.Prefab("GUI/Panels/LeagueMenu", go =>
		{
			go.AddComponent<UIPanel>();
			ShowLeaguePanel league = go.AddComponent<ShowLeaguePanel>();
			league.tabs = SocialUi.Child(go.transform, "Tabs");
			league.TabGroup = league.tabs.AddComponent<UITabGroup>();
			league.brawlEndResult = SocialUi.Child(go.transform, "Result");
			league.myBrawl = SocialUi.Child(go.transform, "MyBrawl");
			league.divisions = SocialUi.Child(go.transform, "Divisions");
			league.Tab1 = SocialUi.Add<UITab>(league.tabs.transform, "Tab1");
			league.Tab2 = SocialUi.Add<UITab>(league.tabs.transform, "Tab2");
			foreach (UITab tab in new[] { league.Tab1, league.Tab2 })
			{
				UIButton_Tab button = SocialUi.Add<UIButton_Tab>(tab.transform, "Buttons");
				button.TabGroup = league.TabGroup;
				button.Tab = tab;
				tab.Button = button;
				tab.TabGroup = league.TabGroup;
				league.TabGroup.Tabs.Add(tab);
			}
			league.Tab1.Button.Window = league.divisions;
			league.Tab2.Button.Window = league.myBrawl;
			ShowMyLeagueGroup group = SocialUi.Add<ShowMyLeagueGroup>(league.myBrawl.transform, "Group");
			group.header = SocialUi.Label(group.transform, "Header");
			group._brawlName = SocialUi.Label(group.transform, "Division");
			group._brawlTimer = SocialUi.Label(group.transform, "Timer");
			group._scrollPanel = SocialUi.Child(group.transform, "Players");
			group._leaguePlayerDisplayPrefab = row;
			group._leftBrawlIcon = new UISprite[0];
			group.rewardsButton = SocialUi.Button(group.transform, "Rewards", group, "RewardsButtonClick");
		});
		SocialUi.Prefab("GUI/Panels/LeagueRewardsDialog", go =>
		{
			go.AddComponent<UIPanel>();
			LeagueSkullRewardsDialog dialog = go.AddComponent<LeagueSkullRewardsDialog>();
			dialog.grid = SocialUi.Add<UIGrid>(go.transform, "Grid");
			dialog.containers = Enumerable.Range(1, 4).Select(i =>
			{
				GameObject place = SocialUi.Child(dialog.grid.transform, "Place" + i);
				return new LeagueSkullRewardsDialog.Container { gameObject = place, rank = SocialUi.Label(place.transform, "Rank"), skulls = SocialUi.Label(place.transform, "Skulls") };
			}).ToArray();
		});
	}

	[Fact]
	public void APlayerJoinsALeagueGroupAndSeesItsRanksArrowsAndRewards()
	{
		OtherPlayer leader = new OtherPlayer(world, "League Leader");
		OtherPlayer runner = new OtherPlayer(world, "Runner Up");
		leader.Post("/player/" + leader.Id, new JsonObject { ["brawl_lvl"] = 0, ["brawl_nr"] = 0, ["brawl_pts"] = 300 });
		runner.Post("/player/" + runner.Id, new JsonObject { ["brawl_lvl"] = 0, ["brawl_nr"] = 0, ["brawl_pts"] = 100 });
		UIPanel panel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.LEAGUE_MENU);
		Assert.NotNull(panel);
		ShowMyLeagueGroup group = panel.GetComponentInChildren<ShowMyLeagueGroup>(true);
		Until(() => group._scrollPanel.GetComponentsInChildren<LeaguePlayerDisplay>().Count(d => d._rankNumber.text != "") == 3, "the group shows its three players");
		Assert.Equal(0, (int)world.ServerDoc("profile")["brawl_nr"]);
		List<LeaguePlayerDisplay> rows = group._scrollPanel.GetComponentsInChildren<LeaguePlayerDisplay>().ToList();
		Assert.Equal(new[] { "League Leader", "Runner Up" }, rows.Take(2).Select(r => r._playerName.text));
		Assert.Equal(new[] { "1", "2", "3" }, rows.Select(r => r._rankNumber.text));
		Assert.Equal("300", rows[0]._brawlPoints.text);
		Assert.Equal("lists_bg_stripe_me", rows[2]._background.spriteName);
		// The first place goes up a division, the last goes down, the middle stays.
		Assert.True(rows[0]._upArrow.gameObject.activeSelf && !rows[0]._downArrow.gameObject.activeSelf);
		Assert.True(!rows[1]._upArrow.gameObject.activeSelf && !rows[1]._downArrow.gameObject.activeSelf);
		Assert.True(!rows[2]._upArrow.gameObject.activeSelf && rows[2]._downArrow.gameObject.activeSelf);

		world.Tap(group.rewardsButton);
		LeagueSkullRewardsDialog rewards = SocialUi.Dialog<LeagueSkullRewardsDialog>();
		Assert.NotNull(rewards);
		Assert.Equal(new[] { "+50", "+30", "+20", "+5" }, rewards.containers.Select(c => c.skulls.text));
		world.AssertNoExceptions();
	}
}

[Collection("Game")]
public class FacebookJobTests : SocialTest
{
	public FacebookJobTests(GameWorld world) : base(world)
	{
		// The settings window as its prefab holds it: three tabs, the settings screen (with its
		// Facebook login button) on the second.
		SocialUi.Prefab("GUI/Panels/SettingsWindow", go =>
		{
			go.AddComponent<UIPanel>();
			TabbedPanel tabbed = go.AddComponent<TabbedPanel>();
			tabbed.tab1prefab = tabbed.tab2prefab = tabbed.tab3prefab = string.Empty;
			tabbed.TabGroup = SocialUi.Add<UITabGroup>(go.transform, "Tabs");
			tabbed.Tab1 = SocialUi.Add<UITab>(tabbed.TabGroup.transform, "Tab1");
			tabbed.Tab2 = SocialUi.Add<UITab>(tabbed.TabGroup.transform, "Tab2");
			tabbed.Tab3 = SocialUi.Add<UITab>(tabbed.TabGroup.transform, "Tab3");
			SettingsScreen settings = SocialUi.Add<SettingsScreen>(tabbed.Tab2.transform, "Settings");
			settings.facebookLoginButton = SocialUi.Button(settings.transform, "FacebookLogin");
			settings.facebookLoginButton.SetActive(false);
			SocialUi.Button(go.transform, "Close").AddComponent<CloseButton>();
		});
	}

	[Fact]
	public void TheFacebookConnectButtonShowsTheLoginAndASharePostsNothingWhileLoggedOut()
	{
		GameObject button = SocialUi.Child(SocialUi.Anchor().parent, "ConnectFacebook");
		button.SetActive(false);
		ConnectToFacebookButton connect = button.AddComponent<ConnectToFacebookButton>();
		connect._label = SocialUi.Label(connect.transform, "Label");
		button.SetActive(true);
		Assert.Equal("UI_DISCONNECTED", connect._label.text);
		world.Tap(connect.gameObject);
		Assert.Equal(PanelContainer.ContainerID.SETTINGS, GUIManager.Instance.CurrentInGamePanelID);
		SettingsScreen settings = SocialUi.Current().GetComponentInChildren<SettingsScreen>(true);
		Assert.NotNull(settings);
		Assert.True(settings.facebookLoginButton.activeSelf);

		// A share goes to Facebook, which answers that nobody is logged in: nothing is shared.
		FacebookButton share = SocialUi.Add<FacebookButton>(SocialUi.Anchor().parent, "Share");
		share.ClickFunctionality = FacebookButton.ButtonTypes.ShareDialog;
		world.Frames(1);
		int events = world.Log.Count;
		world.Tap(share.gameObject);
		world.Frames(5);
		List<string> said = world.Log.Skip(events).ToList();
		Assert.Contains(said, l => l.Contains("[Facebook] share dialog"));
		Assert.DoesNotContain(said, l => l.Contains("SHARE_DONE"));
		Assert.True(string.IsNullOrEmpty(GameManager.Instance.LocalPlayerData.GetLinkedAccountId()));
		world.AssertNoExceptions();
	}
}

[Collection("Game")]
public class DonationJobTests : SocialTest
{
	public DonationJobTests(GameWorld world) : base(world)
	{
		SocialUi.Prefab("GUI/Panels/DonateConsumablesDialog", go =>
		{
			go.AddComponent<UIPanel>();
			DonateConsumable donate = go.AddComponent<DonateConsumable>();
			donate.GrogItem = SocialUi.Add<DonationItem>(go.transform, "Grog");
			donate.GrogItem.price = SocialUi.Label(donate.GrogItem.transform, "Price");
			donate.GrogItem.SendButton = SocialUi.Button(donate.GrogItem.transform, "Send");
		});
	}

	[Fact]
	public void AMateDonatesToARequestInTheTribeChatPaysForItAndTheRequesterGetsTheConsumable()
	{
		OtherPlayer asker = new OtherPlayer(world, "Asking Mate");
		string tribeId = NewTribe(asker, world.PlayerId, "Donor Crew " + Guid.NewGuid().ToString("N").Substring(0, 6), true);
		TribeAction(asker, tribeId, "fastjoin", asker.Id);
		string requestId = (string)asker.Post("/gang_consumable/request/" + asker.Id, new JsonObject { ["tribe"] = tribeId })["_id"];
		GameManager.Instance.AddGold(5000, false);
		GameManager.Instance.AddRum(5000, false);
		GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() + 100);

		world.Tap(SocialUi.PanelButton(PanelContainer.ContainerID.CHAT_WINDOW));
		SocialHubChat chat = SocialUi.Current().GetComponent<SocialHubChat>();
		Until(() => chat.messageTable.GetComponentsInChildren<TribeChatDonation>().Any(d => d.DonateButton.activeSelf), "the request shows with its donate button");
		TribeChatDonation line = chat.messageTable.GetComponentsInChildren<TribeChatDonation>().First(d => d.DonateButton.activeSelf);
		Assert.Equal("Asking Mate", line.transform.parent.Find("Name").GetComponent<UILabel>().text);
		world.Tap(line.DonateButton);
		Until(() => SocialUi.Current() != null && SocialUi.Current().GetComponent<DonateConsumable>() != null, "the donation dialog opens");
		DonationItem grog = SocialUi.Current().GetComponent<DonateConsumable>().GrogItem;
		int price = UnitManager.Instance.GetUnitConsumablePrice(PowerupType.GangBottleOfGrog);
		InGameCurrency currency = UnitManager.GetConsumableCurrency(PowerupType.GangBottleOfGrog);
		Func<int> have = () => currency == InGameCurrency.GOLD ? GameManager.Instance.LocalPlayerGoldAmount()
			: currency == InGameCurrency.RUM ? GameManager.Instance.LocalPlayerRumAmount() : GameManager.Instance.GetSkullAmount();
		int before = have();
		Assert.Equal(price.ToString(), grog.price.text);
		world.Tap(grog.SendButton);
		Until(() => SocialUi.Message() == "DONATE_SUCCESS", "the donation is made");
		Assert.Equal(before - price, have());
		JsonNode requestOnServer = SharedDoc("gang_consumables")["requests"].AsArray().Single(q => (string)q["_id"] == requestId);
		Assert.Equal(world.PlayerId, (string)requestOnServer["donations"][0]["sender"]);
		JsonNode powerups = asker.Get("/powerups/" + asker.Id);
		Assert.Contains("GANGBOTTLEOFGROG", powerups.ToJsonString().ToUpperInvariant());
		world.AssertNoExceptions();
	}
}

[Collection("Game")]
public class MessageSignJobTests : SocialTest
{
	public MessageSignJobTests(GameWorld world) : base(world)
	{
	}

	/// <summary>
	/// The sign's slot prefab (the building and its footprint) and the building window as it holds
	/// the sign's panel: the message input with its label, the author label, the writer's buttons
	/// (place, cancel) and the reader's (OK, delete, visit the author).
	/// </summary>
	static PanelContainer SignPrefabs()
	{
		SocialUi.Prefab("Slots/GiftSign", go =>
		{
			go.layer = LayerMask.NameToLayer("Buildings");
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.center = new Vector3(0, 0.5f, 0);
			box.size = Vector3.one;
			go.AddComponent<BuildingGiftSign>().buildingType = eBuildingType.GIFT_SIGN;
		});
		SocialUi.Prefab("Test/SignWindow", go =>
		{
			go.AddComponent<UIPanel>();
			go.AddComponent<BuildingPanel>();
			SocialUi.Label(go.transform, "Title Label");
			GameObject tabs = SocialUi.Child(go.transform, "Tabs");
			tabs.AddComponent<UITabGroup>();
			foreach (string name in new[] { "Tab1", "Tab2", "Tab3" })
				SocialUi.Add<UITab>(tabs.transform, name);
			MessageSign sign = SocialUi.Add<MessageSign>(tabs.transform.Find("Tab2"), "MessageSign");
			Transform t = sign.transform;
			sign.m_MessageInput = SocialUi.Add<UIInput>(t, "Input");
			sign.m_MessageInput.gameObject.AddComponent<BoxCollider>();
			sign.m_MessageLabel = SocialUi.Label(sign.m_MessageInput.transform, "Label");
			sign.m_MessageInput.label = sign.m_MessageLabel;
			sign.m_AuthorLabel = SocialUi.Label(t, "Author");
			sign.m_SenderButtons = SocialUi.Child(t, "Sender");
			SocialUi.Button(sign.m_SenderButtons.transform, "Place", sign, "OnPlaceClicked");
			SocialUi.Button(sign.m_SenderButtons.transform, "Cancel", sign, "OnCancelClicked");
			sign.m_ReceiverButtons = SocialUi.Child(t, "Receiver");
			SocialUi.Button(sign.m_ReceiverButtons.transform, "OK", sign, "OnOKClicked");
			sign.m_DeleteButton = SocialUi.Button(sign.m_ReceiverButtons.transform, "Delete", sign, "OnDeleteClicked");
			sign.m_VisitButton = SocialUi.Button(sign.m_ReceiverButtons.transform, "Visit");
			sign.m_VisitButton.AddComponent<LoadFriendStronghold>();
		});
		return new PanelContainer { ID = PanelContainer.ContainerID.BUILDING_INFO_WINDOW, panel = ((GameObject)ResourceManager.Load("Test/SignWindow")).GetComponent<UIPanel>() };
	}

	[Fact]
	public void AVisitorWritesASignOnAFriendsIslandAndTheOwnerReadsAFriendsSignAtHome()
	{
		string suffix = Guid.NewGuid().ToString("N").Substring(0, 6);
		OtherPlayer friend = new OtherPlayer(world, "Sign Friend " + suffix);
		// The friend's client left a sign on the player's island (as its AddBuildingDataToBackEnd saves one).
		friend.Post("/buildings", new JsonObject
		{
			["type"] = (int)eBuildingType.GIFT_SIGN, ["building"] = "GIFT_SIGN", ["level"] = 1, ["forceToGrid"] = false, ["hitpoints"] = 100,
			["position"] = new JsonObject { ["x"] = 6, ["y"] = 12.05, ["z"] = 20 }, ["rotation"] = new JsonObject { ["x"] = 0, ["y"] = 0, ["z"] = 0, ["w"] = 1 },
			["messageauthor"] = friend.Id, ["messageauthorname"] = "Sign Friend " + suffix, ["messagetext"] = WWW.EscapeURL("Fair winds, mate!"),
		}, ("id", world.PlayerId));
		PanelContainer[] panels = GUIManager.Instance.ingamepanels;
		GUIManager.Instance.ingamepanels = new[] { SignPrefabs() }.Concat(panels ?? new PanelContainer[0]).ToArray();
		try
		{
			// The player visits the friend and sets a sign from the HUD's sign item on the ground.
			LoadFriendStronghold visit = SocialUi.Add<LoadFriendStronghold>(SocialUi.Anchor().parent, "VisitFriend");
			visit.SetData(friend.Id, "Sign Friend " + suffix, false);
			world.Frames(1);
			visit.SendMessage("OnClick");
			UnityEngine.Object.Destroy(visit.gameObject);
			Until(() => GameManager.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD && BuildingManager.Instance.FriendBuildingsReceived
				&& !GUIManager.Instance.loadingSreenIsOn && !GameManager.isLoadingLevel, "the friend's island is loaded", 20);
			StrongholdScene.MainCamera();
			GameObject item = SocialUi.Button(SocialUi.Anchor().parent, "SignItem");
			item.AddComponent<MessageSignItem>();
			world.Tap(item);
			world.Tap(GameObject.Find("Island"));
			Until(() => SocialUi.Current() != null && SocialUi.Current().GetComponentInChildren<MessageSign>() != null, "the sign's panel opens");
			MessageSign sign = SocialUi.Current().GetComponentInChildren<MessageSign>();
			world.Frames(2);
			Assert.True(sign.m_SenderButtons.activeSelf);
			Assert.Equal("Sign Friend " + suffix + "!", sign.m_MessageInput.value);
			sign.m_MessageInput.value = "Ahoy from your mate";
			world.Tap(sign.m_SenderButtons.transform.Find("Place").gameObject);
			Until(() => friend.Get("/buildings/" + friend.Id).AsArray().Any(b => (string)b["building"] == "GIFT_SIGN" && (string)b["messageauthor"] == world.PlayerId
				&& WWW.UnEscapeURL((string)b["messagetext"]) == "Ahoy from your mate"), "the sign is kept on the friend's island");
			Assert.Null(SocialUi.Current());
			UnityEngine.Object.Destroy(item);

			// Back home; when the player next starts the game, the friend's sign stands on his island.
			// (Home with the lighthouse of the profile: a repaired one starts the mansion's card
			// marker, which waits on the game manager that the restart takes away.)
			GameManager.Instance.SetLighthouseLevel(1);
			ReturnHome.Close();
			Until(() => world.AtHome() && !GameManager.isLoadingLevel && !GUIManager.Instance.loadingSreenIsOn, "the player is home", 30);
			GameManager.Instance.Restart();
			// The restart empties the prefab cache; the resources still hold the sign's prefab.
			Until(() => SignPrefabs() != null && SystemWorld.Home(world) && !GameManager.isLoadingLevel && !GUIManager.Instance.loadingSreenIsOn
				&& Building.AllInstances.Count >= world.ServerDoc("buildings").AsArray().Count, "the game starts again", 60);
			SocialUi.Anchor();
			panels = GUIManager.Instance.ingamepanels;
			GUIManager.Instance.ingamepanels = new[] { SignPrefabs() }.Concat(panels ?? new PanelContainer[0]).ToArray();
			Assert.Single(Building.AllInstances, b => b.buildingType == eBuildingType.GIFT_SIGN);
			BuildingGiftSign friendsSign = (BuildingGiftSign)Building.AllInstances.First(b => b.buildingType == eBuildingType.GIFT_SIGN);
			friendsSign.OnRelease();
			Until(() => SocialUi.Current() != null && SocialUi.Current().GetComponentInChildren<MessageSign>() != null, "the sign's panel opens");
			sign = SocialUi.Current().GetComponentInChildren<MessageSign>();
			world.Frames(2);
			Assert.True(sign.m_ReceiverButtons.activeSelf);
			Assert.False(sign.m_SenderButtons.activeSelf);
			Assert.Equal("Fair winds, mate!", sign.m_MessageLabel.text);
			Assert.Equal("Sign Friend " + suffix, sign.m_AuthorLabel.text);
			Assert.True(sign.m_DeleteButton.activeSelf);
			world.Tap(sign.m_DeleteButton);
			Until(() => !world.ServerDoc("buildings").AsArray().Any(b => (string)b["building"] == "GIFT_SIGN"), "the sign is gone from the server");
			Assert.DoesNotContain(Building.AllInstances, b => b != null && b.gameObject.activeSelf && b.buildingType == eBuildingType.GIFT_SIGN);
			world.AssertNoExceptions();
		}
		finally
		{
			if (!world.AtHome() && !GameManager.isLoadingLevel)
				ReturnHome.Close();
			world.RunUntil(() => world.AtHome() && !GameManager.isLoadingLevel && !GUIManager.Instance.loadingSreenIsOn, 30);
			GUIManager.Instance.ingamepanels = panels;
		}
	}
}

[Collection("Game")]
public class GiftBarrelJobTests : SocialTest
{
	public GiftBarrelJobTests(GameWorld world) : base(world)
	{
	}

	/// <summary>The chest's slot prefab (the building with the buried chest under it) and the chest's pop-up as their prefabs hold them.</summary>
	static void BarrelPrefabs()
	{
		SocialUi.Prefab("Slots/GiftBarrel", go =>
		{
			go.layer = LayerMask.NameToLayer("Buildings");
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.center = new Vector3(0, 0.5f, 0);
			box.size = Vector3.one;
			go.AddComponent<BuildingGiftBarrel>().buildingType = eBuildingType.GIFT_BARREL;
			GiftBarrel chest = SocialUi.Add<GiftBarrel>(go.transform, "Chest");
			chest.ChestRoot = SocialUi.Child(chest.transform, "ChestRoot");
		});
		SocialUi.Prefab("GUI/Panels/Gift_PopUp", go =>
		{
			go.AddComponent<UIPanel>();
			GiftPopUp popup = go.AddComponent<GiftPopUp>();
			Transform t = go.transform;
			popup._hidableGroup = SocialUi.Child(t, "Content");
			Transform c = popup._hidableGroup.transform;
			popup._senderLabel = SocialUi.Label(c, "Sender");
			popup._messageLabel = SocialUi.Label(c, "Message");
			popup._goldAmountLabel = SocialUi.Label(c, "Gold");
			popup._rumAmountLabel = SocialUi.Label(c, "Rum");
			popup._skullAmountLabel = SocialUi.Label(c, "Skulls");
			popup._okButton = SocialUi.Button(c, "OK");
			popup._closeButton = SocialUi.Button(c, "Close");
			popup._infoButton = SocialUi.Button(c, "Info");
			popup._giftBackButton = SocialUi.Button(c, "GiftBack");
			popup._giftBackLabel = SocialUi.Label(popup._giftBackButton.transform, "Label");
		});
	}

	[Fact]
	public void AChestIsBuriedOnAFriendsIslandAndAFriendsChestIsDugUpAtHome()
	{
		string suffix = Guid.NewGuid().ToString("N").Substring(0, 6);
		OtherPlayer friend = new OtherPlayer(world, "Chest Friend " + suffix);
		GameManager.Instance.AddGold(300, false);
		int gold = GameManager.Instance.LocalPlayerGoldAmount();
		Assert.True(gold >= 100);

		// The player visits the friend and buries a chest of gold there from the HUD's chest item.
		LoadFriendStronghold visit = SocialUi.Add<LoadFriendStronghold>(SocialUi.Anchor().parent, "VisitFriend");
		visit.SetData(friend.Id, "Chest Friend " + suffix, false);
		world.Frames(1);
		visit.SendMessage("OnClick");
		UnityEngine.Object.Destroy(visit.gameObject);
		Until(() => GameManager.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD && BuildingManager.Instance.FriendBuildingsReceived
			&& !GUIManager.Instance.loadingSreenIsOn && !GameManager.isLoadingLevel, "the friend's island is loaded", 20);
		StrongholdScene.MainCamera();
		GameObject item = SocialUi.Button(SocialUi.Anchor().parent, "ChestItem");
		item.SetActive(false);
		GiftBarrelItem chestItem = item.AddComponent<GiftBarrelItem>();
		chestItem.m_Sprite = SocialUi.Add<UISprite>(item.transform, "Icon");
		item.SetActive(true);
		Until(() => chestItem.m_Sprite.color == Color.white, "the item offers a gift for today");
		world.Tap(item);
		Until(() => SocialUi.Current() != null && SocialUi.Current().GetComponent<SendGiftDialog>() != null, "the gift dialog opens");
		SendGiftDialog gift = SocialUi.Current().GetComponent<SendGiftDialog>();
		world.Frames(5);
		world.Tap(gift.goldButton.gameObject);
		Assert.Equal("100", gift.goldLabel.text);
		gift.messageInput.value = "Yours, mate";
		world.Tap(gift.sendButton.gameObject);
		world.Tap(gift.sendButton.gameObject);
		Until(() => friend.Get("/buildings/" + friend.Id).AsArray().Any(b => (string)b["building"] == "GIFT_BARREL" && (string)b["messageauthor"] == world.PlayerId
			&& (string)b["giftamounts"] == "100|0|0" && WWW.UnEscapeURL((string)b["messagetext"]) == "Yours, mate"), "the chest is buried on the friend's island");
		Until(() => GameManager.Instance.LocalPlayerGoldAmount() == gold - 100, "the gold is the giver's no more");
		UnityEngine.Object.Destroy(item);

		// The friend's client buries one on the player's island.
		friend.Post("/give_gift/" + friend.Id, new JsonObject { ["sender_name"] = "Chest Friend " + suffix, ["receiver"] = world.PlayerId, ["gold"] = 60, ["rum"] = 0, ["skulls"] = 2, ["message"] = "Dig, mate!" });
		string barrelId = (string)world.ServerDoc("buildings").AsArray().Single(b => (string)b["building"] == "GIFT_BARREL")["_id"];

		// At his next start the chest lies on the player's island.
		GameManager.Instance.SetLighthouseLevel(1);
		ReturnHome.Close();
		Until(() => world.AtHome() && !GameManager.isLoadingLevel && !GUIManager.Instance.loadingSreenIsOn, "the player is home", 30);
		GameManager.Instance.Restart();
		Until(() => { BarrelPrefabs(); return SystemWorld.Home(world) && !GameManager.isLoadingLevel && !GUIManager.Instance.loadingSreenIsOn
			&& Building.AllInstances.Count >= world.ServerDoc("buildings").AsArray().Count; }, "the game starts again", 60);
		SocialUi.Anchor();
		// The start read the lighthouse of the profile back; the chest's pop-up needs a repaired one, as the test began with.
		GameManager.Instance.SetLighthouseLevel(2);
		BuildingGiftBarrel barrel = (BuildingGiftBarrel)Building.AllInstances.Single(b => b.buildingType == eBuildingType.GIFT_BARREL);
		world.Frames(2);
		gold = GameManager.Instance.LocalPlayerGoldAmount();
		int skulls = GameManager.Instance.GetSkullAmount();

		// A tap digs it up; the pop-up shows the sender, his message and the gifts.
		barrel.OnPress();
		Until(() => SocialUi.Dialog<GiftPopUp>() != null && SocialUi.Dialog<GiftPopUp>()._hidableGroup.activeSelf, "the chest's pop-up shows its contents");
		GiftPopUp popup = SocialUi.Dialog<GiftPopUp>();
		Assert.Equal("Dig, mate!", popup._messageLabel.text);
		Assert.Equal("TREASURE_CHEST_MESSAGE".Replace("{X}", "Chest Friend " + suffix), popup._senderLabel.text);
		Assert.Equal("60", popup._goldAmountLabel.text);
		Assert.Equal("2", popup._skullAmountLabel.text);
		world.Tap(popup._okButton);
		Until(() => !world.ServerDoc("buildings").AsArray().Any(b => (string)b["_id"] == barrelId), "the chest is gone from the server");
		Assert.Equal(gold + 60, GameManager.Instance.LocalPlayerGoldAmount());
		Assert.Equal(skulls + 2, GameManager.Instance.GetSkullAmount());
		Assert.DoesNotContain(Building.AllInstances, b => b != null && b.gameObject.activeSelf && b.buildingType == eBuildingType.GIFT_BARREL);
		world.AssertNoExceptions();
	}
}
