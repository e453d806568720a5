using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// This is the parent class for tribe panels in the Lounge.
/// It's designed to enable re-use in the rankings as well.
/// </summary>
public class BaseTribePanel : MonoBehaviour {
	public enum EmblemColor{
		Red,
		Green,
		Blue,
		Yellow,
		Purple,
		DarkBlue,
		DarkRed,
		LightBlue,
		LightGreen,
		Orange,
		Silver,
		Cyan,
		Gold,
		Ivory
	}
	
	/// <summary>
	/// This is a helper struct to handle parsing and rendering the tribe info.
	/// </summary>
	public struct TribeData{
		public TribeData(string id, int rank, string name, string description, int notoriety,
				int notorietyRequirement, int members, EmblemColor primary, EmblemColor secondary, int emblem,
				int type, bool fastJoin){
			this.id = id;
			this.rank = rank;
			this.name = name;
			this.description = description;
			this.notoriety = notoriety;
			this.notorietyRequirement = notorietyRequirement;
			this.members = members;
			PrimaryColor = primary;
			SecondaryColor = secondary;
			Emblem = emblem;
			// The member cap is fixed here and is not read from the server data.
			MembersMax = 50;
			Type = type;
			this.fastJoin = fastJoin;
		}
		/// <summary>
		/// Integer division, so the average rounds down, e.g. 1234 notoriety over 10 members gives
		/// 123. Throws when members is 0.
		/// </summary>
		public int AverageNotoriety{ get{return notoriety/members;} }
		public string id;
		public int rank;
		public string name;
		public string description;
		public int notoriety;
		public int notorietyRequirement;
		public int members;
		public EmblemColor PrimaryColor;
		public EmblemColor SecondaryColor;
		public int Emblem;
		public int MembersMax;
		public int Type;
		public bool fastJoin;
	};
	
	// These static color sets are shared to make switching colors easier, and allow
	// customizing this in one location.
	
	public static EmblemColor[] PrimaryColors = new EmblemColor[] {EmblemColor.DarkBlue, EmblemColor.DarkRed, EmblemColor.Green, EmblemColor.LightBlue, EmblemColor.Purple};
	
	/// <summary>
	/// Index-aligned with PrimaryColors; the first pair matches the ParseTribe defaults.
	/// </summary>
	public static EmblemColor[] SecondaryColors = new EmblemColor[] {EmblemColor.LightGreen, EmblemColor.Orange, EmblemColor.Silver, EmblemColor.Cyan, EmblemColor.Yellow};
	
	/// <summary>
	/// Enums for tribe roles.
	/// </summary>
	public enum TribeRole{
		UNKNOWN=0,
		MEMBER=1,
		VETERAN=2,
		OFFICER=3,
		LEADER=4
	}
	
	private Transform mTrans;
	
	public Transform cachedTransform{
		get{
			// Caches the transform lookup on first use so later reads skip the engine call.
			if( mTrans == null )
				mTrans = transform;
			return mTrans;
		}
	}
	
	public static Color EnumToColor(EmblemColor aColor){
		
		switch(aColor){
		case EmblemColor.Red:return Color.red;
		case EmblemColor.Green:return new Color(0f,0.39607844f,0.02745098f);
		case EmblemColor.Blue:return new Color(0.1764706f,0.16862746f,0.78431374f);
		case EmblemColor.Yellow:return new Color(0.99607843f,1f,0.16078432f);
		case EmblemColor.Purple:return new Color(0.47843137f, 0f, 0.7058824f);
		case EmblemColor.DarkBlue:return new Color(0.011764706f, 0f, 0.89411765f);
		case EmblemColor.DarkRed:return new Color(0.45490196f, 0f, 0f);
		case EmblemColor.LightBlue:return new Color(0f, 0.43529412f, 0.7882353f);
		case EmblemColor.LightGreen:return new Color(0.54901963f, 1f, 0.23921569f);
		case EmblemColor.Orange:return new Color(1f, 0.62352943f, 0.09803922f);
		case EmblemColor.Silver:return new Color(0.91764706f,0.8745098f,0.8745098f);
		case EmblemColor.Cyan:return new Color(0.38431373f,0.9411765f,0.8627451f);
		case EmblemColor.Gold:return new Color(1f, 0.84313726f, 0f);
		case EmblemColor.Ivory:return new Color(1f, 1f, 0.9411765f);
		// Values outside the enum fall back to white.
		default: return Color.white;
		}
	}
	
