using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// The UI of the started game: its anchor, the HUD's buttons, and the panel, dialog or message
/// shown now.
/// </summary>
static class SocialUi
{
	/// <summary>The anchor GUIManager puts panels under.</summary>
	public static Transform Anchor()
	{
		return GUIManager.Instance.uiAnchor.transform;
	}

	/// <summary>A button of the HUD's layer (e.g. "Stronghold_Layer/SocialHubButton").</summary>
	public static GameObject Hud(string path)
	{
		Transform button = Anchor().Find("HUD(Clone)/" + path);
		Assert.True(button != null, "the HUD has " + path);
		return button.gameObject;
	}

	/// <summary>The panel open now, or null.</summary>
	public static UIPanel Current()
	{
		if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE)
			return null;
		return Anchor().GetComponentsInChildren<UIPanel>().LastOrDefault(p => p != null && p.transform.parent == Anchor());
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
		Assert.True(world.RunUntil(() => !GUIManager.Instance.loadingSreenIsOn, 30), "the loading screen is gone");
		StrongholdScene.AfterTutorial();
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

	/// <summary>The other player and the player are friends (his request, accepted on the server), and the game knows it.</summary>
	protected void BecomeFriends(OtherPlayer other)
	{
		other.Post("/friends/request/" + other.Id, new JsonObject { ["to"] = world.PlayerId });
		other.Post("/friends/request/accept/" + world.PlayerId, new JsonObject { ["from"] = other.Id });
		Until(() => GameManager.Instance.has_player_info(other.Id), "the game knows the friend", 15);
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

	/// <summary>A button of the HUD is tapped, once the HUD shows it (it hides its buttons while some panels are open).</summary>
	protected void TapHud(string path)
	{
		GameObject button = SocialUi.Hud(path);
		Until(() => button.activeInHierarchy, "the HUD shows " + path);
		world.Tap(button);
	}

	/// <summary>The HUD's social button is tapped: the hub, once its first frames have run.</summary>
	protected UIPanel OpenHub()
	{
		TapHud("Stronghold_Layer/SocialHubButton");
		UIPanel hub = SocialUi.Current();
		Assert.NotNull(hub);
		world.Frames(2);
		return hub;
	}

	/// <summary>The hub open now, or the hub the HUD's button opens.</summary>
	protected UIPanel Hub()
	{
		UIPanel hub = SocialUi.Current();
		return hub != null && hub.GetComponent<SocialHubMenu>() != null ? hub : OpenHub();
	}

	/// <summary>The tabs of the hub (friends, tribe, search, log).</summary>
	protected static UITabGroup Tabs(UIPanel hub)
	{
		return hub.GetComponent<MenuWindow>()._tabGroup;
	}

	/// <summary>The hub's search tab finds a player by (the start of) his name: his row.</summary>
	protected SearchItem FindPlayer(string name, string playerId)
	{
		world.Tap(Tabs(Hub()).Tabs[2].Button.gameObject);
		SearchPanel search = SocialHubMenu.Instance._searchPanel;
		world.Tap(search._playerButton);
		search._searchNameInput.value = name;
		world.Tap(search._searchButton);
		Until(() => search._resultList.GetComponentsInChildren<SearchItem>().Any(r => r.GetComponent<TopListItem>().PlayerId == playerId), "the player is found");
		return search._resultList.GetComponentsInChildren<SearchItem>().Single(r => r.GetComponent<TopListItem>().PlayerId == playerId);
	}

	/// <summary>A player's profile, opened from his row of the hub's player search.</summary>
	protected PlayerProfile OpenProfile(string name, string playerId)
	{
		world.Tap(FindPlayer(name, playerId).gameObject);
		PlayerProfile profile = SocialUi.Current().GetComponent<PlayerProfile>();
		Assert.NotNull(profile);
		Until(() => profile.hidableObjectsGroup.activeSelf, "the profile shows the player");
		return profile;
	}

	/// <summary>The row of a friend (or of a player asking to be one) on the hub's friends tab.</summary>
	protected FriendItem FriendRow(string playerId)
	{
		world.Tap(Tabs(Hub()).Tabs[0].Button.gameObject);
		FriendsPanel list = SocialHubMenu.Instance._friendsPanel;
		Until(() => list._friendTable.GetComponentsInChildren<FriendItem>().Any(f => f.friendID == playerId), "the friends tab lists the player");
		return list._friendTable.GetComponentsInChildren<FriendItem>().Single(f => f.friendID == playerId);
	}

	/// <summary>
	/// The HUD's battle button, then the battle menu's league button, which asks the server whether
	/// brawls are on: the league menu, on the player's group.
	/// </summary>
	protected ShowMyLeagueGroup OpenLeague()
	{
		TapHud("Stronghold_Layer/BattleButton");
		world.Tap(UnityEngine.Object.FindObjectOfType<BattleAhoiMenu>().transform.Find("LeagueButton").gameObject);
		Until(() => GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.LEAGUE_MENU, "the league menu opens", 10);
		return SocialUi.Current().GetComponentInChildren<ShowMyLeagueGroup>(true);
	}

	/// <summary>The player's own row of his league group, or null.</summary>
	protected static LeaguePlayerDisplay OwnRow(ShowMyLeagueGroup group)
	{
		return group._scrollPanel.GetComponentsInChildren<LeaguePlayerDisplay>().FirstOrDefault(d => d._background.spriteName == "lists_bg_stripe_me");
	}

	/// <summary>
	/// The player starts the game again, home with the lighthouse of his profile (a repaired one
	/// starts the mansion's card marker, which waits on the game manager that the restart takes away).
	/// </summary>
	protected void StartAgain()
	{
		GameManager.Instance.SetLighthouseLevel(1);
		GameManager.Instance.Restart();
		Until(() => SystemWorld.Home(world) && !GameManager.isLoadingLevel && !GUIManager.Instance.loadingSreenIsOn
			&& Building.AllInstances.Count >= world.ServerDoc("buildings").AsArray().Count, "the game starts again", 60);
	}

	/// <summary>The building is tapped, the camera over it.</summary>
	protected void TapBuilding(Building building)
	{
		RtsCamera.instance.JumpTo(building.position, true);
		RtsCamera.instance.ForcedUpdate();
		world.Tap(building.gameObject);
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
			if (left.transform.parent == SocialUi.Anchor() && left.GetComponent<HUDPanel>() == null && left != GUIManager.Instance.indicatorPanel)
				UnityEngine.Object.Destroy(left.gameObject);
		GUIManager.Instance.dialogOpen = false;
		GUIManager.Instance.previousPanel = PanelContainer.ContainerID.NONE;
		GameManager.Instance.SetLighthouseLevel(lighthouse);
		// The league menu makes the next raid a brawl; the player's next raid is a random one.
		RaidManager.Instance._attackType = RaidManager.AttackType.REGULAR_PVP_BATTLE;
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
		UIPanel hub = OpenHub();
		Assert.Equal(PanelContainer.ContainerID.SOCIAL_HUB, GUIManager.Instance.CurrentInGamePanelID);
		UITabGroup tabs = Tabs(hub);
		Assert.Equal(1, tabs.Tabs.IndexOf(tabs.Selected));
		Assert.True(tabs.Tabs[1].Button.Window.activeSelf);
		// The log tab holds the defence log.
		world.Tap(tabs.Tabs[3].Button.gameObject);
		Assert.Equal(3, tabs.Tabs.IndexOf(tabs.Selected));
		Assert.False(tabs.Tabs[1].Button.Window.activeSelf);
		Assert.NotNull(tabs.Tabs[3].Button.Window.transform.Find("BattleLog"));

		// A profile opened from a row of the search closes back to the hub on that tab, the search
		// run again.
		string name = "Corsair " + Guid.NewGuid().ToString("N").Substring(0, 6);
		OtherPlayer corsair = new OtherPlayer(world, name);
		PlayerProfile profile = OpenProfile(name, corsair.Id);
		Assert.Equal(name, profile.playerText.text);
		world.Tap(profile.playerBackButton);
		Assert.Equal(PanelContainer.ContainerID.SOCIAL_HUB, GUIManager.Instance.CurrentInGamePanelID);
		tabs = Tabs(SocialUi.Current());
		Assert.Equal(2, tabs.Tabs.IndexOf(tabs.Selected));
		SearchPanel search = SocialHubMenu.Instance._searchPanel;
		Assert.Equal(name, search._searchNameInput.value);
		Until(() => search._resultList.GetComponentsInChildren<TopListItem>().Any(r => r.PlayerId == corsair.Id), "the search finds the player again");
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
		Assert.True(create.gameObject.activeInHierarchy);
		Assert.False(gang.gameObject.activeSelf);
		// A name another tribe holds is refused, and the form stays for another name.
		string taken = "Taken Crew " + Guid.NewGuid().ToString("N").Substring(0, 4);
		OtherPlayer founder = new OtherPlayer(world, "Founder");
		NewTribe(founder, founder.Id, taken, false);
		create.nameBoxInput.value = taken;
		world.Tap(create.createTribeButton);
		Until(() => SocialUi.Message() == "ERROR_FAIL", "the refusal is shown");
		Assert.True(create.gameObject.activeInHierarchy);
		Assert.Equal(string.Empty, GameManager.Instance.getTribeId());
		create.nameBoxInput.value = "Sea Dogs";
		Assert.Equal("Sea Dogs", create.bannerNameText.text);
		// The emblem's symbol is chosen from the editor's choices.
		TribeColorSelection symbol = create.symbolGrid.GetComponentsInChildren<TribeColorSelection>().Single(c => c.emblem == 4);
		world.Tap(symbol.gameObject);
		world.Tap(create.createTribeButton);
		Until(() => gang.gameObject.activeSelf && gang.memberListTable.transform.childCount == 1, "the new tribe shows with its one member");

		string tribeId = GameManager.Instance.getTribeId();
		JsonNode tribe = SharedDoc("tribes")[tribeId];
		Assert.Equal("Sea Dogs", (string)tribe["name"]);
		Assert.Equal(4, (int)tribe["symbol"]);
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
	public void TheLeadersRefusedTribeEditLeavesTheEditorOpenForAnotherTry()
	{
		OtherPlayer mate = new OtherPlayer(world, "Mate");
		string tribeId = NewTribe(mate, world.PlayerId, "Edit Crew " + Guid.NewGuid().ToString("N").Substring(0, 6), true);
		TribeAction(mate, tribeId, "updateinfo", world.PlayerId, ("description", "Old salts"));
		GangProfile gang = OpenHub().GetComponentInChildren<GangProfile>();
		Until(() => gang._modifyButton.activeInHierarchy, "the leader may edit his tribe");
		world.Tap(gang._modifyButton);
		CreateGang create = SocialHubMenu.Instance._createGang;
		Until(() => create.descBoxText.text == "Old salts", "the editor shows the tribe");
		// A banned word is refused at once.
		create.descBoxText.text = "Salty shit";
		world.Tap(create.applyButton);
		Assert.Equal("ERROR_GANG_DESCRIPTION_CONTAINS_BAD_WORDS", SocialUi.Message());
		Assert.True(create.gameObject.activeInHierarchy);
		// The tribe is gone meanwhile (its only member left on another device): the server refuses.
		TribeAction(mate, tribeId, "leave", world.PlayerId);
		create.descBoxText.text = "Salty dogs";
		world.Tap(create.applyButton);
		Until(() => SocialUi.Message() == "ERROR_FAIL", "the refusal is shown");
		Assert.True(create.gameObject.activeInHierarchy);
		world.AssertNoExceptions();
		// The game still holds the tribe that is gone; the next test starts without it.
		GameManager.Instance.setTribeId(string.Empty);
	}

	/// <summary>The hub's tribe search for name, its options left as they are.</summary>
	SearchPanel SearchTribes(string name)
	{
		world.Tap(Tabs(OpenHub()).Tabs[2].Button.gameObject);
		SearchPanel search = SocialHubMenu.Instance._searchPanel;
		world.Tap(search._gangButton);
		Until(() => search._searchButton.activeInHierarchy, "the tribe search shows its name field");
		search._searchNameInput.value = name;
		world.Tap(search._searchButton);
		return search;
	}

	[Fact]
	public void APlayerFindsAnOpenTribeInTheSearchAndJoinsIt()
	{
		OtherPlayer founder = new OtherPlayer(world, "Founder");
		string name = "Open Crew " + Guid.NewGuid().ToString("N").Substring(0, 6);
		string tribeId = NewTribe(founder, founder.Id, name, true);
		SearchPanel search = SearchTribes(name);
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

	[Fact]
	public void APlayerAppliesToAClosedTribeFromItsProfileFoundWhenTheSearchTakesClosedOnes()
	{
		OtherPlayer founder = new OtherPlayer(world, "Closed Founder");
		string name = "Closed Crew " + Guid.NewGuid().ToString("N").Substring(0, 6);
		string tribeId = NewTribe(founder, founder.Id, name, false);
		// The search takes open tribes only, until its option is changed.
		SearchPanel search = SearchTribes(name);
		Until(() => search._searchBanner.activeSelf, "the search is answered");
		Assert.Empty(search._resultList.GetComponentsInChildren<TribeListItem>());
		world.Tap(search._openGangsToggle);
		world.Tap(search._searchButton);
		Until(() => search._resultList.GetComponentsInChildren<TribeListItem>().Any(r => r.TribeId == tribeId), "the closed tribe is found");

		// Its row opens its profile, where the player applies.
		world.Tap(search._resultList.GetComponentsInChildren<TribeListItem>().Single(r => r.TribeId == tribeId).MoreButton);
		Assert.Equal(PanelContainer.ContainerID.GANGPROFILE, GUIManager.Instance.CurrentInGamePanelID);
		GangProfile gang = SocialUi.Current().GetComponent<GangProfile>();
		Until(() => gang.infoJoinButton.activeSelf && gang.infoJoinButtonBtn.isEnabled, "the profile offers to apply");
		Assert.Equal("UI_BUTTON_APPLY", gang.infoJoinButtonLabel.text);
		Assert.Equal("1/50", gang.memberLabel.text);
		world.Tap(gang.infoJoinButton);
		Until(() => SharedDoc("tribes")[tribeId]["applications"].AsArray().Any(a => (string)a == world.PlayerId), "the application reaches the tribe");
		Assert.Null(Member(tribeId, world.PlayerId));
		Assert.Equal(string.Empty, GameManager.Instance.getTribeId());
		// The profile lists the player's application, and he can't apply twice.
		Until(() => gang.memberListTable.GetComponentsInChildren<TribeApplicationPanel>().Any(a => a.PlayerId == world.PlayerId) && !gang.infoJoinButtonBtn.isEnabled, "the profile shows the application");
		world.AssertNoExceptions();
	}

	[Fact]
	public void APlayerInvitedByTwoTribesDeclinesTheSecondFromItsRowAndTheFirstsInvitationStays()
	{
		string[] tribes = new string[2];
		for (int i = 0; i < 2; i++)
		{
			OtherPlayer founder = new OtherPlayer(world, "Inviting Founder " + i);
			tribes[i] = NewTribe(founder, founder.Id, "Inviting Crew " + Guid.NewGuid().ToString("N").Substring(0, 6), false);
			founder.Post("/tribes/" + tribes[i] + "/invite", null, ("playerid", world.PlayerId));
		}
		Func<string, bool> invited = t => SharedDoc("tribes")[t]["invitations"].AsArray().Any(p => (string)p == world.PlayerId);
		GangProfile gang = OpenHub().GetComponentInChildren<GangProfile>();
		Func<GangApplicationItem[]> rows = () => gang.memberListTable.GetComponentsInChildren<GangApplicationItem>().Where(r => r._invitationButtons.activeSelf).ToArray();
		Until(() => rows().Length == 2, "the tribe tab lists both invitations");
		world.Tap(rows().Single(r => r._tribeId == tribes[1])._rejectButton);
		Until(() => !invited(tribes[1]), "the second tribe's invitation is declined");
		Assert.True(invited(tribes[0]));
		Assert.Equal(tribes[0], rows().Single()._tribeId);
		// The first is declined too, so that no invitation is left for the next tests.
		world.Tap(rows().Single()._rejectButton);
		Until(() => !invited(tribes[0]), "the first tribe's invitation is declined");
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
		string name = "Guest " + Guid.NewGuid().ToString("N").Substring(0, 6);
		OtherPlayer guest = new OtherPlayer(world, name);
		guest.Post("/player/" + guest.Id, new JsonObject { ["lighthouse_level"] = 2 });
		string tribeId = NewTribe(guest, world.PlayerId, "Invite Crew " + Guid.NewGuid().ToString("N").Substring(0, 6), false);
		// The tribe asks for more notoriety than the player has: the invite says so and is not sent.
		guest.Post("/tribes/" + tribeId, new JsonObject { ["action"] = "updateinfo", ["playerid"] = world.PlayerId, ["apply_notority_req"] = 100 });
		PlayerProfile profile = OpenProfile(name, guest.Id);
		Until(() => profile.playerInviteButton.activeInHierarchy, "the leader may invite the player");
		world.Tap(profile.playerInviteButton);
		Until(() => SocialUi.Dialog<OkDialog>() != null, "the invite is answered");
		Assert.Equal("INVITE_NOT_ENOUGH_NOTORIETY_TITLE", SocialUi.Dialog<OkDialog>().titleTextLabel.text);
		Confirm();
		Assert.Empty(SharedDoc("tribes")[tribeId]["invitations"].AsArray());
		guest.Post("/player/" + guest.Id, new JsonObject { ["notoriety"] = 150 });
		world.Tap(profile.playerBackButton);
		profile = OpenProfile(name, guest.Id);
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

		SearchItem row = FindPlayer(name.Substring(0, 12), found.Id);
		TopListItem item = row.GetComponent<TopListItem>();
		Assert.Equal(name, item.ClanNameLabel.text);
		Assert.Equal("321", item.ClanNotorietyLabel.text);
		// Not a friend yet: the row offers to add him.
		Assert.Equal(SearchItem.FriendStatus.ADD, row.Status);

		world.Tap(row.gameObject);
		PlayerProfile profile = SocialUi.Current().GetComponent<PlayerProfile>();
		Assert.NotNull(profile);
		Until(() => profile.playerClanName.text.StartsWith("Found Crew"), "the profile shows the player's tribe");
		Assert.Equal(name, profile.playerText.text);
		Assert.Equal("321", profile.playerNotoriety.text);
		// The tribe opens its own profile.
		world.Tap(profile.playerTribe);
		Assert.Equal(PanelContainer.ContainerID.GANGPROFILE, GUIManager.Instance.CurrentInGamePanelID);
		GangProfile gang = SocialUi.Current().GetComponent<GangProfile>();
		Until(() => gang.memberListTable.GetComponentsInChildren<TribeMemberPanel>().Any(m => m.PlayerId == found.Id), "the tribe's profile lists the player");
		Assert.Equal(tribeId, (string)found.Get("/player/" + found.Id)["tribe"]);
		world.AssertNoExceptions();
	}

	[Fact]
	public void APlayerSearchOfOneLetterIsRefusedWithoutAsking()
	{
		world.Tap(Tabs(OpenHub()).Tabs[2].Button.gameObject);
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

	/// <summary>The HUD's chat button is tapped: the chat window.</summary>
	SocialHubChat OpenChat()
	{
		TapHud("Stronghold_Layer/ChatButton");
		SocialHubChat chat = SocialUi.Current().GetComponent<SocialHubChat>();
		Assert.NotNull(chat);
		return chat;
	}

	[Fact]
	public void ATribeMemberReadsTheTribeChatWritesInItAndReportsALine()
	{
		OtherPlayer mate = new OtherPlayer(world, "Chatty Mate");
		string tribeId = NewTribe(mate, world.PlayerId, "Chat Crew " + Guid.NewGuid().ToString("N").Substring(0, 6), true);
		TribeAction(mate, tribeId, "fastjoin", mate.Id);
		mate.Post("/tribechat/" + tribeId + "/" + mate.Id, null, ("message", "Ahoy mates"), ("name", "Chatty Mate"));

		SocialHubChat chat = OpenChat();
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
		SocialHubChat chat = OpenChat();
		Until(() => Lines(chat).Contains(("Pen Pal", hello)), "the world chat shows the line");
		Assert.False(chat.filterButton.activeSelf);
		chat.messageInput.value = "Ahoy world";
		world.Tap(chat.sendButton);
		Until(() => Lines(chat).LastOrDefault().Item2 == "Ahoy world", "the own line is shown last");
		Assert.Equal(world.PlayerId, (string)SharedDoc("chat")["lines"].AsArray().Last()["sender_id"]);

		// A friend's profile, from the friends list, opens a private conversation.
		BecomeFriends(pen);
		pen.Post("/send_message/" + pen.Id, null, ("message", "Psst"), ("receiver", world.PlayerId));
		world.Tap(FriendRow(pen.Id).infoButton.gameObject);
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
		SocialHubChat chat = OpenChat();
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

	/// <summary>The state the server keeps of the request from one player to another.</summary>
	string RequestState(string from, string to)
	{
		return (string)SharedDoc("friend_requests")["requests"]?.AsArray().Last(q => (string)q["from"] == from && (string)q["to"] == to)["state"];
	}

	/// <summary>The row of a received request on the friends tab is tapped: the request's dialog, once it shows the player.</summary>
	FriendRequestDialog OpenRequest(string from)
	{
		FriendItem row = FriendRow(from);
		Assert.True(row.isInvite);
		world.Tap(row.showInviteScript.gameObject);
		FriendRequestDialog dialog = SocialUi.Dialog<FriendRequestDialog>();
		Assert.NotNull(dialog);
		Until(() => dialog.contentsObject.activeSelf, "the request shows the player");
		return dialog;
	}

	[Fact]
	public void ReceivedRequestsAreAcceptedOrDeclinedFromTheFriendsListAndAFriendIsRemoved()
	{
		OtherPlayer asker = new OtherPlayer(world, "Asking Friend");
		OtherPlayer stranger = new OtherPlayer(world, "Stranger Danger");
		asker.Post("/friends/request/" + asker.Id, new JsonObject { ["to"] = world.PlayerId, ["message"] = "be my mate" });
		stranger.Post("/friends/request/" + stranger.Id, new JsonObject { ["to"] = world.PlayerId });
		// The game's poll brings the requests in.
		Until(() => GameManager.Instance.receivedFriendRequests.Count(r => r.invite_from == asker.Id || r.invite_from == stranger.Id) == 2, "the requests arrive", 15);

		FriendRequestDialog dialog = OpenRequest(asker.Id);
		Assert.Equal("Asking Friend", dialog.playerNameLabel.text);
		world.Tap(dialog.contentsObject.transform.Find("OK").gameObject);
		Until(() => Friends().Contains(asker.Id) && GameManager.Instance.has_player_info(asker.Id), "the two are friends");
		Assert.Equal("accepted", RequestState(asker.Id, world.PlayerId));
		// The friends tab lists him as a friend now.
		world.Tap(SocialUi.Current().transform.Find("Close").gameObject);
		FriendItem row = FriendRow(asker.Id);
		Assert.False(row.isInvite);
		Assert.Equal("Asking Friend", row.PlayerName);

		// The other request is declined: no friend, no request left.
		world.Tap(SocialUi.Current().transform.Find("Close").gameObject);
		dialog = OpenRequest(stranger.Id);
		world.Tap(dialog.contentsObject.transform.Find("Cancel").gameObject);
		Until(() => RequestState(stranger.Id, world.PlayerId) == "rejected", "the request is declined");
		Assert.DoesNotContain(stranger.Id, Friends());
		Assert.DoesNotContain(GameManager.Instance.receivedFriendRequests, r => r.invite_from == stranger.Id);
		Assert.DoesNotContain(SocialHubMenu.Instance._friendsPanel._friendTable.GetComponentsInChildren<FriendItem>(), f => f.friendID == stranger.Id);

		// The friend's profile removes him, after confirming.
		world.Tap(FriendRow(asker.Id).infoButton.gameObject);
		PlayerProfile profile = SocialUi.Current().GetComponent<PlayerProfile>();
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
		SearchItem row = FindPlayer(name, wanted.Id);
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

		// One gift a day to a player: the member's gift button again.
		gang = OpenHub().GetComponentInChildren<GangProfile>();
		Until(() => gang.memberListTable.GetComponentsInChildren<TribeMemberPanel>().Any(m => m.PlayerId == mate.Id), "the mate is listed");
		world.Tap(gang.memberListTable.GetComponentsInChildren<TribeMemberPanel>().Single(m => m.PlayerId == mate.Id)._giftButton);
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

	[Fact]
	public void TheOwnProfilesRenameRefusesATakenNameForFreeThenBuysAFreeOneShownAsTypedInTheLeague()
	{
		string suffix = Guid.NewGuid().ToString("N").Substring(0, 4);
		string taken = "Taken " + suffix;
		OtherPlayer other = new OtherPlayer(world, taken);
		GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() + 20);
		int skulls = GameManager.Instance.GetSkullAmount();
		string old = GameManager.Instance.GetPlayerName();
		// The HUD shows the name of a pirate named in the tutorial; it opens his own profile, which
		// offers the rename and no message or gift.
		bool shown = SocialUi.Hud("Stronghold_Layer/PlayerName").activeSelf;
		HUDElement.ShowElement(eHUDElement.PLAYER_NAME, true);
		try
		{
			TapHud("Stronghold_Layer/PlayerName");
			PlayerProfile profile = SocialUi.Current().GetComponent<PlayerProfile>();
			Assert.NotNull(profile);
			Until(() => profile.hidableObjectsGroup.activeSelf, "the profile shows the player");
			Assert.False(profile.hidableLeftButtons.activeSelf);
			world.Tap(profile._changePlayerName);
			PlayerNaming naming = SocialUi.Dialog<PlayerNaming>();
			Assert.NotNull(naming);
			world.Frames(2);
			// Out of the tutorial, the OK button shows the rename's price.
			GameObject ok = naming._outOfTutorial.transform.Find("OkButton").gameObject;
			Assert.True(ok.activeInHierarchy);
			Assert.False(naming._inTutorial.activeSelf);
			Assert.Equal("20", naming._outOfTutorialOkLabel.text);

			// An emoji typed into the name is dropped as it is typed; Greek letters stay.
			naming.InputScript.value = "Ὀδυσσεύς\U0001F600";
			Assert.Equal("Ὀδυσσεύς", naming.InputScript.value);
			naming.InputScript.value = taken;
			world.Tap(ok);
			Until(() => naming._alreadyInUse.activeSelf, "the name is said to be in use");
			Assert.Equal(old, GameManager.Instance.GetPlayerName());
			Assert.Equal(old, (string)world.ServerDoc("profile")["name"] ?? "");
			Assert.Equal(skulls, GameManager.Instance.GetSkullAmount());

			// A free name is paid for and taken; others are shown it as typed, not URL-escaped.
			string name = "Capt Morgana " + suffix;
			naming.InputScript.value = name;
			world.Tap(ok);
			Until(() => GameManager.Instance.GetPlayerName() == name, "the player has the new name");
			Assert.Equal(skulls - 20, GameManager.Instance.GetSkullAmount());
			Until(() => (string)world.ServerDoc("profile")["name"] == name, "the server keeps the name as typed");
			Assert.Equal(name, (string)other.Get("/player/" + world.PlayerId)["name"]);
			Transform success = SocialUi.Anchor().Find("NameChangeSuccess(Clone)");
			Assert.NotNull(success);
			world.Tap(success.Find("OK").gameObject);
			Assert.Null(SocialUi.Anchor().Find("NameChangeSuccess(Clone)"));
			world.Tap(profile.playerBackButton);
			ShowMyLeagueGroup group = OpenLeague();
			Until(() => OwnRow(group) != null && OwnRow(group)._playerName.text == name, "the league's list shows the name as typed", 10);
			world.AssertNoExceptions();
		}
		finally
		{
			// The player has his old name again, as later tests expect.
			HUDElement.ShowElement(eHUDElement.PLAYER_NAME, shown);
			GameManager.Instance.LocalPlayerData.SetPlayerName(old);
			GameManager.Instance.SavePlayerData(true);
			world.RunUntil(() => ((string)world.ServerDoc("profile")["name"] ?? "") == old, 5);
		}
	}
}

[Collection("Game")]
public class BroadcastJobTests : SocialTest
{
	public BroadcastJobTests(GameWorld world) : base(world)
	{
	}

	[Fact]
	public void TheServersBroadcastShowsAtTheStartInItsDialogWithItsLineBreaks()
	{
		OtherPlayer admin = new OtherPlayer(world, null);
		string text = "Storm ahead " + Guid.NewGuid().ToString("N").Substring(0, 6);
		admin.Post("/create_message/" + admin.Id, null, ("message", text + "/nStay in port"));
		StartAgain();
		Until(() => SocialUi.Current() != null && SocialUi.Current().GetComponent<BroadcastMessagesPanel>() != null, "the broadcast dialog opens", 15);
		BroadcastMessagesPanel panel = SocialUi.Current().GetComponent<BroadcastMessagesPanel>();
		Assert.Equal(text + "\nStay in port", panel._message.text);
		world.Tap(panel.transform.Find("Close").gameObject);
		Until(() => SocialUi.Current() == null, "the dialog closes");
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

			// Reading the conversation (the friend's profile's message button) counts them as read.
			BecomeFriends(writer);
			world.Tap(FriendRow(writer.Id).infoButton.gameObject);
			PlayerProfile profile = SocialUi.Current().GetComponent<PlayerProfile>();
			Until(() => profile.MSGButton.activeInHierarchy, "the profile shows the message button");
			world.Tap(profile.MSGButton);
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
	}

	[Fact]
	public void TheTopListRanksThePlayersByNotorietyAndShowsThePlayersOwnRankAndTheTribes()
	{
		OtherPlayer first = new OtherPlayer(world, "First Mate");
		OtherPlayer second = new OtherPlayer(world, "Second Mate");
		int top = 1000000 + new System.Random().Next(1000);
		first.Post("/player/" + first.Id, new JsonObject { ["notoriety"] = top + 2, ["lighthouse_level"] = 2 });
		second.Post("/player/" + second.Id, new JsonObject { ["notoriety"] = top + 1, ["lighthouse_level"] = 2 });
		string tribeName = "Top Crew " + Guid.NewGuid().ToString("N").Substring(0, 6);
		string tribeId = NewTribe(first, first.Id, tribeName, false);
		TapHud("Stronghold_Layer/ToplistButton");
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

		// A row opens the player's profile, which closes back to the list.
		world.Tap(rows[1].gameObject);
		PlayerProfile profile = SocialUi.Current().GetComponent<PlayerProfile>();
		Assert.NotNull(profile);
		Until(() => profile.playerText.text == "Second Mate", "the profile shows the player");
		world.Tap(profile.playerBackButton);
		lists = SocialUi.Current().GetComponent<TopLists>();
		Assert.NotNull(lists);

		// The tribes' list: the first mate's tribe, whose row opens its profile.
		world.Tap(lists.transform.Find("Categories/Tribes").gameObject);
		Until(() => lists.grid.GetComponentsInChildren<TribeListItem>().Any(t => t.TribeId == tribeId), "the tribes are listed");
		TribeListItem tribe = lists.grid.GetComponentsInChildren<TribeListItem>().Single(t => t.TribeId == tribeId);
		Assert.Equal(tribeName, tribe.ClanNameLabel.text);
		Assert.Equal((top + 2).ToString(), tribe.ClanNotorietyLabel.text);
		world.Tap(tribe.MoreButton);
		Assert.Equal(PanelContainer.ContainerID.GANGPROFILE, GUIManager.Instance.CurrentInGamePanelID);
		world.AssertNoExceptions();
	}
}

[Collection("Game")]
public class LeagueJobTests : SocialTest
{
	public LeagueJobTests(GameWorld world) : base(world)
	{
	}

	[Fact]
	public void APlayerJoinsALeagueGroupAndSeesItsRanksArrowsRewardsAndTheLeaguesBest()
	{
		OtherPlayer leader = new OtherPlayer(world, "League Leader");
		OtherPlayer runner = new OtherPlayer(world, "Runner Up");
		leader.Post("/player/" + leader.Id, new JsonObject { ["brawl_lvl"] = 0, ["brawl_nr"] = 0, ["brawl_pts"] = 300 });
		runner.Post("/player/" + runner.Id, new JsonObject { ["brawl_lvl"] = 0, ["brawl_nr"] = 0, ["brawl_pts"] = 100 });
		ShowMyLeagueGroup group = OpenLeague();
		Until(() => OwnRow(group) != null, "the group shows the player", 10);
		int place = int.Parse(OwnRow(group)._rankNumber.text);
		Assert.Equal(0, (int)world.ServerDoc("profile")["brawl_nr"]);
		// The group by brawl points (other tests may have left players without points in it).
		List<LeaguePlayerDisplay> rows = group._scrollPanel.GetComponentsInChildren<LeaguePlayerDisplay>().Where(d => d._rankNumber.text != "").ToList();
		Assert.True(rows.Count >= 3);
		Assert.Equal(new[] { "League Leader", "Runner Up" }, rows.Take(2).Select(r => r._playerName.text));
		Assert.Equal(Enumerable.Range(1, rows.Count).Select(i => i.ToString()), rows.Select(r => r._rankNumber.text));
		Assert.Equal("300", rows[0]._brawlPoints.text);
		// The first place goes up a division, the last goes down, the middle stays.
		Assert.True(rows[0]._upArrow.gameObject.activeSelf && !rows[0]._downArrow.gameObject.activeSelf);
		Assert.True(!rows[1]._upArrow.gameObject.activeSelf && !rows[1]._downArrow.gameObject.activeSelf);
		Assert.True(!rows.Last()._upArrow.gameObject.activeSelf && rows.Last()._downArrow.gameObject.activeSelf);

		world.Tap(group.rewardsButton);
		LeagueSkullRewardsDialog rewards = SocialUi.Dialog<LeagueSkullRewardsDialog>();
		Assert.NotNull(rewards);
		Assert.Equal(new[] { "+50", "+30", "+20", "+5" }, rewards.containers.Select(c => c.skulls.text));
		world.Tap(rewards.transform.Find("Close").gameObject);
		world.Frames(2);
		Assert.Null(SocialUi.Dialog<LeagueSkullRewardsDialog>());

		// The divisions tab: the best of the player's league, by brawl points.
		ShowLeaguePanel league = SocialUi.Current().GetComponent<ShowLeaguePanel>();
		world.Tap(league.Tab1.Button.gameObject);
		ShowLeagueTopListPanel best = league.divisions.GetComponent<ShowLeagueTopListPanel>();
		Until(() => best.GetComponentsInChildren<LeaguePlayerDisplay>().Any(d => d._playerName.text == "Runner Up"), "the league's best are listed");
		Func<string, int> rank = name => int.Parse(best.GetComponentsInChildren<LeaguePlayerDisplay>().Single(d => d._playerName.text == name)._rankNumber.text);
		Assert.True(rank("League Leader") < rank("Runner Up"));

		// A player passes him: back on the group's tab, only his new place is marked as his.
		OtherPlayer climber = new OtherPlayer(world, "Climber");
		climber.Post("/player/" + climber.Id, new JsonObject { ["brawl_lvl"] = 0, ["brawl_nr"] = 0, ["brawl_pts"] = 200 });
		world.Tap(league.Tab2.Button.gameObject);
		Until(() => group._scrollPanel.GetComponentsInChildren<LeaguePlayerDisplay>().Any(d => d._playerName.text == "Climber"), "the group shows the climber");
		LeaguePlayerDisplay own = Assert.Single(group._scrollPanel.GetComponentsInChildren<LeaguePlayerDisplay>(), d => d._background.spriteName == "lists_bg_stripe_me");
		Assert.Equal((place + 1).ToString(), own._rankNumber.text);
		world.AssertNoExceptions();
	}

	[Fact]
	public void TheBattleMenuShowsTheLeagueUnlockedOnceTheLighthouseStands()
	{
		// The player's lighthouse stands and the server has tournaments on: the battle menu shows
		// neither the random battle nor the league locked.
		TapHud("Stronghold_Layer/BattleButton");
		Transform menu = UnityEngine.Object.FindObjectOfType<BattleAhoiMenu>().transform;
		Assert.False(menu.Find("PvpButton/Locked").gameObject.activeSelf);
		Assert.False(menu.Find("LeagueButton/Locked").gameObject.activeSelf);
		world.AssertNoExceptions();
	}
}

[Collection("Game")]
public class FacebookJobTests : SocialTest
{
	public FacebookJobTests(GameWorld world) : base(world)
	{
	}

	[Fact]
	public void TheSettingsFacebookInviteSendsNothingWhileLoggedOutAndStaysLocked()
	{
		TapHud("Stronghold_Layer/SettingsButton");
		Assert.Equal(PanelContainer.ContainerID.SETTINGS, GUIManager.Instance.CurrentInGamePanelID);
		TabbedPanel window = SocialUi.Current().GetComponent<TabbedPanel>();
		world.Tap(window.Tab2.Button.gameObject);
		SettingsScreen settings = window.Tab2.GetComponentInChildren<SettingsScreen>();
		Assert.NotNull(settings);
		// The Facebook login shows only when the game asks for it.
		Assert.False(settings.facebookLoginButton.activeSelf);

		// The invite goes to Facebook, which answers that nobody is logged in: nothing is sent, and
		// the button stays locked against another tap (only an answer to a share unlocks it).
		GameObject invite = settings.transform.Find("FacebookInvite").gameObject;
		int events = world.Log.Count;
		world.Tap(invite);
		world.Tap(invite);
		world.Frames(5);
		List<string> said = world.Log.Skip(events).ToList();
		Assert.Single(said, l => l.Contains("[Facebook] app invite") && l.Contains("not logged in"));
		Assert.False(invite.GetComponent<BoxCollider>().enabled);
		Assert.True(string.IsNullOrEmpty(GameManager.Instance.LocalPlayerData.GetLinkedAccountId()));
		world.AssertNoExceptions();
	}

	/// <summary>
	/// A pirate with a name has it on the HUD from the start, past his finished tutorials. It opens
	/// the own profile, which shows the Facebook connection's state, logged out; a tap opens the
	/// settings on their settings tab with the Facebook login shown. Its connect meets Facebook's
	/// refusal, and its decline hides it.
	/// </summary>
	[Fact]
	public void ANamedPlayersHudNameAtTheStartOpensHisProfileWhoseFacebookStateOpensTheSettingsLogin()
	{
		string old = GameManager.Instance.GetPlayerName();
		string name = "Named " + Guid.NewGuid().ToString("N").Substring(0, 4);
		GameManager.Instance.LocalPlayerData.SetPlayerName(name);
		GameManager.Instance.SavePlayerData(true);
		Until(() => (string)world.ServerDoc("profile")["name"] == name, "the server keeps the name");
		try
		{
			StartAgain();
			TapHud("Stronghold_Layer/PlayerName");
			PlayerProfile profile = SocialUi.Current().GetComponent<PlayerProfile>();
			Until(() => profile.hidableObjectsGroup.activeSelf, "the profile shows the player");
			ConnectToFacebookButton state = profile.XPContainer.GetComponentInChildren<ConnectToFacebookButton>();
			Assert.Equal("UI_DISCONNECTED", state._label.text);
			world.Tap(state.gameObject);
			Assert.Equal(PanelContainer.ContainerID.SETTINGS, GUIManager.Instance.CurrentInGamePanelID);
			TabbedPanel window = SocialUi.Current().GetComponent<TabbedPanel>();
			Assert.True(window.Tab2.Button.Window.activeSelf);
			GameObject login = window.Tab2.GetComponentInChildren<SettingsScreen>().facebookLoginButton;
			Assert.True(login.activeInHierarchy);
			int logStart = world.Log.Count;
			world.Tap(login.transform.Find("Connect").gameObject);
			world.Frames(5);
			Assert.Contains(world.Log.Skip(logStart), l => l.Contains("[Facebook] login"));
			Assert.False(SocialManager.Instance.IsAuthenticated() || Prime31.FacebookCombo.isSessionValid());
			Assert.True(string.IsNullOrEmpty(GameManager.Instance.LocalPlayerData.GetLinkedAccountId()));
			world.Tap(login.transform.Find("Decline").gameObject);
			Assert.False(login.activeSelf);
			world.AssertNoExceptions();
		}
		finally
		{
			GameManager.Instance.LocalPlayerData.SetPlayerName(old);
			GameManager.Instance.SavePlayerData(true);
			world.RunUntil(() => ((string)world.ServerDoc("profile")["name"] ?? "") == old, 5);
		}
	}
}


[Collection("Game")]
public class DonationJobTests : SocialTest
{
	public DonationJobTests(GameWorld world) : base(world)
	{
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

		TapHud("Stronghold_Layer/ChatButton");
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

	/// <summary>The alchemist's window (from his ring menu) on its tribe tab.</summary>
	BuildingMadAlchemist AlchemistsTribeTab()
	{
		Building building = Building.GetBuilding(eBuildingType.MAD_ALCHEMIST);
		TapBuilding(building);
		Until(() => RadialMenu.current != null && RadialMenu.current.SelectedBuilding == building, "the alchemist's ring menu opens");
		world.Tap(RadialMenu.current.infoButton);
		BuildingMadAlchemist alchemist = GUIManager.Instance.GetCurrentInGameWindow().GetComponentInChildren<BuildingMadAlchemist>();
		world.Tap(alchemist.GetComponentsInChildren<ConsumableSelectionButton>().Single(b => b.category == PowerupCategory.Gang).gameObject);
		return alchemist;
	}

	[Fact]
	public void AMemberRequestsConsumablesFromTheAlchemistsTribeTabAndAMateDonatesThem()
	{
		// Without a tribe the tab offers to join or found one: join opens the hub's tribe search.
		BuildingMadAlchemist alchemist = AlchemistsTribeTab();
		Assert.True(alchemist.JoinGangButton.activeInHierarchy && alchemist.CreateGangButton.activeInHierarchy);
		Assert.False(alchemist.RequestDonationButton.activeInHierarchy);
		world.Tap(alchemist.JoinGangButton);
		UITabGroup tabs = Tabs(SocialUi.Current());
		Assert.Equal(2, tabs.Tabs.IndexOf(tabs.Selected));
		Assert.True(SocialHubMenu.Instance._searchPanel.gameObject.activeInHierarchy);
		GUIManager.Instance.HideCurrentInGamePanelImmediate();

		// Create opens the hub's tribe tab on the founding form, which founds the player's tribe.
		world.Tap(AlchemistsTribeTab().CreateGangButton);
		tabs = Tabs(SocialUi.Current());
		Assert.Equal(1, tabs.Tabs.IndexOf(tabs.Selected));
		CreateGang create = SocialHubMenu.Instance._createGang;
		Assert.True(create.gameObject.activeInHierarchy);
		create.nameBoxInput.value = "Asking Crew " + Guid.NewGuid().ToString("N").Substring(0, 6);
		world.Tap(create.createTribeButton);
		Until(() => GameManager.Instance.getTribeId() != string.Empty, "the tribe is founded");
		string tribeId = GameManager.Instance.getTribeId();
		Assert.Equal(world.PlayerId, (string)SharedDoc("tribes")[tribeId]["leader"]);
		GUIManager.Instance.HideCurrentInGamePanelImmediate();

		OtherPlayer mate = new OtherPlayer(world, "Donating Mate");
		TribeAction(mate, tribeId, "fastjoin", mate.Id);
		alchemist = AlchemistsTribeTab();
		Until(() => alchemist.RequestDonationButton.activeInHierarchy && !alchemist.NoGangObject.activeSelf, "the tribe's tab offers the request");
		world.Tap(alchemist.RequestDonationButton);
		Func<JsonNode[]> requests = () => SharedDoc("gang_consumables")["requests"]?.AsArray().Where(q => (string)q["requester"] == world.PlayerId).ToArray() ?? new JsonNode[0];
		Until(() => requests().Length == 1, "the request reaches the server");
		string requestId = (string)requests()[0]["_id"];
		Assert.Equal(tribeId, (string)requests()[0]["tribe"]);
		Assert.Contains(SharedDoc("tribechat")[tribeId].AsArray(), l => (string)l["donation"] == requestId);
		// A second request waits for the cooldown, also after the game starts again.
		world.Tap(alchemist.RequestDonationButton);
		Assert.Equal("REQUEST_ERROR_2", SocialUi.Message());
		StartAgain();
		alchemist = AlchemistsTribeTab();
		Until(() => alchemist.RequestDonationButton.activeInHierarchy, "the tribe's tab offers the request again");
		world.Tap(alchemist.RequestDonationButton);
		Assert.Equal("REQUEST_ERROR_2", SocialUi.Message());

		// The mate's client donates as DonationItem sends it: the player has the consumable.
		Func<int> grogs = () => (int?)(world.ServerDoc("powerups") as JsonObject)?["powerups"]?.AsArray().FirstOrDefault(p => (string)p["type"] == "GANGBOTTLEOFGROG")?["count"] ?? 0;
		int before = grogs();
		mate.Post("/gang_consumable/donate/" + requestId, new JsonObject { ["sender"] = mate.Id, ["type"] = "GANGBOTTLEOFGROG" });
		Assert.Equal(before + 1, grogs());
		Assert.Single(requests());
		world.AssertNoExceptions();
	}
}


/// <summary>
/// The jobs on a friend's island and on the player's own at his next start: the friend is visited
/// from the friends list, and the game starts again as the player would start it.
/// </summary>
public abstract class IslandSocialTest : SocialTest
{
	protected IslandSocialTest(GameWorld world) : base(world)
	{
	}

	/// <summary>The friend's island, visited from his row of the friends list; its ground under the camera.</summary>
	protected void VisitFriend(OtherPlayer friend)
	{
		BecomeFriends(friend);
		world.Tap(FriendRow(friend.Id).visitScript.gameObject);
		Until(() => GameManager.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD && BuildingManager.Instance.FriendBuildingsReceived
			&& !GUIManager.Instance.loadingSreenIsOn && !GameManager.isLoadingLevel, "the friend's island is loaded", 20);
	}

	/// <summary>Home from the friend's island: the home button of the HUD's layer for it.</summary>
	protected void GoHome()
	{
		TapHud("Friend_Layer/HomeButton");
		Until(() => world.AtHome() && !GameManager.isLoadingLevel && !GUIManager.Instance.loadingSreenIsOn, "the player is home", 30);
	}

	/// <summary>A player a failure left on another's island is back home when the test ends.</summary>
	protected void HomeAgain()
	{
		if (!world.AtHome() && !GameManager.isLoadingLevel)
			ReturnHome.Close();
		world.RunUntil(() => world.AtHome() && !GameManager.isLoadingLevel && !GUIManager.Instance.loadingSreenIsOn, 30);
	}
}

[Collection("Game")]
public class MessageSignJobTests : IslandSocialTest
{
	public MessageSignJobTests(GameWorld world) : base(world)
	{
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
		try
		{
			// The player visits the friend and sets a sign from the HUD's sign item on the ground.
			VisitFriend(friend);
			TapHud("Friend_Layer/SignItem");
			world.Tap(GameObject.Find("Island"));
			Until(() => SocialUi.Current() != null && SocialUi.Current().GetComponentInChildren<MessageSign>() != null, "the sign's window opens");
			Assert.Equal(PanelContainer.ContainerID.BUILDING_INFO_WINDOW, GUIManager.Instance.CurrentInGamePanelID);
			MessageSign sign = SocialUi.Current().GetComponentInChildren<MessageSign>();
			world.Frames(2);
			Assert.True(sign.m_SenderButtons.activeSelf);
			Assert.Equal("Sign Friend " + suffix + "!", sign.m_MessageInput.value);
			sign.m_MessageInput.value = "Ahoy from your mate";
			world.Tap(sign.m_SenderButtons.transform.Find("Place").gameObject);
			Until(() => friend.Get("/buildings/" + friend.Id).AsArray().Any(b => (string)b["building"] == "GIFT_SIGN" && (string)b["messageauthor"] == world.PlayerId
				&& WWW.UnEscapeURL((string)b["messagetext"]) == "Ahoy from your mate"), "the sign is kept on the friend's island");
			Until(() => SocialUi.Current() == null, "the sign's window closes");

			// Back home, the sign left with the friend is not on the player's island; when he next
			// starts the game, the friend's sign stands there.
			GoHome();
			Assert.DoesNotContain(Building.AllInstances, b => b != null && b.buildingType == eBuildingType.GIFT_SIGN);
			StartAgain();
			Assert.Single(Building.AllInstances, b => b.buildingType == eBuildingType.GIFT_SIGN);
			TapBuilding(Building.AllInstances.First(b => b.buildingType == eBuildingType.GIFT_SIGN));
			Until(() => SocialUi.Current() != null && SocialUi.Current().GetComponentInChildren<MessageSign>() != null, "the sign's window opens");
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
			HomeAgain();
		}
	}
}

[Collection("Game")]
public class GiftBarrelJobTests : IslandSocialTest
{
	public GiftBarrelJobTests(GameWorld world) : base(world)
	{
	}

	[Fact]
	public void AChestIsBuriedOnAFriendsIslandAndAFriendsChestIsDugUpAtHome()
	{
		string suffix = Guid.NewGuid().ToString("N").Substring(0, 6);
		OtherPlayer friend = new OtherPlayer(world, "Chest Friend " + suffix);
		GameManager.Instance.AddGold(300, false);
		int gold = GameManager.Instance.LocalPlayerGoldAmount();
		Assert.True(gold >= 100);
		try
		{
			// The player visits the friend and buries a chest of gold there from the HUD's chest item.
			VisitFriend(friend);
			GiftBarrelItem chestItem = SocialUi.Hud("Friend_Layer/ChestItem").GetComponent<GiftBarrelItem>();
			Until(() => chestItem.gameObject.activeInHierarchy && chestItem.m_Sprite.color == Color.white, "the item offers a gift for today");
			world.Tap(chestItem.gameObject);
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

			// The friend's client buries one on the player's island.
			friend.Post("/give_gift/" + friend.Id, new JsonObject { ["sender_name"] = "Chest Friend " + suffix, ["receiver"] = world.PlayerId, ["gold"] = 60, ["rum"] = 0, ["skulls"] = 2, ["message"] = "Dig, mate!" });
			string barrelId = (string)world.ServerDoc("buildings").AsArray().Single(b => (string)b["building"] == "GIFT_BARREL")["_id"];

			// At his next start the chest lies on the player's island, and the start's save of it
			// keeps its gifts; a tap digs it up, and the pop-up shows the sender, his message and
			// the gifts.
			GoHome();
			StartAgain();
			Func<JsonNode> saved = () => world.ServerDoc("buildings").AsArray().Single(b => (string)b["_id"] == barrelId);
			Until(() => saved()["construction_started"] != null, "the start saves the chest");
			Assert.Equal("60|0|2", (string)saved()["giftamounts"]);
			BuildingGiftBarrel barrel = (BuildingGiftBarrel)Building.AllInstances.Single(b => b.buildingType == eBuildingType.GIFT_BARREL);
			world.Frames(2);
			gold = GameManager.Instance.LocalPlayerGoldAmount();
			int skulls = GameManager.Instance.GetSkullAmount();
			TapBuilding(barrel);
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
		finally
		{
			HomeAgain();
		}
	}
}
