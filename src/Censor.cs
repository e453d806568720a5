using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// Finds and masks the words of a word list in player text (names, chat, messages): whole words,
/// in any letter case. A masked word keeps its length, each letter becomes '*'.
/// </summary>
internal sealed class Censor
{
	private readonly Regex badWords;

	/// <summary>The words come as a JSON array of strings.</summary>
	internal Censor(string wordListJson)
	{
		List<string> words = new List<string>();
		JSONObject list = new JSONObject(wordListJson);
		if (list && list.type == JSONObject.Type.ARRAY)
		{
			for (int i = 0; i < list.list.Count; i++)
			{
				if (list.list[i].IsString && list.list[i].str.Length > 0)
				{
					words.Add(Regex.Escape(list.list[i].str));
				}
			}
		}
		if (words.Count > 0)
		{
			badWords = new Regex(@"\b(" + string.Join("|", words.ToArray()) + @")\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		}
	}

	/// <summary>Masks the listed words in the message and returns the masked text.</summary>
	internal string CensorText(ref string message)
	{
		if (badWords != null && !string.IsNullOrEmpty(message))
		{
			message = badWords.Replace(message, match => new string('*', match.Length));
		}
		return message;
	}

	internal bool HasBadWords(ref string message)
	{
		return badWords != null && !string.IsNullOrEmpty(message) && badWords.IsMatch(message);
	}
}
