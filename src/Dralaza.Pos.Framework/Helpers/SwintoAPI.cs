/*
 * Wraps a payment service's HTTP API: fetches an OAuth client-credentials token, creates QR
 * payment requests and reads transaction details. The client secret arrives encrypted and is
 * decrypted in the constructor with AES under the shared key. Each API call first calls auth() if
 * no token is held yet, then sends that token as the Authorization header. Each call returns a
 * (token, response) pair so the caller can keep the token and pass it into a later Instance call,
 * skipping a fresh login.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;

namespace Dralaza.Pos.Framework.Helpers
{
    public class SwintoAPI
    {
        /// <summary>
        /// Its UTF-8 bytes form the AES key in both encrypt and decrypt, so its byte length must be
        /// 16, 24 or 32 or Aes rejects it.
        /// </summary>
        private string key = "REPLACE_WITH_32_CHAR_SECRET_KEY_";

        private protected string clientId { get; set; }
        private protected string clientSecret { get; set; }
        private protected string baseUrl { get; set; }
        private protected string authBaseUrl { get; set; }
        private protected string mainCashId { get; set; }
        private protected string token { get; set; }
        /// <summary>
        /// macId becomes clientId and spotId becomes mainCashId; a passed token is reused and
        /// auth() is skipped.
        /// </summary>
        public static SwintoAPI Instance(string macId, string macKey, string baseUrl, string authBasehUrl, string spotId = null, string token = null)
        {
            return new SwintoAPI(macId, macKey, baseUrl, authBasehUrl, spotId, token);
        }

        private SwintoAPI(string clientId, string clientSecret, string baseUrl, string authBaseUrl, string mainCashId, string token)
        {
            // A blank secret is stored as null rather than decrypted.
            this.clientSecret = string.IsNullOrWhiteSpace(clientSecret) ? null : decrypt(clientSecret);
            this.clientId = clientId;
            this.baseUrl = baseUrl;
            this.mainCashId = mainCashId;
            this.token = token;
            this.authBaseUrl = authBaseUrl;
        }

        private SwintoAPI()
        {

        }

        /// <summary>
        /// Leaves every field null, so of the shown members only encrypt works on such an instance.
        /// </summary>
        public static SwintoAPI Instance()
        {
            return new SwintoAPI();
        }

        /// <summary>
        /// Expects Base64 of a 16-byte IV followed by ciphertext, the layout encrypt produces.
        /// Input under 16 bytes gives a negative array length and throws, as does a wrong key
        /// through the padding check.
        /// </summary>
        private string decrypt(string encrypted)
        {
            var encryptedAsBytes = Convert.FromBase64String(encrypted);
            var iv = new byte[16];
            var body = new byte[encryptedAsBytes.Length - iv.Length];
            Buffer.BlockCopy(encryptedAsBytes, 0, iv, 0, iv.Length);
            Buffer.BlockCopy(encryptedAsBytes, iv.Length, body, 0, body.Length);

            var bkey = Encoding.UTF8.GetBytes(key);
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(bkey, iv))
            {
                string value = string.Empty;
                using (var ms = new MemoryStream(body))
                    using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                        using (var sr = new StreamReader(cs))
                            value = sr.ReadToEnd();

                return value;
            }
        }

        public string encrypt(string text)
        {
            var bkey = Encoding.UTF8.GetBytes(key);
            // Aes.Create generates a random IV, so encrypting the same text twice gives different
            // output.
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(bkey, aes.IV))
            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                using (var sw = new StreamWriter(cs))
                    sw.Write(text);

                // Read only after the writer is disposed above, which flushes the final padded
                // block into ms.
                var iv = aes.IV;

                var ba = ms.ToArray();
                var combined = new byte[iv.Length + ba.Length];
                Buffer.BlockCopy(iv, 0, combined, 0, iv.Length);
                Buffer.BlockCopy(ba, 0, combined, iv.Length, ba.Length);

                return Convert.ToBase64String(combined);
            }
        }

        /// <summary>
        /// Returns (token, response JSON) when the service answers 201, otherwise (token, null).
        /// </summary>
        public Tuple<string, string> createPaymenRequest(string orderCode, Guid salesOrderId, double totalPrice, List<Tuple<string, double, double, double, Guid>> items)
        {
            if (string.IsNullOrWhiteSpace(token)) auth();
            string relativeUrl = "/payment/qr";
            // Convert.ToInt32 rounds half to even, so 12.345 gives 1234.5 and then 1234 cents.
            int amountInCents = Convert.ToInt32(totalPrice * 100);

            if (items == null) items = new List<Tuple<string, double, double, double, Guid>>();
            dynamic body = new
            {
                amount = amountInCents,
                currencyCode = "EUR",
                clientRequestDatetimeUnix = DateTimeOffset.Now.ToUnixTimeMilliseconds(),
                items = items.Select(it => new
                {
                    gtin = it.Item1,
                    productId = it.Item5.ToString(),
                    sendingReason = "MERCHANT_PAYMENT",
                    category = "RESTAURANT",
                    priceInCents = Convert.ToInt32((it.Item2 % 1 == 0 ? it.Item3 * 100 : it.Item2 * it.Item3 * 100) * (1 - it.Item4))
                }).ToArray(),
                notifications = new List<string>() { $"DRALAZA Order Nr. {orderCode}", salesOrderId.ToString() },
            };
            string method = "POST";

            if (body != null) body = JsonConvert.SerializeObject(body);

            // The token goes in without any scheme prefix.
            List<Tuple<string, string>> headers = new List<Tuple<string, string>>() { new Tuple<string, string>("Authorization", token) };

            dynamic r = RestAPI.Instance(false).Result(baseUrl, relativeUrl, method, body, headers, false, true, true).Result;

            if (r.StatusCode == 201)
            {
                var json = JObject.Parse(r.Response.ToString());
                return new Tuple<string, string>(token, r.Response.ToString());

            }
            return new Tuple<string, string>(token, null);
        }

        public Tuple<string, string> getTransactionDetails(string transactionKey)
        {
            if (string.IsNullOrWhiteSpace(token)) auth();
            // transactionKey is inserted into the path as-is, without escaping.
            string relativeUrl = $"/transaction/{transactionKey}";
            dynamic body = null;
            string method = "GET";

            List<Tuple<string, string>> headers = new List<Tuple<string, string>>() { new Tuple<string, string>("Authorization", token) };

            dynamic r = RestAPI.Instance(false).Result(baseUrl, relativeUrl, method, body, headers, true, true).Result;

            if (r.StatusCode == 200)
            {
                return new Tuple<string, string>(token, r.Response.ToString());
            }
            return new Tuple<string, string>(token, null);
        }

        /// <summary>
        /// On 200 it stores access_token in the token field and returns the raw response; on any
        /// other status token keeps its old value, so callers go on with an empty Authorization
        /// header.
        /// </summary>
        private dynamic auth()
        {
            string relativeUrl = "/oauth/token";
            dynamic body = new
            {
                client_id = clientId,
                client_secret = clientSecret,
                audience = "swinto-merchant-api",
                grant_type = "client_credentials"
            };
            string method = "POST";

            if (body != null) body = JsonConvert.SerializeObject(body);

            List<Tuple<string, string>> headers = new List<Tuple<string, string>>();

            dynamic r = RestAPI.Instance(false).Result(authBaseUrl, relativeUrl, method, body, headers, true, true).Result;

            if (r.StatusCode == 200)
            {
                token = JsonConvert.DeserializeObject(r.Response).access_token;
                return r.Response;
            }
            return null;
        }
    }
}
