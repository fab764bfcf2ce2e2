/*
 * Encrypts and decrypts strings with DES under one of the two fixed keys below. Text is UTF-8
 * encoded, transformed in a single TransformFinalBlock call and carried as Base64. Both directions
 * build the algorithm through NewDes, so the key and IV always match between them. Neither method
 * catches, so bad input surfaces as an exception to the caller.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CalvoRio.Helper
{
    /// <summary>
    /// DES加解密助手类(CBC, 向量同密钥, PKCS7, Base64)
    /// </summary>
    public class EncryptHelper
    {
        /// <summary>
        /// 本地保存密码的密钥
        /// </summary>
        public const string LOCAL_PASSWORD_DES_KEY = "CRlocal8";

        /// <summary>
        /// 发往云端的密码的密钥
        /// </summary>
        public const string CLOUD_PASSWORD_DES_KEY = "CRcloud8";

        public static string DesEncrypt(string str, string key)
        {
            using (DESCryptoServiceProvider des = NewDes(key))
            using (ICryptoTransform transform = des.CreateEncryptor())
            {
                byte[] input = Encoding.UTF8.GetBytes(str);
                return Convert.ToBase64String(transform.TransformFinalBlock(input, 0, input.Length));
            }
        }

        public static string DesDecrypt(string str, string key)
        {
            using (DESCryptoServiceProvider des = NewDes(key))
            using (ICryptoTransform transform = des.CreateDecryptor())
            {
                // Input that is not valid Base64 throws FormatException here, before any
                // decryption is attempted.
                byte[] input = Convert.FromBase64String(str);
                return Encoding.UTF8.GetString(transform.TransformFinalBlock(input, 0, input.Length));
            }
        }

        private static DESCryptoServiceProvider NewDes(string key)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            // DES takes an 8-byte key, so the key string must be exactly 8 ASCII characters, as
            // both constants are; any other length makes the Key and IV setters throw.
            des.Key = Encoding.ASCII.GetBytes(key);
            des.IV = Encoding.ASCII.GetBytes(key);
            return des;
        }
    }
}
