using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace IxvaBex.Utilities
{
	/// <summary>
	/// Encrypt and Decrypt must derive the key and IV identically. Any change to one must be
	/// mirrored in the other.
	/// </summary>
	static class EncryptionTools
	{
        private static string m_szEncryptionPassword = "ENCRYPTION_PASSWORD_PLACEHOLDER";
        private static string m_szSalt = "SALT_PLACEHOLDER";

        public static string  Encrypt(string input)
        {
            string plainText = input;

			// convert string to byte array
			byte[] plainTextAsBytes = Encoding.UTF8.GetBytes(plainText);
			
            // setup salt 
            byte[] saltAsBytes;
            saltAsBytes = Encoding.UTF8.GetBytes(m_szSalt);

			// Setup key and init vector at their MAX length
			AesManaged aes = new AesManaged();
			// AES allows only a 128-bit block, and the maximum key is 256 bits, giving 32 key
			// bytes and 16 IV bytes.
			aes.BlockSize = aes.LegalBlockSizes[0].MaxSize;                                
			aes.KeySize = aes.LegalKeySizes[0].MaxSize;
			
			// The salt must be at least 8 bytes, or this constructor throws.
			Rfc2898DeriveBytes passwordBytes = new Rfc2898DeriveBytes(m_szEncryptionPassword, saltAsBytes);

			aes.Key = passwordBytes.GetBytes((int)aes.KeySize / 8);
			// The IV is taken from the same derived stream right after the key, so the Key-then-IV
			// order must match in Decrypt.
			aes.IV = passwordBytes.GetBytes((int)aes.BlockSize / 8);
			
			ICryptoTransform transform = aes.CreateEncryptor();

			// Write the encrypted data to a memory stream.
            MemoryStream ms = new MemoryStream();
			CryptoStream encryptedStream = new CryptoStream(ms, transform, CryptoStreamMode.Write);

			// encrypts the data returning it to the memory stream
			encryptedStream.Write(plainTextAsBytes,0,plainTextAsBytes.Length);
			encryptedStream.Flush();
			// Close writes the final padded block. Under the default PKCS7 padding, 5 input bytes
			// become 16 and 16 become 32.
			encryptedStream.Close();						
			byte[] cypherTextAsBytes = ms.ToArray();

			// cypher text is in the form of bytes - base64 encode these bytes
			string cypherTextAsBase64_WVERSIONS = Convert.ToBase64String(cypherTextAsBytes);
            return cypherTextAsBase64_WVERSIONS;
        }

        public static string  Decrypt(string base64Input)
        {
            // get bytes from base64
			byte[] cypherTextAsBytes = Convert.FromBase64String(base64Input);
			
            // setup salt 
            byte[] saltAsBytes;
            saltAsBytes = Encoding.UTF8.GetBytes(m_szSalt);

			// ensure key and ivect arrays are of the MAX size
			AesManaged aes = new AesManaged();
			
            aes.BlockSize = aes.LegalBlockSizes[0].MaxSize;                                
            
            aes.KeySize = aes.LegalKeySizes[0].MaxSize;

			Rfc2898DeriveBytes passwordBytes = new Rfc2898DeriveBytes(m_szEncryptionPassword, saltAsBytes);

			aes.Key = passwordBytes.GetBytes((int)aes.KeySize / 8);
			aes.IV = passwordBytes.GetBytes((int)aes.BlockSize / 8);

			ICryptoTransform transform = aes.CreateDecryptor();
			
            // Decrypted data is written to a memory stream.
            MemoryStream ms = new MemoryStream();

			CryptoStream decryptedStream = new CryptoStream(ms, transform, CryptoStreamMode.Write);
			 
            // decrypts data from cypher text to memory stream
            decryptedStream.Write(cypherTextAsBytes,0,cypherTextAsBytes.Length);
			
            decryptedStream.Flush();
			// Close strips the padding. A wrong key or corrupt data throws CryptographicException
			// here.
			decryptedStream.Close();	

			// get decrypted data from the memory stream
			byte[] plainTextAsBytes = ms.ToArray();
			
            // string will be non null as originaly string converted to bytes	
			string plainText = Encoding.UTF8.GetString(plainTextAsBytes, 0, plainTextAsBytes.Length);
			
            return plainText;
            
        }
	}
}
