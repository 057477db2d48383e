/*
 * Returns the MD5 of a string's UTF-8 bytes as 32 lowercase hex characters; each byte is padded to
 * two digits, so 0x0A becomes "0a". The save code uses it to derive file names and keys.
 */
using System;
using System.Text;
using System.Security.Cryptography;

public class HashUtils {
	protected static MD5 md5;
	
	public static string GetHash(string str) {
		UTF8Encoding encoder = new UTF8Encoding();
		Byte[] originalBytes = encoder.GetBytes(str);
		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		Byte[] encodedBytes = md5.ComputeHash(originalBytes);
 
		string hash = String.Empty;
		for (int i = 0; i < encodedBytes.Length; i++) {
			hash+=Convert.ToString(encodedBytes[i],16).PadLeft(2,'0');
		}
		return hash.PadLeft(32,'0');
	}
}