	/// <summary>
	/// Data members that the individual select functions use to preform the function
	/// when user confirms the selection.
	/// </summary>
	public static string PendingApprovalGangID = string.Empty;

	/// <summary>
	/// Handles requests to join a tribe.
	/// </summary>
	/// <param name='ident'>
	/// Identifier for the tribe to join.
	/// </param>
	protected virtual void requestApplyToGang( string ident ){
	}
	
	/// <summary>
	/// Handles promotion requests.
	/// </summary>
	protected virtual void promote_member( string targID, GameObject sender ){
	}

	/// <summary>
	/// Handles demotion requests.
	/// </summary>
	protected virtual void demote_member( string targID, GameObject sender ){
	}

	/// <summary>
	/// Handles kick commands.
	/// </summary>
	protected virtual void kick_member( string targID, GameObject sender ){
	}
	
	/// <summary>
	/// Handles kick commands.
	/// </summary>
	protected virtual void kick_member( string targID, string name, GameObject sender ){
	}

	/// <summary>
	/// Handles approve commands.
	/// </summary>
	protected virtual void approve_member( string targID, GameObject sender ){
	}

	/// <summary>
	/// Handles deny commands.
	/// </summary>
	protected virtual void deny_member( string targID, GameObject sender ){
	}
	
	/// <summary>
	/// Handles joint kick/deny commands.
	/// </summary>
	protected virtual void deny_member( string targID, string name, GameObject sender ){
	}

	protected virtual void respondApproval( string targID, GameObject sender ){
	}

	/// <summary>
	/// Sends a promote request for the given player.
	/// </summary>
	protected internal virtual void promoteMember( string playerID, string endpoint, Action<string> callback)
	{
		JSONObject promotetribe = new JSONObject(JSONObject.Type.OBJECT);
		promotetribe.AddField("action","promote");
		promotetribe.AddField("playerid", playerID);
		promotetribe.AddField("promoter", GameManager.Instance.GetPlayerId());
		NetworkManager.Instance.BeginNetworkRequest( new NetworkRequest(endpoint, new Hashtable{ {"data", promotetribe.Print()} }, callback, false));
	}

	/// <summary>
	/// Sends a demote request for the given player.
	/// </summary>
	protected internal virtual void demoteMember( string playerID, string endpoint, Action<string> callback){
		JSONObject promotetribe = new JSONObject(JSONObject.Type.OBJECT);
		promotetribe.AddField("action","demote");
		promotetribe.AddField("playerid", playerID);
		promotetribe.AddField("demoter", GameManager.Instance.GetPlayerId());
		NetworkManager.Instance.BeginNetworkRequest( new NetworkRequest(endpoint, new Hashtable{ {"data", promotetribe.Print()} }, callback, false));
	}

	/// <summary>
	/// Sends a kick request for the given player and drops the cached entries.
	/// </summary>
	protected internal virtual void kickMember ( string playerID, string endpoint, Action<string> callback){
		JSONObject promotetribe = new JSONObject(JSONObject.Type.OBJECT);
		// Kicks are sent as the "leave" action, with the acting player recorded as "kicker".
		promotetribe.AddField("action","leave");
		promotetribe.AddField("playerid", playerID);
		promotetribe.AddField("kicker", GameManager.Instance.GetPlayerId());
		NetworkManager.Instance.BeginNetworkRequest( new NetworkRequest(endpoint, new Hashtable{ {"data", promotetribe.Print()} }, callback, false));
		// Both the list cached under the endpoint and the player's own entry are dropped right
		// after sending, without waiting for the response.
		Cache.Remove( endpoint );
		Cache.Remove( playerID );
	}

	protected virtual void respondMemberAction ( string result ){
	}
	
	protected virtual void respondMembers( string memberID, bool success ){
	}
	
	protected virtual void respondFriendProfilePostComplete( string result ){
	}

	protected virtual void OnCustomByName( GameObject sender ){
	}
	
