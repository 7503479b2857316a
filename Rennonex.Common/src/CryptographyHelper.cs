/*
 * Hashes a string with MD5 after appending a salt: both are UTF-8 encoded, the input bytes come
 * first and the salt follows, and the digest is returned as lowercase hex without separators.
 */
using System.Text;

namespace Rennonex.Common
{
    public class CryptographyHelper
    {
        public static string ComputeMd5HashWithSalt(string input, string salt)
        {
            var btSalt = Encoding.UTF8.GetBytes(salt);
            return ComputeHash(input, new System.Security.Cryptography.MD5CryptoServiceProvider(), btSalt);
        }

        private static string ComputeHash(string input, System.Security.Cryptography.HashAlgorithm algorithm, byte[] salt)
        {
            var btInput = Encoding.UTF8.GetBytes(input);
            var btSaltInput = new byte[salt.Length + btInput.Length];
        
            btInput.CopyTo(btSaltInput, 0);

            salt.CopyTo(btSaltInput, btInput.Length);
            // BitConverter yields dash-separated pairs such as "9E-10", so removing the dashes
            // leaves 32 hex characters for MD5's 16-byte digest.
            return System.BitConverter.ToString(algorithm.ComputeHash(btSaltInput)).Replace("-", "").ToLowerInvariant();
        }

        
    }
}
