/*
 * Each character is XORed with the key character at the same position modulo the key length,
 * except that a character equal to its key character is kept as it is rather than becoming a null
 * character. Destlit applies this to its input, and DecryptKey applies it to the stored key with
 * the secondary key. An empty key makes Destlit return an empty string and makes DecryptKey do
 * nothing.
 */
using UnityEngine;

public static class Decrypt
{
	private static string encryptedKey = "";
	private static string secondaryKey = "";
	private static void Awake()
	{
		DecryptKey();
	}
	public static string Destlit(string decad)
	{
		return Destlit(decad, encryptedKey);
	}
	public static string Destlit(string decad, string cne)
	{
		if(cne == "")
		{
			return "";
		}
		string fin = "";
		for(int i = 0; i < decad.Length; i++)
		{
			if((int)(decad[i]) == (int)(cne[i % cne.Length]))
			{
				fin += "" + decad[i];
			}else
			{
				fin += ((char)(((int)decad[i]) ^ ((int)cne[i % cne.Length])));
			}
		}
		return fin;
	}
	public static void DecryptKey()
	{
		if(secondaryKey == "")
		{
			return;
		}
		string re = "";
		for(int i = 0; i < encryptedKey.Length; i++)
		{

			if((int)(encryptedKey[i]) == (int)(secondaryKey[i % secondaryKey.Length]))
			{
				re += encryptedKey[i];
			}else
			{
				re += ((char)(((int)encryptedKey[i]) ^ ((int)secondaryKey[i % secondaryKey.Length])));
			}
		}
		
		encryptedKey = re;
	}
}