	#region Panel steps
	// The steps below are what the rows and buttons of the lounge (TribeApplicationPanel,
	// GangApplicationItem, RefreshOnEnable, InviteMessage, the member buttons) ask of the panel they
	// sit in. Each panel overrides the steps it shows. The same row serves panels that name a step
	// differently (GangProfile accepts an application, GangSearch approves it, Tribes accepts the
	// member), so a step that a panel leaves alone goes on to the next name of the same step.

	/// <summary>
	/// The panel's entry point when it opens on an id (GUIManager.ShowProfile): a tribe panel shows
	/// that tribe; a panel on players goes on to show the player.
	/// </summary>
	internal virtual void LoadTribeIntoMe( string tribeId ){
		PopulateWithPlayerDetails( tribeId );
	}

	/// <summary>
	/// Fetches the tribe again. When it is the player's own tribe, its emblem, name and the player's
	/// role are kept as the player's tribe info. With refresh the cached copy is not used.
	/// </summary>
	internal virtual void UpdateMembers( string tribeId, bool refresh ){
		if( string.IsNullOrEmpty( tribeId ) || !NetworkManager.Instance )
			return;
		NetworkManager.Instance.BeginNetworkRequest( new TribeRequest( tribeId, !refresh, delegate( string result ){
			if( result == null || result == "offline" || result == string.Empty || GameManager.Instance == null )
				return;
			JSONObject tribe = new JSONObject( result );
			if( getProperty( tribe, "_id" ) == GameManager.Instance.getTribeId() ){
				GameManager.Instance.LocalPlayerData.SetTribe( new TribeBasicInfo( tribe ) );
				if( GameManager.tribePlayerListUpdated != null )
					GameManager.tribePlayerListUpdated();
			}
		}));
	}

	/// <summary>
	/// Joins or leaves the given tribe, depending on whether the player is in it.
	/// </summary>
	internal virtual void EnrollOrLeaveTribe( string requestedTribeId ){
	}

	/// <summary>
	/// Joins, applies to or leaves the given tribe.
	/// </summary>
	internal virtual void JoinTribe( string myTribeId ){
	}

	/// <summary>
	/// Applies to the given tribe, or leaves it when it is the player's own.
	/// </summary>
	internal virtual void OnApplyToTribe( string tribeId ){
	}

	/// <summary>
	/// Shows the details of a tribe.
	/// </summary>
	internal virtual void ShowTribeInfo( string tribeId, bool showBackButton ){
	}

	/// <summary>
	/// Reloads what the panel shows; go is the part of the panel that became active.
	/// </summary>
	internal virtual void OnRefresh( GameObject go ){
	}

	/// <summary>
	/// Called when a subpanel (such as the invite message) is left.
	/// </summary>
	internal virtual void ExitSubpanel( GameObject button ){
	}

	/// <summary>
	/// Fills the panel with the details of the given player.
	/// </summary>
	internal virtual void PopulateWithPlayerDetails( string playerId ){
		LeaveClicked( playerId );
	}

	/// <summary>
	/// Entry point of the league's player panel.
	/// </summary>
	protected virtual void LeaveClicked( string id ){
	}

	/// <summary>
	/// Opens the profile of a player.
	/// </summary>
	internal virtual void ShowPlayerProfile( string playerId ){
		ShowPlayerInfo( playerId );
	}

	internal virtual void ShowPlayerInfo( string id ){
		OpenPlayerProfile( id );
	}

	internal virtual void OpenPlayerProfile( string playerId ){
		GUIManager.Instance.ShowProfile( playerId, PanelContainer.ContainerID.PLAYERPROFILE );
	}

	/// <summary>
	/// Accepts a player's application to the tribe; item is the row that showed it.
	/// </summary>
	internal virtual void AcceptApplication( string playerId, GameObject item ){
		ApproveApplication( playerId, item );
	}

	internal virtual void ApproveApplication( string playerId, GameObject button ){
		OnAcceptMember( playerId, button );
	}

