using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace Controllers.DataControllers
{
    /// <summary>
    /// Hashes passwords into lowercase hex MD5 digests and checks input against a stored digest.
    /// </summary>
    public static class HASH_MD5
    {
        /// <summary>
        /// Input must not be null, because UTF8 GetBytes throws on a null string.
        /// </summary>
        public static string GetMd5Hash(string input)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                // Convert the input string to a byte array and compute the hash. 
                byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

                // Create a new Stringbuilder to collect the bytes 
                // and create a string.
                StringBuilder sBuilder = new StringBuilder();

                // Loop through each byte of the hashed data  
                // and format each one as a hexadecimal string. 
                for (int i = 0; i < data.Length; i++)
                {
                    // Format "x2" gives two lowercase hex digits per byte, so the 16-byte digest
                    // always becomes 32 characters.
                    sBuilder.Append(data[i].ToString("x2"));
                }

                // Return the hexadecimal string. 
                return sBuilder.ToString();
            }
        }


        // Verify a hash against a string. 
        internal static bool VerifyMd5Hash(string input, string hash)
        {
            // Hash the input. 
            string hashOfInput = GetMd5Hash(input);

            // Create a StringComparer an comare the hashes.
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;
            // The comparison ignores case, so a stored digest in uppercase hex still matches the
            // lowercase output; a null hash never matches.
            if (comparer.Compare(hashOfInput, hash) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
