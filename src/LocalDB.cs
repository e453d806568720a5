/*
 * Wraps EncryptedPlayerPrefs as a simple key-value store and decrypts Base64 strings with a fixed
 * key. Only SaveString calls Save explicitly.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class LocalDB
{
	public static bool HasKey(string key)
	{
		return EncryptedPlayerPrefs.HasKey(key);
	}

	public static void SaveString(string key, string value)
	{
		EncryptedPlayerPrefs.SetString(key, value);
		EncryptedPlayerPrefs.Save();
	}

	public static string LoadString(string key)
	{
		string result = EncryptedPlayerPrefs.GetString(key);
		return result;
	}

	public static void DeleteKey(string key)
	{
		EncryptedPlayerPrefs.DeleteKey(key);
	}

	public static void DeleteAll()
	{
		// The two DDSDK_ entries are read before the wipe and written back after it, so they are
		// present afterwards, as "A" and "B" if they were unset.
		string @string = PlayerPrefs.GetString("DDSDK_EVENT_IN_FILE", "A");
		string string2 = PlayerPrefs.GetString("DDSDK_EVENT_OUT_FILE", "B");
		EncryptedPlayerPrefs.DeleteAll();
		PlayerPrefs.SetString("DDSDK_EVENT_IN_FILE", @string);
		PlayerPrefs.SetString("DDSDK_EVENT_OUT_FILE", string2);
	}

	public static string Decrypt(string encrypted)
	{
		// Both decrypt methods use Rijndael in ECB mode with PKCS7 padding and the UTF-8 bytes of
		// a fixed string as key; input that is not Base64 makes Convert throw.
		byte[] bytes = Encoding.UTF8.GetBytes("REPLACE_WITH_32_CHAR_SECRET_KEY_");
		byte[] array = Convert.FromBase64String(encrypted);
		RijndaelManaged rijndaelManaged = new RijndaelManaged();
		rijndaelManaged.Key=(bytes);
		rijndaelManaged.Mode = CipherMode.ECB;
		rijndaelManaged.Padding = PaddingMode.PKCS7;
		ICryptoTransform cryptoTransform = rijndaelManaged.CreateDecryptor();
		byte[] bytes2 = cryptoTransform.TransformFinalBlock(array, 0, array.Length);
		return Encoding.UTF8.GetString(bytes2);
	}

	public static byte[] DecryptToByte(string encrypted)
	{
		// Same as Decrypt, but returns the raw bytes without UTF-8 decoding.
		byte[] bytes = Encoding.UTF8.GetBytes("REPLACE_WITH_32_CHAR_SECRET_KEY_");
		byte[] array = Convert.FromBase64String(encrypted);
		RijndaelManaged rijndaelManaged = new RijndaelManaged();
		rijndaelManaged.Key=(bytes);
		rijndaelManaged.Mode = CipherMode.ECB;
		rijndaelManaged.Padding = PaddingMode.PKCS7;
		ICryptoTransform cryptoTransform = rijndaelManaged.CreateDecryptor();
		return cryptoTransform.TransformFinalBlock(array, 0, array.Length);
	}
}
