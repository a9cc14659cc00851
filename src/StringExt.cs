/*
 * String extensions that pull numbers out of loose text and check a signed text block with a
 * salted MD5 hash. The number parsers keep every digit, ignore other characters, and honor a minus
 * only when it comes before the first digit. VerifySignature builds the hashed text and compares
 * it with the signature line, using Md5Sum for the lowercase hex form.
 */
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class StringExt
{
	/// <summary>
	/// E.g. "a-1b2" gives -12, "12-3" gives 123, and a string with no digits gives 0 because sign
	/// stays 0. Overflow wraps silently in an unchecked context.
	/// </summary>
	public static long ToLong(this string value)
	{
		long result = 0;
		long sign = 0;
		for (int i = 0; i < value.Length; ++i)
		{
			if (value[i] == '-' && sign == 0)
				sign = -1; // Remember Sign Only First time
			else if (value[i] >= '0' && value[i] <= '9')
			{
				result = (10 * result) + (value[i] - '0');
				if (sign == 0)
					sign = 1; // Алсо Remeber No Sign
			}
		}

		return (result * sign);
	}

	/// <summary>
	/// Same rules as ToLong on an int, so about ten or more digits can wrap.
	/// </summary>
	public static int ToInt(this string value)
	{
		int result = 0;
		int sign = 0;
		for (int i = 0; i < value.Length; ++i)
		{
			if (value[i] == '-' && sign == 0)
				sign = -1; // Remember Sign Only First time
			else if (value[i] >= '0' && value[i] <= '9')
			{
				result = (10 * result) + (value[i] - '0');
				if (sign == 0)
					sign = 1; // Алсо Remeber No Sign
			}
		}

		return (result * sign);
	}

	/// <summary>
	/// Keeps the low 8 bits of ToInt: "300" gives 44 and "-1" gives 255.
	/// </summary>
	public static byte ToByte(this string value)
	{
		return (byte)ToInt(value);
	}
	
	/// <summary>
	/// The first '.' or ',' starts the fraction and later ones are ignored, so "3,5" gives 3.5 and
	/// "1.2.3" gives 1.23.
	/// </summary>
	public static float ToFloat(this string value)
	{
		int power10 = 0;
		float result = 0;
		int sign = 0;
		for (int i = 0; i < value.Length; ++i)
		{
			if (value[i] == '-' && sign == 0)
				sign = -1; // Remember Sign Only First time
			else if (value[i] == ',' || value[i] == '.')
			{
				if (power10 == 0)
					power10 = 10; // Float Part
			}
			else if (value[i] >= '0' && value[i] <= '9')
			{
				if (power10 > 0)
				{
					result += (float)(value[i] - '0') / power10;
					power10 *= 10;
				}
				else
					result = (10 * result) + (value[i] - '0');

				if (sign == 0)
					sign = 1; // Алсо Remeber No Sign
			}
		}

		return (result * sign);
	}

	public static Vector2 ToVector2(this string value)
	{
		Vector2 result = Vector2.zero;
		// Splitting on ',' means a comma cannot be a decimal mark here: "1.5,2" gives (1.5, 2) but
		// "1,5,2" gives (1, 5). Missing parts stay 0.
		string[] subValues = value.Split(new char[] {','});
		if(subValues.Length > 0)
			result.x = ToFloat(subValues[0]);
		if(subValues.Length > 1)
			result.y = ToFloat(subValues[1]);
		return result;
	}

	/// <summary>
	/// Returns the matching hash, or null for empty input, no signature line or a mismatch. The
	/// last line starting with the tag supplies the signature as its second token, and lines
	/// starting with '#' are skipped. The remaining lines are joined untrimmed with no line breaks,
	/// then a fixed salt is added on both ends before hashing.
	/// </summary>
	public static string VerifySignature(this string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return null;
		}
 
		string signature_tag = "timestamp";
		string signature = null;
		string encodedText = string.Empty;
 
		string[] lines = text.Split(new string[] {"\r", "\n"}, System.StringSplitOptions.RemoveEmptyEntries);
		for (int lineIndex = 0; lineIndex < lines.Length; ++lineIndex)
		{
			string line = lines[lineIndex].Trim();
			if (line.StartsWith(signature_tag))
			{
				string[] currentLine = line.Split(new string[] { "\t", " " }, System.StringSplitOptions.RemoveEmptyEntries);
				if (currentLine.Length > 1)
				{
					signature = currentLine[1];
				}
			}
			else
			{
				if(line.StartsWith("#"))
				{
					continue;
				}
				else
					encodedText += lines[lineIndex];
			}
		}
 
		if (signature == null)
		{
			return null;
		}
			
		string salt = "ralnolor.com";
		encodedText = salt + encodedText + salt ;

		string verifySignature = Md5Sum(encodedText);

		if (signature == verifySignature)
		{

			return verifySignature;
			
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Hex digits are lowercase and each byte is padded to two, so byte 10 becomes "0a" and the
	/// result is always 32 characters.
	/// </summary>
	public static string Md5Sum(this string strToEncrypt)
	{
		UTF8Encoding ue = new UTF8Encoding();
		byte[] bytes = ue.GetBytes(strToEncrypt);
 
		// hash bytes
		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		byte[] hashBytes = md5.ComputeHash(bytes);
 
		// Convert the hash bytes to a string (base 16)
		string hashString = "";
 
		for (int i = 0; i < hashBytes.Length; i++)
		{
			hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
		}
 
		return hashString.PadLeft(32, '0');
	}
}
