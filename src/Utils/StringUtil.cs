/*
 * Converts strings to URL-safe Base64, encrypts and decrypts them with TripleDES in CBC mode with
 * PKCS7 padding, and splits URL query strings into key/value maps. The encrypt and decrypt methods
 * mirror each other. Both sides must use the same key bytes, mode, padding and fixed IV. The
 * decrypt side first undoes the '-' and '_' substitution that the encrypt side applied.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// 文字列に対する様々な便利メソッドが集められたユーティリティ
    /// </summary>
    public class StringUtil
    {
        // 暗号化キー
        public static readonly string MCRYPT_KEY = "ZZZZZZZZ"; //8文字

        /// <summary>
        /// 文字列を渡すとBase64変換してURLセーフな文字列に変換して返す
        /// </summary>
        public static string ToBase64Strubg(string unEncryptStr)
        {
            byte[] data = Encoding.UTF8.GetBytes(unEncryptStr);
            // Swaps '+' for '-' and '/' for '_' but keeps the '=' padding; for example, "a"
            // encodes to "YQ==" unchanged.
            return Convert.ToBase64String(data).Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// 暗号化
        /// TripleDES/CBC/PKCS7Padding
        /// </summary>
        /// <returns>Base64エンコードの暗号化済み文字列を返す</returns>
        /// <param name="toEncryptStr">Encrypt string.</param>
        /// <param name="providerKey">Provider key.</param>
        public static string Base64EncryptString(string toEncryptStr, string providerKey)
        {
            byte[] data = Encoding.UTF8.GetBytes(toEncryptStr);

            // 暗号化プロバイダ
            TripleDESCryptoServiceProvider provider = new TripleDESCryptoServiceProvider();
            // The key is the UTF-8 bytes of providerKey, so its byte count, not its character
            // count, must be a valid TripleDES key size, or this setter throws.
            provider.Key = Encoding.UTF8.GetBytes(providerKey);
            provider.Mode = CipherMode.CBC;
            provider.Padding = PaddingMode.PKCS7;
            // An 8-byte IV matches TripleDES's 64-bit block. The decrypt method sets the same IV,
            // which it needs to recover the first block correctly.
            provider.IV = new byte[8];

            ICryptoTransform encryptor = provider.CreateEncryptor();
            // 暗号化の実行
            byte[] res = encryptor.TransformFinalBlock(data, 0, data.Length);

            // Clears the provider's key material once the single transform is done.
            provider.Clear();
            // +,/を置き換えてUrlを使う際に問題が出にくくする
            string encryptString = Convert.ToBase64String(res).Replace('+','-').Replace('/','_');

            return encryptString;
        }

        /// <summary>
        /// 復号
        /// </summary>
        /// <returns>復号した文字列を返す</returns>
        /// <param name="toDecryptStr">Decrypt string.</param>
        /// <param name="providerKey">Provider key.</param>
        public static string Base64DecryptString(string toDecryptStr, string providerKey)
        {
            // +,/に戻さないとconvertで失敗する
            string toDecrypt = toDecryptStr.Replace('-', '+').Replace('_', '/');
            // Throws FormatException if the restored text is not valid Base64.
            byte[] data = Convert.FromBase64String(toDecrypt);

            // 復号プロバイダの生成
            TripleDESCryptoServiceProvider provider = new TripleDESCryptoServiceProvider();
            provider.Key = Encoding.UTF8.GetBytes(providerKey);
            provider.Mode = CipherMode.CBC;
            provider.Padding = PaddingMode.PKCS7;
            provider.IV = new byte[8];

            ICryptoTransform decryptor = provider.CreateDecryptor();
            // 復号の実行
            byte[] res = decryptor.TransformFinalBlock(data, 0, data.Length);
            provider.Clear();

            return Encoding.UTF8.GetString(res);
        }

        /// <summary>
        /// 文字列queryをクエリパラメータを示す文字列として解析し、各キー/値の解析結果を格納したディクショナリを返す
        /// </summary>
        /// <returns>解析したkey valueのDictionary otherwise null</returns>
        /// <param name="value">解析する文字列</param>
        public static Dictionary<string, string> QueryParse(string value)
        {
            var query = value.IndexOf("?");

            if(query < 0)
            {
                Debug.Log("no query");
                // Returns null, not an empty map, when there is no '?'. A '?' with nothing after
                // it gives an empty map, because the single empty piece has no '='.
                return null;
            }

            // Everything after the first '?' is parsed. For "page?a=1&b=x=y&c", a maps to "1", b
            // maps to "x=y", and c is dropped.
            string paramString = value.Substring(query + 1);

            Dictionary<string, string> queryPr = new Dictionary<string, string>();

            //解析
            foreach(string q in paramString.Split('&'))
            {
                var k = q.Split(new char[]{'='}, 2);
                // '='のないものは飛ばし、同じキーは後の値で上書き
                if(k.Length > 1)
                {
                    // Keys and values are stored as written, without URL decoding.
                    queryPr[k[0]] = k[1]; //key, value
                }
            }

            return queryPr;
        }
    }
}
