// Stand-in for the M2H Localization package's Language class (with this project's additions:
// onLanguageChanged, GetEnglishString*, HasKey, _miscData). The language data comes from the
// resources, as in the package: one XML text asset per language and sheet, named
// "Languages/<CODE>_<Sheet>" (e.g. Languages/EN_Text.xml) and holding
// <entries><entry name="KEY">text</entry>...</entries>. The languages and sheets are those the
// resources hold; English is the default. Get gives the key back when the data has no such
// entry. The chosen language is kept in PlayerPrefs under "language".
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using UnityEngine;

public static class Language
{
	private const string ResourceFolder = "Languages/";
	private const string PrefsKey = "language";

	/// <summary>Raised after the language data was (re)loaded.</summary>
	public static Action onLanguageChanged;

	/// <summary>The game parameters, handed over by the game.</summary>
	public static JSONObject _miscData;

	private static Dictionary<LanguageCode, SortedDictionary<string, TextAsset>> index;
	private static LanguageCode currentLanguage = LanguageCode.INVALID;
	// Per language, the sheets loaded so far (a sheet without data is kept as empty).
	private static readonly Dictionary<LanguageCode, Dictionary<string, Dictionary<string, string>>> sheets =
		new Dictionary<LanguageCode, Dictionary<string, Dictionary<string, string>>>();

	/// <summary>Per language, its sheets' text assets by sheet title, as the resources hold them.</summary>
	private static Dictionary<LanguageCode, SortedDictionary<string, TextAsset>> Index
	{
		get
		{
			if (index == null)
			{
				index = new Dictionary<LanguageCode, SortedDictionary<string, TextAsset>>();
				foreach (TextAsset asset in UnityEngine.Resources.LoadAll<TextAsset>(ResourceFolder.TrimEnd('/')))
				{
					LanguageCode code;
					string sheetTitle;
					if (SplitName(asset.name, out code, out sheetTitle))
					{
						SortedDictionary<string, TextAsset> languageSheets;
						if (!index.TryGetValue(code, out languageSheets))
						{
							languageSheets = new SortedDictionary<string, TextAsset>(StringComparer.OrdinalIgnoreCase);
							index[code] = languageSheets;
						}
						languageSheets[sheetTitle] = asset;
					}
				}
			}
			return index;
		}
	}

	/// <summary>"PT_BR_Text" is PT_BR and Text: the longest prefix that is a language code.</summary>
	private static bool SplitName(string name, out LanguageCode code, out string sheetTitle)
	{
		for (int cut = name.LastIndexOf('_'); cut > 0; cut = name.LastIndexOf('_', cut - 1))
		{
			code = LocalizationSettings.Parse(name.Substring(0, cut));
			if (code != LanguageCode.INVALID && cut + 1 < name.Length)
			{
				sheetTitle = name.Substring(cut + 1);
				return true;
			}
		}
		code = LanguageCode.INVALID;
		sheetTitle = null;
		return false;
	}

	/// <summary>The current language; before any choice, the stored one, else the default.</summary>
	public static LanguageCode CurrentLanguage()
	{
		if (currentLanguage == LanguageCode.INVALID)
		{
			LanguageCode stored = PlayerPrefs.HasKey(PrefsKey)
				? LocalizationSettings.GetLanguageEnum(PlayerPrefs.GetString(PrefsKey))
				: LanguageCode.INVALID;
			currentLanguage = Usable(stored);
		}
		return currentLanguage;
	}

	public static string CurrentLanguageString()
	{
		return CurrentLanguage().ToString();
	}

	/// <summary>The codes of the languages that the resources hold data for.</summary>
	public static string[] GetLanguages()
	{
		List<string> languages = new List<string>();
		foreach (LanguageCode code in Enum.GetValues(typeof(LanguageCode)))
		{
			if (Index.ContainsKey(code))
			{
				languages.Add(code.ToString());
			}
		}
		return languages.ToArray();
	}

	/// <summary>Switches to the language with this code (e.g. "EN") and keeps the choice.</summary>
	public static void ApplyLanguage(string languageCode)
	{
		LoadLanguageData(LocalizationSettings.GetLanguageEnum(languageCode), true);
	}

	/// <summary>
	/// Switches to the language (English when it is INVALID or has no data), reads the language
	/// data afresh, keeps the choice in PlayerPrefs when remember, and raises onLanguageChanged.
	/// </summary>
	public static void LoadLanguageData(LanguageCode code, bool remember)
	{
		index = null;
		sheets.Clear();
		currentLanguage = Usable(code);
		if (remember)
		{
			PlayerPrefs.SetString(PrefsKey, currentLanguage.ToString());
		}
		if (onLanguageChanged != null)
		{
			onLanguageChanged();
		}
	}

	/// <summary>The entry in the first sheet (by title) that has the key, else the key itself.</summary>
	public static string Get(string key)
	{
		LanguageCode current = CurrentLanguage();
		foreach (string title in SheetTitles(current))
		{
			string value;
			if (Lookup(current, title, key, out value))
			{
				return value;
			}
		}
		return key;
	}

	/// <summary>The entry of the current language, else the key itself.</summary>
	public static string Get(string key, string sheet)
	{
		string value;
		return Lookup(CurrentLanguage(), sheet, key, out value) ? value : key;
	}

	public static bool HasKey(string key, string sheetTitle)
	{
		string ignored;
		return Lookup(CurrentLanguage(), sheetTitle, key, out ignored);
	}

	/// <summary>The English entry, else the key itself.</summary>
	public static string GetEnglishStringWithKey(string key, string sheetTitle)
	{
		string value;
		return Lookup(LanguageCode.EN, sheetTitle, key, out value) ? value : key;
	}