	/// <summary>
	/// Without a panel of its own, the applicant joins the player's tribe.
	/// </summary>
	internal virtual void OnAcceptMember( string newMemberId, GameObject go ){
		JSONObject accept = new JSONObject(JSONObject.Type.OBJECT);
		accept.AddField("action", "acceptjoin");
		accept.AddField("playerid", newMemberId);
		NetworkManager.Instance.BeginNetworkRequest( new OutboundTribeRequest( GameManager.Instance.getTribeId(), new Hashtable{ {"data", accept.Print(false)} }, null, false ));
	}

	/// <summary>
	/// Rejects a player's application to the tribe; item is the row that showed it.
	/// </summary>
	internal virtual void RejectApplicant( string playerId, GameObject item ){
		DeclineApplication( playerId, item );
	}

	internal virtual void DeclineApplication( string playerId, GameObject go ){
		OnRejectMember( playerId, go );
	}

	/// <summary>
	/// The panels call this before they send the rejection: one application fewer waits for an
	/// answer.
	/// </summary>
	internal virtual void OnRejectMember( string rejectedPlayerId, GameObject go ){
		if( GameManager.Instance != null && GameManager.Instance.WaitingNewMembers > 0 )
			GameManager.Instance.SetTribeRequestNumber( GameManager.Instance.WaitingNewMembers - 1 );
	}

	/// <summary>
	/// Takes back the player's own application; item is the row that showed it.
	/// </summary>
	internal virtual void RemoveApplication( string playerId, GameObject go ){
		OnRemoveMember( playerId, go );
	}

	internal virtual void OnRemoveMember( string rejectedPlayerId, GameObject go ){
		RejectApplication( rejectedPlayerId, go );
	}

	/// <summary>
	/// Drops an application row of the shown tribe.
	/// </summary>
	internal virtual void RejectApplication( string playerId, GameObject item ){
		RemovedForeignTribeInfoWidget( playerId, item );
	}

	/// <summary>
	/// Takes the player's application to the given tribe back.
	/// </summary>
	internal virtual void RejectApplication( string playerId, string tribeId, GameObject item ){
		JSONObject reject = new JSONObject(JSONObject.Type.OBJECT);
		reject.AddField("action", "rejectjoin");
		reject.AddField("playerid", playerId);
		NetworkManager.Instance.BeginNetworkRequest( new OutboundTribeRequest( tribeId, new Hashtable{ {"data", reject.Print(false)} }, null, false ));
	}

	/// <summary>
	/// Accepts the invitation of a tribe; item is the row that showed it.
	/// </summary>
	internal virtual void AcceptInvitation( string playerId, GameObject item ){
		CreateForeignTribeInfoWidget( playerId, item );
	}

	/// <summary>
	/// Joins the given tribe that invited the player.
	/// </summary>
	internal virtual void AcceptInvitation( string playerId, string tribeId, GameObject item ){
		JSONObject accept = new JSONObject(JSONObject.Type.OBJECT);
		accept.AddField("action", "acceptjoin");
		accept.AddField("playerid", playerId);
		NetworkManager.Instance.BeginNetworkRequest( new OutboundTribeRequest( tribeId, new Hashtable{ {"data", accept.Print(false)} }, null, false ));
	}

	/// <summary>
	/// Declines the invitation of a tribe; item is the row that showed it.
	/// </summary>
	internal virtual void DeclineInvitation( string playerId, string tribeId, GameObject item ){
		RejectForeignTribeInfoWidget( playerId, item );
	}

	internal virtual void CreateForeignTribeInfoWidget( string _tribeID, GameObject WidgetToChange ){
	}

	internal virtual void RejectForeignTribeInfoWidget( string _tribeID, GameObject WidgetToChange ){
	}

	internal virtual void RemovedForeignTribeInfoWidget( string _tribeID, GameObject WidgetToChange ){
	}
	#endregion
	
	/// <summary>
	/// This is a helper; used during parsing to skip writing out if missing fields
	/// that may not always be needed.
	/// </summary>
	protected string getProperty( JSONObject aObj, string id ){
		return (aObj.GetString(id, string.Empty));
	}
	
