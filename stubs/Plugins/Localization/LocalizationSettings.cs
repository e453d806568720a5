// Stand-in for the M2H Localization package's LocalizationSettings: the lookup of a language code
// by its text.
using System;
using UnityEngine;

public static class LocalizationSettings
{
	/// <summary>The code for a text such as "en", "EN" or "pt-BR"; INVALID when there is none.</summary>
	public static LanguageCode GetLanguageEnum(string langCode)
	{
		LanguageCode code = Parse(langCode);
		if (code == LanguageCode.INVALID && !string.IsNullOrEmpty(langCode))
		{
			Debug.LogWarning("There is no language: [" + langCode + "]");
		}
		return code;
	}

	internal static LanguageCode Parse(string langCode)
	{
		if (string.IsNullOrEmpty(langCode))
		{
			return LanguageCode.INVALID;
		}
		string name = langCode.Trim().Replace('-', '_').ToUpperInvariant();
		foreach (string known in Enum.GetNames(typeof(LanguageCode)))
		{
			if (known == name)
			{
				return (LanguageCode)Enum.Parse(typeof(LanguageCode), known);
			}
		}
		return LanguageCode.INVALID;
	}
}
