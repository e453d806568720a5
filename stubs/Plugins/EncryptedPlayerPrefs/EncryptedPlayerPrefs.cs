// Stand-in for the EncryptedPlayerPrefs community script: values are kept in the engine's
// PlayerPrefs, each with a checksum (MD5 of type, value and salt) beside it; a value whose
// checksum does not match (changed outside this class) reads as missing.
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class EncryptedPlayerPrefs
{
	private const string CheckSuffix = "_encryption_check";
	private const string Salt = "stand-in.prefs.salt";

	private static string Md5(string text)
	{
		byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(text));
		StringBuilder sb = new StringBuilder(hash.Length * 2);
		foreach (byte b in hash)
		{
			sb.Append(b.ToString("x2"));
		}
		return sb.ToString();
	}

	private static string Check(string key, string value)
	{
		return Md5("string_" + Salt + "_" + key + "_" + value);
	}

	public static bool HasKey(string key)
	{
		return PlayerPrefs.HasKey(key) && PlayerPrefs.HasKey(key + CheckSuffix);
	}

	public static void SetString(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
		PlayerPrefs.SetString(key + CheckSuffix, Check(key, value));
	}

	/// <summary>The stored value, or defaultValue when missing or its checksum fails.</summary>
	public static string GetString(string key, string defaultValue = "")
	{
		if (!HasKey(key))
		{
			return defaultValue;
		}
		string value = PlayerPrefs.GetString(key);
		if (PlayerPrefs.GetString(key + CheckSuffix) != Check(key, value))
		{
			return defaultValue;
		}
		return value;
	}

	public static void DeleteKey(string key)
	{
		PlayerPrefs.DeleteKey(key);
		PlayerPrefs.DeleteKey(key + CheckSuffix);
	}

	public static void DeleteAll()
	{
		PlayerPrefs.DeleteAll();
	}

	public static void Save()
	{
		PlayerPrefs.Save();
	}
}