	/// <summary>
	/// Whether a member with the actor role may kick a member with the target role.
	/// </summary>
	internal bool CanKick( TribeRole actor, TribeRole target ){
		bool result = false;
		// A leader may act on anyone below leader, but not on UNKNOWN or another leader.
		if( actor == TribeRole.LEADER &&
			(target == TribeRole.MEMBER || target == TribeRole.VETERAN || target == TribeRole.OFFICER) )
			return true;
		// Officers may kick only members and veterans, never another officer.
		if( actor == TribeRole.OFFICER &&
			(target == TribeRole.MEMBER || target == TribeRole.VETERAN) )
			result = true;
		return result;
	}
	
	/// <summary>
	/// Whether a member with the actor role may promote a member with the target role.
	/// </summary>
	internal bool CanPromote( TribeRole actor, TribeRole target ){
		bool result = false;
		if( actor == TribeRole.LEADER &&
			(target == TribeRole.MEMBER || target == TribeRole.VETERAN || target == TribeRole.OFFICER) )
			return true;
		// An officer may raise a member to veteran but cannot promote a veteran, so officers never
		// create officers.
		if( actor == TribeRole.OFFICER && target == TribeRole.MEMBER )
			result = true;
		return result;
	}
	
	/// <summary>
	/// Whether a member with the actor role may demote a member with the target role.
	/// </summary>
	internal bool CanDemote( TribeRole actor, TribeRole target ){
		bool result = false;
		// MEMBER is excluded because it is the lowest rank and cannot be demoted further.
		if( actor == TribeRole.LEADER &&
			(target == TribeRole.VETERAN || target == TribeRole.OFFICER) )
			return true;
		if( actor == TribeRole.OFFICER && target == TribeRole.VETERAN )
			result = true;
		return result;
	}
	
	/// <summary>
	/// This parses and assigns colors; ignores data without a name field.
	/// </summary>
	protected TribeData? ParseTribe( JSONObject jsonTribe, int i ){
		// assume tribe without a name are invalid (missing notoriety requirement crashing)
		JSONObject field = jsonTribe.GetField( "name" );
		JSONObject name = jsonTribe.GetField( "name" );
		// Both checks test the same "name" field, so either failing means the tribe has no name
		// and is skipped.
		if( !field || !name ){
			Debug.LogError("BOOM! what's wrong with this tribe? " + jsonTribe.Print(false));
			return null;
		}
		
		//load defaults
		EmblemColor primary = EmblemColor.DarkBlue;
		EmblemColor secondary = EmblemColor.LightGreen;
		int emblem = 1;
		
		//if they have none then we're going to choose one
		field = jsonTribe.GetField( "primary_color" );
		if( field ){
			// Enum.Parse is case-insensitive here but throws on a name not in EmblemColor, so an
			// unknown colour string aborts parsing of the whole list.
			primary = (EmblemColor) System.Enum.Parse(typeof(EmblemColor), field.str, true);
		}
		field = jsonTribe.GetField( "secondary_color" );
		if( field ){
			secondary = (EmblemColor) System.Enum.Parse(typeof(EmblemColor), field.str, true);
		}
		JSONObject symbol = jsonTribe.GetField("symbol");
		if(symbol)
		{
			emblem = (int) symbol.n;
		}

		int notoriety = 0;
		int count = 0;
		JSONObject members = jsonTribe.GetField("members");
		// A tribe without a members array is dropped, because the member count and notoriety total
		// both come from that list.
		if( members == null ||  false == members.isContainer){
			return null;
		}
		count = members.list.Count;
		notoriety = 0;
		// Count includes null entries, which are skipped for notoriety but still counted as
		// members.
		for( int j=0; j < count; j++ ){
			JSONObject member = members.list[j];
			if( null == member )
				continue;
			
			notoriety += GetInt(member, "notoriety");
		}
		
		// The key is read as spelled here; a differently spelled field would fall back to a
		// requirement of 0.
		int notoriety_req = jsonTribe.GetInt("apply_notority_req", 0);
		int t = 0;
		if(jsonTribe.HasField("gang_type")){
			t = (int) jsonTribe["gang_type"].n;
		}
		
		bool fastJoin = false;
		if(jsonTribe.HasField("fast_join")){
			fastJoin = jsonTribe["fast_join"].b;
		}

		// Rank is the one-based list position, so the first tribe parsed gets rank 1 regardless of
		// any rank the server sends.
		return new TribeData( jsonTribe.GetField( "_id" ).str, (i+1), NetworkManager.UnEscapeUrl(name.str),
				NetworkManager.UnEscapeUrl(jsonTribe.GetField("description").str),
				notoriety, notoriety_req, count, primary, secondary, emblem, t, fastJoin);
	}

