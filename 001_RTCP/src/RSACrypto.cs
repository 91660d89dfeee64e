/*
 * Encrypts, decrypts, signs and verifies UTF-8 strings with RSA keys in XML key format, using the
 * static key fields when no key argument is passed. Encode cuts the plaintext into blocks of the
 * key size in bytes minus 11, which is the PKCS#1 v1.5 padding overhead. It encrypts each block,
 * joins the ciphertext blocks and Base64-encodes the result. Decrypt reverses this by splitting
 * the decoded bytes into blocks of the full key size. Sign and VerSign use SHA-1 signatures over
 * the UTF-8 bytes. Each call creates and disposes its own provider, so calls share only the static
 * key fields.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RTCP
{
    /// <summary>
    /// RSA加密类
    /// </summary>
    public class RSACrypto
    {
        /// <summary>
        /// Default key for Decrypt, Sign and VerSign when their key argument is null or empty. It
        /// is read on every call, so assigning it changes the key used by later calls.
        /// </summary>
        public static string PrivateKey = "<RSAKeyValue>YOUR_RSA_PRIVATE_KEY_XML</RSAKeyValue>";

        /// <summary>
        /// Default key for Encode. It carries only the modulus and exponent, so a provider loaded
        /// from it can encrypt but cannot decrypt or sign.
        /// </summary>
        public static string PublicKey = "<RSAKeyValue><Modulus>2XgRUWUOEoSE00qubhmjAsh/5osYXNpAMYS2BUhVvnM5PeN8EMOeKnTvFPHvMTg9kBj2qIDEynNPdLz7l/G7TlKHl0E73cKyRSudFhr17SlNpg+BjKOKmOPWVaU79zEAQhP3tHVBA/vDeeib0RIe/yu5nXvcR4ZsdDIndVBs/Z8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// UTF-8 turns text into bytes in Encode and Sign, and turns bytes back into text in
        /// Decrypt, so text round-trips only through this pair.
        /// </summary>
        private static readonly Encoding Encoder = Encoding.UTF8;

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string Encode(string data, string xmlKey = null)
        {
            if (string.IsNullOrEmpty(xmlKey))
            {
                xmlKey = PublicKey;
            }
            using (RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider())
            {
                rsaProvider.FromXmlString(xmlKey);
                var buffer = Encoder.GetBytes(data);
                //求出密钥长度
                int bufferSize = (rsaProvider.KeySize / 8) - 11;
                // With a 1024-bit key the block limit is 128 - 11 = 117 bytes. A 117-byte input
                // becomes one 128-byte ciphertext, while a 200-byte input is encrypted as 117 and
                // 83 bytes, giving 256 bytes before Base64.
                if (buffer.Length <= bufferSize) return Convert.ToBase64String(rsaProvider.Encrypt(buffer, false));
                using (var ms = new MemoryStream(buffer))
                using (var outs = new MemoryStream())
                {
                    var buf = new byte[bufferSize];
                    // Every ciphertext block is exactly KeySize/8 bytes, whatever the plaintext
                    // block length, which is what lets Decrypt split the joined output back into
                    // blocks.
                    int readLen = ms.Read(buf, 0, bufferSize);
                    while (readLen > 0)
                    {
                        // Copies only the bytes just read, so the final short block does not carry
                        // leftover bytes from the previous read.
                        var bufArray = new byte[readLen];
                        Array.Copy(buf, 0, bufArray, 0, readLen);
                        var enBufArray = rsaProvider.Encrypt(bufArray, false);
                        outs.Write(enBufArray, 0, enBufArray.Length);
                        readLen = ms.Read(buf, 0, bufferSize);
                    }
                    return Convert.ToBase64String(outs.ToArray(), Base64FormattingOptions.None);
                }
            }
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string Decrypt(string data, string xmlPrivateKey = null)
        {
            if (string.IsNullOrEmpty(xmlPrivateKey))
            {
                xmlPrivateKey = PrivateKey;
            }
            using (RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider())
            {
                rsaProvider.FromXmlString(xmlPrivateKey);
                var buffer = Convert.FromBase64String(data);
                //求出密钥长度
                int bufferSize = rsaProvider.KeySize / 8;
                // Input of at most one key length is a single block. Longer input is taken as
                // consecutive full-size blocks as Encode writes them, so 256 bytes under a
                // 1024-bit key is two 128-byte blocks.
                if (buffer.Length <= bufferSize) return Encoder.GetString(rsaProvider.Decrypt(buffer, false));
                using (var ms = new MemoryStream(buffer))
                using (var outs = new MemoryStream())
                {
                    var buf = new byte[bufferSize];
                    int readLen = ms.Read(buf, 0, bufferSize);
                    while (readLen > 0)
                    {
                        var bufArray = new byte[readLen];
                        Array.Copy(buf, 0, bufArray, 0, readLen);
                        var deBufArray = rsaProvider.Decrypt(bufArray, false);
                        outs.Write(deBufArray, 0, deBufArray.Length);
                        readLen = ms.Read(buf, 0, bufferSize);
                    }
                    // Text is decoded only after all blocks are joined, so a multi-byte UTF-8
                    // character split across two plaintext blocks is rebuilt whole.
                    return Encoder.GetString(outs.ToArray());
                }
            }
        }

        /// <summary>
        /// 签名（私钥）
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string Sign(string data, string xmlPrivateKey = null)
        {
            if (string.IsNullOrEmpty(xmlPrivateKey))
            {
                xmlPrivateKey = PrivateKey;
            }
            using (RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider())
            {
                rsaProvider.FromXmlString(xmlPrivateKey);
                // Signs a SHA-1 hash of the UTF-8 bytes, and the Base64 of the signature is the
                // form VerSign expects for sign.
                var rgbHash = rsaProvider.SignData(Encoder.GetBytes(data), "SHA1");
                return Convert.ToBase64String(rgbHash);
            }
        }

        /// <summary>
        /// 验证签名
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool VerSign(string data, string sign, string xmlKey = null)
        {
            if (string.IsNullOrEmpty(xmlKey))
            {
                // With no key given, verification loads PrivateKey, whose public part is enough to
                // check a signature.
                xmlKey = PrivateKey;
            }
            using (RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider())
            {
                rsaProvider.FromXmlString(xmlKey);
                // A signature that does not match returns false, but a sign string that is not
                // valid Base64 throws while decoding.
                var ok = rsaProvider.VerifyData(Encoder.GetBytes(data), "SHA1", Convert.FromBase64String(sign));
                return ok;
            }
        }
    }
}
