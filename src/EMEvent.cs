using System.Collections;

public class EMEvent
{
	string _eventFollower; // Name of component/class who gets the event.
	string _paramName;
	string _paramValue;
	Hashtable _data; // all the extra event data is contained here. ie, setting data[position] to 20 and data[speed] to 3 could tell the subscribers they should accelerate to 3 m/s to position 20 or some other usefull thing like that.
	System.Type[] _whiteList;
	bool _invertWhitelist;

	/// <summary>
	/// This constructor leaves the whitelist null and the invert flag false.
	/// </summary>
	public EMEvent(string followerEvent, Hashtable data ) {
		_eventFollower = followerEvent;
		_paramName = string.Empty;
		_paramValue = string.Empty;

		_data = data;
	}
	public EMEvent(string followerEvent, string inParamName, string inParamValue, Hashtable data ) {
		_eventFollower = followerEvent;
		_paramName = inParamName;
		_paramValue = inParamValue;

		_data = data;

		_whiteList = null;
		_invertWhitelist = false;
	}

	//Constructor including a list of types used to filter who receives this event.
	public EMEvent(string followerEvent, Hashtable data, System.Type[] whiteList, bool invertList )
	{
		_eventFollower = followerEvent;
		_paramName = string.Empty;
		_paramValue = string.Empty;

		_data = data;
		_whiteList = whiteList;
		_invertWhitelist = invertList;
	}

	//Constructor including a list of types used to filter who receives this event.
	public EMEvent(string followerEvent, string inParamName, string inParamValue, Hashtable data, System.Type[] whiteList, bool invertList )
	{
		_eventFollower = followerEvent;
		_paramName = inParamName;
		_paramValue = inParamValue;

		_data = data;
		_whiteList = whiteList;
		_invertWhitelist = invertList;
	}

	public string Name { get { return _eventFollower; } }
	public string ParamName { get { return _paramName; } }
	public string ParamValue { get { return _paramValue; } }
	public Hashtable Data { get { return _data; } }

	/// <summary>
	/// With a null list, inList is false, so the event goes to every type unless the list is
	/// inverted.
	/// </summary>
	public bool IsWhiteListedFor( System.Type subType )
	{
		bool inList = false;
		if( _whiteList != null )
		{
			foreach( System.Type t in _whiteList ) 
				if( subType == t ) 
					inList = true;
		}

		// Normal list: true only for types not listed (the senders to skip). Inverted list: true
		// only for listed types.
		// Types must match exactly; subclasses do not match.
		return ( _invertWhitelist == inList );
	}
}
