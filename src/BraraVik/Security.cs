/*
 * Computes the SHA-1 of text encoded as UTF-8 and returns it as 40 lowercase hexadecimal
 * characters, two per hash byte.
 */
using System.Security.Cryptography;
using System.Text;

namespace BraraVik
{
    /// <summary>
    /// 安全
    /// </summary>
    public static class Security
    {
        /// <summary>
        /// 加密
        /// </summary>
        public static class Cryptography
        {
            /// <summary>
            /// UTF-8文本的SHA1（十六进制）
            /// </summary>
            public static string GetSHA1String(string str)
            {
                using (var sha1 = SHA1.Create())
                {
                    var sb = new StringBuilder();
                    foreach (var b in sha1.ComputeHash(Encoding.UTF8.GetBytes(str)))
                    {
                        // "x2" pads each byte to two digits, so byte 10 becomes "0a" and the
                        // length stays fixed.
                        sb.Append(b.ToString("x2"));
                    }
                    return sb.ToString();
                }
            }
        }
    }
}