	/// <summary>
	/// The English text of a text in the current language: the English entry of the key whose
	/// current-language entry it is (in that sheet, or in any sheet), else the text itself.
	/// </summary>
	public static string GetEnglishStringWithLocalizedString(string localized, string sheetTitle = null)
	{
		if (string.IsNullOrEmpty(localized))
		{
			return localized;
		}
		LanguageCode current = CurrentLanguage();
		IEnumerable<string> titles = sheetTitle != null ? new[] { sheetTitle } : SheetTitles(current);
		foreach (string title in titles)
		{
			foreach (KeyValuePair<string, string> entry in Sheet(current, title))
			{
				string english;
				if (entry.Value == localized && Lookup(LanguageCode.EN, title, entry.Key, out english))
				{
					return english;
				}
			}
		}
		return localized;
	}

	/// <summary>The language code for the device's language; INVALID when there is none.</summary>
	public static LanguageCode LanguageNameToCode(SystemLanguage name)
	{
		switch (name.ToString())
		{
			case "Afrikaans": return LanguageCode.AF;
			case "Arabic": return LanguageCode.AR;
			case "Basque": return LanguageCode.EU;
			case "Belarusian": return LanguageCode.BE;
			case "Bulgarian": return LanguageCode.BG;
			case "Catalan": return LanguageCode.CA;
			case "Chinese": return LanguageCode.ZH;
			case "ChineseSimplified": return LanguageCode.ZH;
			case "ChineseTraditional": return LanguageCode.ZH_TW;
			case "Czech": return LanguageCode.CS;
			case "Danish": return LanguageCode.DA;
			case "Dutch": return LanguageCode.NL;
			case "English": return LanguageCode.EN;
			case "Estonian": return LanguageCode.ET;
			case "Faroese": return LanguageCode.FO;
			case "Finnish": return LanguageCode.FI;
			case "French": return LanguageCode.FR;
			case "German": return LanguageCode.DE;
			case "Greek": return LanguageCode.EL;
			case "Hebrew": return LanguageCode.HE;
			case "Hungarian": return LanguageCode.HU;
			case "Hugarian": return LanguageCode.HU;
			case "Icelandic": return LanguageCode.IS;
			case "Indonesian": return LanguageCode.ID;
			case "Italian": return LanguageCode.IT;
			case "Japanese": return LanguageCode.JA;
			case "Korean": return LanguageCode.KO;
			case "Latvian": return LanguageCode.LV;
			case "Lithuanian": return LanguageCode.LT;
			case "Norwegian": return LanguageCode.NO;
			case "Polish": return LanguageCode.PL;
			case "Portuguese": return LanguageCode.PT;
			case "Romanian": return LanguageCode.RO;
			case "Russian": return LanguageCode.RU;
			case "SerboCroatian": return LanguageCode.HR;
			case "Slovak": return LanguageCode.SK;
			case "Slovenian": return LanguageCode.SL;
			case "Spanish": return LanguageCode.ES;
			case "Swedish": return LanguageCode.SV;
			case "Thai": return LanguageCode.TH;
			case "Turkish": return LanguageCode.TR;
			case "Ukrainian": return LanguageCode.UK;
			case "Vietnamese": return LanguageCode.VI;
		}
		return LanguageCode.INVALID;
	}

	/// <summary>The code itself when the resources hold data for it, else English.</summary>
	private static LanguageCode Usable(LanguageCode code)
	{
		return code != LanguageCode.INVALID && Index.ContainsKey(code) ? code : LanguageCode.EN;
	}

	private static IEnumerable<string> SheetTitles(LanguageCode code)
	{
		SortedDictionary<string, TextAsset> languageSheets;
		return Index.TryGetValue(code, out languageSheets) ? languageSheets.Keys : (IEnumerable<string>)new string[0];
	}

	private static bool Lookup(LanguageCode code, string sheetTitle, string key, out string value)
	{
		value = null;
		return key != null && sheetTitle != null && Sheet(code, sheetTitle).TryGetValue(key, out value);
	}

	private static Dictionary<string, string> Sheet(LanguageCode code, string sheetTitle)
	{
		Dictionary<string, Dictionary<string, string>> loaded;
		if (!sheets.TryGetValue(code, out loaded))
		{
			loaded = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
			sheets[code] = loaded;
		}
		Dictionary<string, string> sheet;
		if (!loaded.TryGetValue(sheetTitle, out sheet))
		{
			sheet = Load(code, sheetTitle) ?? new Dictionary<string, string>();
			loaded[sheetTitle] = sheet;
		}
		return sheet;
	}

	/// <summary>The entries of one language and sheet from the resources; null when there are none.</summary>
	private static Dictionary<string, string> Load(LanguageCode code, string sheetTitle)
	{
		SortedDictionary<string, TextAsset> languageSheets;
		TextAsset asset;
		if (!Index.TryGetValue(code, out languageSheets) || !languageSheets.TryGetValue(sheetTitle, out asset))
		{
			return null;
		}
		Dictionary<string, string> entries = new Dictionary<string, string>();
		try
		{
			foreach (XElement entry in XDocument.Parse(asset.text).Descendants("entry"))
			{
				XAttribute name = entry.Attribute("name");
				if (name != null)
				{
					entries[name.Value] = entry.Value.Trim();
				}
			}
		}
		catch (XmlException e)
		{
			Debug.LogError("Language data " + code + "_" + sheetTitle + " is no valid XML: " + e.Message);
		}
		return entries;
	}
}
