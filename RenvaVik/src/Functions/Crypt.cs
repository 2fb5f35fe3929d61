/*
 * Encrypts text with TripleDES in ECB mode with PKCS7 padding, keyed by the MD5 hash of the key
 * string. Cipher bytes are stored one per char with codes 0 to 255, which DecryptText turns back
 * into bytes. The base64 pair wraps that string through UTF-8 so it can be stored as plain text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace RenvaVik.Functions
{
	/// <summary>
	/// Summary description for Crypt.
	/// </summary>
	public class Crypt
	{
		static public string CryptText(string tekst, string klucz)
		{
			// UTF-16 bytes: "ab" is 4 bytes, padded to one 8-byte block.
			Byte[] bufor = Encoding.Unicode.GetBytes(tekst);   
			Byte[] EncryptKey;  
			MD5CryptoServiceProvider MD5Hasher = new MD5CryptoServiceProvider();
			// MD5 yields 16 bytes, a valid TripleDES key length; characters outside ASCII in the
			// key become '?' first.
			EncryptKey = MD5Hasher.ComputeHash(Encoding.ASCII.GetBytes(klucz));   
			MD5Hasher.Clear();   
			TripleDESCryptoServiceProvider TDESAlgorithm = new  TripleDESCryptoServiceProvider();   
			TDESAlgorithm.Key=EncryptKey;   
			TDESAlgorithm.Mode = CipherMode.ECB;   
			TDESAlgorithm.Padding = PaddingMode.PKCS7;   
			ICryptoTransform Encryptor;   
			Encryptor = TDESAlgorithm.CreateEncryptor();   
			byte[] outputBuffer = Encryptor.TransformFinalBlock(bufor, 0, bufor.Length);   
			TDESAlgorithm.Clear();   
			string encrypted="";
			for (int i=0;i<outputBuffer.Length;i++)
			{
				// Each byte becomes the char with the same code, so the result length equals the
				// cipher length, a multiple of 8.
				encrypted=encrypted+(char)outputBuffer[i];
			}
			return encrypted;
		}
		static public string DecryptText(string tekst, string klucz)
		{
			try
			{
				// Keeps only the low byte of each char, undoing the mapping in CryptText.
				Byte[] bufor = new Byte[tekst.Length];
				for (int i=0;i<tekst.Length;i++)
				{
					bufor[i]=(byte)tekst[i];
				}
				// An empty string returns "" without decrypting.
				if (bufor.Length==0) 
					return "";

				Byte[] DecryptKey;   
				MD5CryptoServiceProvider MD5Hasher = new MD5CryptoServiceProvider();   
				DecryptKey = MD5Hasher.ComputeHash(Encoding.ASCII.GetBytes(klucz));   
				MD5Hasher.Clear();  
 
				TripleDESCryptoServiceProvider TDESAlgorithm = new  TripleDESCryptoServiceProvider();   
				TDESAlgorithm.Key=DecryptKey;   
				TDESAlgorithm.Mode = CipherMode.ECB;   
				TDESAlgorithm.Padding = PaddingMode.PKCS7;   
				ICryptoTransform Decryptor;   
				Decryptor = TDESAlgorithm.CreateDecryptor();   
				Byte[] OutputBuffer = Decryptor.TransformFinalBlock(bufor, 0, bufor.Length);   
				TDESAlgorithm.Clear();  
				return Encoding.Unicode.GetString(OutputBuffer);
			}
			catch {return null;}
		}
		static public string base64Encode(string data)
		{
			try
			{
				// The array is replaced by GetBytes' result.
				byte[] encData_byte = new byte[data.Length];
				encData_byte = System.Text.Encoding.UTF8.GetBytes(data);
				return Convert.ToBase64String(encData_byte);
			}
			catch(Exception e)
			{
				throw new Exception("Error in base64Encode" + e.Message);
			}
		}
		static public string base64Decode(string data)
		{
			try
			{
				System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
				System.Text.Decoder utf8Decode = encoder.GetDecoder();

				// Invalid base64 makes this return "" through the catch.
				byte[] todecode_byte = Convert.FromBase64String(data);
				int charCount = utf8Decode.GetCharCount(todecode_byte, 0, todecode_byte.Length);
				char[] decoded_char = new char[charCount];
				utf8Decode.GetChars(todecode_byte, 0, todecode_byte.Length, decoded_char, 0);
				return new String(decoded_char);
			}
			catch
			{
				return "";
			}
		}
		static public string CryptAndEncodebase64(string text, string key)
		{
			return base64Encode(CryptText(text,key));
		}
		static public string DecryptAndDecodebase64(string text, string key)
		{
			// An empty result from base64Decode, including a failed decode, comes back as "".
			return DecryptText(base64Decode(text),key);

		}
	}
}
