using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;


namespace DraleRen.Helpers
{
    /// <summary>
    /// This class takes a path to a file and creates MD5 hash string for this file.
    /// Used to verify the integrity
    /// </summary>
    public class MD5Checker
    {
        /// <summary>
        /// Returns the MD5 as 32 lowercase hex characters. Throws if the file can't be opened.
        /// Compare stored hashes in lowercase or ignoring case.
        /// </summary>
        public static string GetHash(string filePath)
        {
            var sb = new StringBuilder();

            using (MD5 md5 = MD5.Create())
            using (FileStream fileStream = File.OpenRead(filePath))
                foreach (byte b in md5.ComputeHash(fileStream))
                    sb.Append(b.ToString("x2").ToLower());

            return sb.ToString();
        }
    }
}