	/// <summary>
	/// Accepts an object with the results of a tribe list query, and fills out the TribeData in the supplied container.
	/// </summary>
	protected void ParseTribeResults( JSONObject jsonObj, ref List<TribeData> target ){
		JSONObject loResults = jsonObj.GetField( "tribes" );
		if( loResults == null ||  false == loResults.isContainer){
			return;
		}
		
		int count = loResults.list.Count;
		for( int i=0; i < count; i++ ){
			JSONObject node = loResults.list[i];
			if( null == node )
				continue;
			
			TribeData? parsed = ParseTribe( node, i );
			// Entries that ParseTribe rejected come back null and are left out, so ranks can have
			// gaps.
			if( parsed != null ) //because nullable!
				target.Add( (TribeData) parsed);
		}
	}
	
	/// <summary>
	/// This is a helper function that inheriting handlers may use to properly format a tribe list entry. It sets
	/// the name, notoriety, rank, member count, type, background and logo of the entry.
	/// </summary>
	protected void UpdateTribeItem( TribeData aData, TribeListItem aListItem ){
		if( (bool)(UnityEngine.Object)aListItem.ClanNameLabel)
			aListItem.ClanNameLabel.text = aData.name;
		
		if( (bool)(UnityEngine.Object)aListItem.ClanNotorietyLabel){
			if( this.GetType() == typeof( TopLists ) )
				aListItem.ClanNotorietyLabel.text = aData.notoriety.ToString();
			else
				aListItem.ClanNotorietyLabel.text = (aData.notoriety/aData.members).ToString();
		}
		
		if( (bool)(UnityEngine.Object)aListItem.ClanRankLabel){
			aListItem.ClanRankLabel.text = aData.rank.ToString();
		}
		
		if( (bool)(UnityEngine.Object)aListItem.MeObject){
			// The highlight marks the tribe whose id equals the player's own gang id.
			NGUITools.SetActive(aListItem.MeObject, aData.id == GameManager.Instance.getTribeId());
		}
		
		if( (bool)(UnityEngine.Object)aListItem.ClanMemberLabel)
			aListItem.ClanMemberLabel.text = aData.members+"/"+aData.MembersMax;
		
		if((bool)aListItem.type)
		{
			// Type 1 is shown red and every other value green.
			aListItem.type.color = aData.Type == 1 ? Color.red : Color.green;
		}
		
		if( (bool)(UnityEngine.Object)aListItem.BG){
			aListItem.BG.spriteName = (aData.id == GameManager.Instance.getTribeId()) ? "lists_bg_stripe_me" : "lists_bg_stripe_darkblue";
		}
		
		//set the colors and number on the clan logo
		if ( (bool)(UnityEngine.Object)aListItem.Logo)
			aListItem.Logo.SetLogo( aData.PrimaryColor, aData.SecondaryColor, aData.Emblem, aData.name );
	}
	
	/// <summary>
	/// Helper to set text.
	/// </summary>
	protected void SetLabel( Transform aParent, string aObjName, string aMessage ){
		Transform loChild = aParent.FindChild( aObjName );
		UILabel loLabel = loChild!=null?loChild.GetComponent<UILabel>():null;
		if( (bool)(UnityEngine.Object)loLabel )
			loLabel.text = aMessage;
	}
	
	/// <summary>
	/// Helper to set color on object with a Sprite render.
	/// </summary>
	protected void SetColor( Transform aParent, string aObjName, Color aColor ){
		Transform loChild = aParent.FindChild( aObjName );
		UISprite loSprite = loChild!=null?loChild.GetComponent<UISprite>():null;
		if( (bool)(UnityEngine.Object)loSprite )
			loSprite.color = aColor;
	}
	
	/// <summary>
	/// Helper to safely handle getting int data.
	/// </summary>
	protected int GetInt( JSONObject aData, string aName ){
		// A missing field yields 0 so summing member notoriety never fails on partial data.
		return (aData[aName] != null) ? (int)aData[aName].n : 0;
	}
	
}
