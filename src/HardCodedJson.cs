/// <summary>
/// Data that ships inside the client.
/// </summary>
internal static class HardCodedJson
{
	/// <summary>The words that the chat and name filter masks, as a JSON array.</summary>
	internal const string censoredWords = "[\"fuck\",\"fucker\",\"fucking\",\"shit\",\"bitch\",\"bastard\",\"asshole\",\"cunt\",\"dick\",\"pussy\",\"whore\",\"slut\",\"nigger\",\"faggot\",\"wanker\",\"motherfucker\"]";
}
