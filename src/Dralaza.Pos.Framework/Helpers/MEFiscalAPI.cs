/*
 * Wraps a remote fiscal service's HTTP API with four calls: log in with a secret key to get a
 * token, post a cash deposit, post a sale, and fetch a sale by invoice number. Each call uses a
 * built-in base URL when none is given, sends the token as a Bearer Authorization header, and
 * turns the status code into its return value. On a 401 a call logs in again through CardLogin and
 * retries once, but the fresh token is never handed back, so callers keep passing the old one. The
 * only shared state is writeLogs, which is passed to every RestAPI instance.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dralaza.Pos.Framework.Helpers;
using Tiny.RestClient;

namespace Dralaza.Pos.Framework.Helpers
{
    public class MEFiscalAPI
    {
        /// <summary>
        /// Passed unchanged to each RestAPI instance the methods create, one per request.
        /// </summary>
        public bool writeLogs { get; set; }

        /// <summary>
        /// Returns a new object on every call; nothing is cached between calls.
        /// </summary>
        public static MEFiscalAPI Instance(bool writeLogs)
        {
            return new MEFiscalAPI(writeLogs);
        }

        public MEFiscalAPI(bool writeLogs)
        {
            this.writeLogs = writeLogs;
        }

        /// <summary>
        /// Exchanges the secret key for a token: on 200 the "api_token" field of the JSON body is
        /// returned, and any other status gives null. It blocks on the request task through Result.
        /// </summary>
        public string CardLogin(string baseUrl, string secretKey)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                baseUrl = "https://mojafirma.me/api/v1";
            }

            var body = new
            {
                code = secretKey,
            };
            var response = RestAPI.Instance(writeLogs).Result(baseUrl: baseUrl, endPoint: "/card-login", method: "POST", body: body).Result;
            if (response.StatusCode == 200)
            {
                JObject res = JObject.Parse(response.Response.ToString());
                return (string)res["api_token"];
            }
            else return null;
        }

        /// <summary>
        /// Gives true on 200, including after a retry, false on 409, and null for any other status,
        /// including a retry that does not return 200.
        /// </summary>
        public bool? DepositCASH(string baseUrl, string secretKey, string api_key, double cash)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                baseUrl = "https://mojafirma.me/api/v1";
            }

            // With an empty key a login runs first, so a caller can pass null and get a new token
            // on every call.
            if (string.IsNullOrWhiteSpace(api_key))
            {
                api_key = CardLogin(baseUrl, secretKey);
            }

            var body = new
            {
                amount = cash,
                reverse = false,
            };
            var header = new List<Tuple<string, string>>();
            header.Add(new Tuple<string, string>("Authorization", $"Bearer {api_key}"));
            var response = RestAPI.Instance(writeLogs).Result(baseUrl: baseUrl, endPoint: "/cash", method: "POST", body: body, headers: header).Result;

            if (response.StatusCode == 200)
            {
                return true;
            }
            else if (response.StatusCode == 409)
            {
                return false;
            }
            else if (response.StatusCode == 401)
            {
                // A new header list is built with a fresh login and the same body is posted once
                // more; a second failure falls through to null.
                header = new List<Tuple<string, string>>();
                header.Add(new Tuple<string, string>("Authorization", $"Bearer {CardLogin(baseUrl, secretKey)}"));
                response = RestAPI.Instance(writeLogs).Result(baseUrl: baseUrl, endPoint: "/cash", method: "POST", body: body, headers: header).Result;

                if (response.StatusCode == 200)
                {
                    return true;
                }
            }

            return null;
        }

        /// <summary>
        /// Posts the caller's body as is and returns the parsed JSON on 200, null on 409 or on a
        /// failed retry, and throws on 412.
        /// </summary>
        public object Sell(string baseUrl, string secretKey, string api_key, object body)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                baseUrl = "https://mojafirma.me/api/v1";
            }

            if (string.IsNullOrWhiteSpace(api_key))
            {
                api_key = CardLogin(baseUrl, secretKey);
            }

            var header = new List<Tuple<string, string>>();
            header.Add(new Tuple<string, string>("Authorization", $"Bearer {api_key}"));

            var response = RestAPI.Instance(writeLogs).Result(baseUrl: baseUrl, endPoint: "/sell", method: "POST", body: body, headers: header).Result;
            if (response.StatusCode == 200)
            {
                JObject res = JObject.Parse(response.Response.ToString());
                return res;
            }
            else if (response.StatusCode == 409)
            {
                return null;
            }
            else if (response.StatusCode == 412)
            {
                // 412 is the only status in this class that raises an exception instead of
                // returning a value.
                throw new Exception("Desposit CASH First!");
            }
            else if (response.StatusCode == 401)
            {
                header = new List<Tuple<string, string>>();
                header.Add(new Tuple<string, string>("Authorization", $"Bearer {CardLogin(baseUrl, secretKey)}"));
                response = RestAPI.Instance(writeLogs).Result(baseUrl: baseUrl, endPoint: "/sell", method: "POST", body: body, headers: header).Result;
                if (response.StatusCode == 200)
                {
                    JObject res = JObject.Parse(response.Response.ToString());
                    return res;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike DepositCASH and Sell, an empty api_key does not trigger a login up front; only a
        /// 401 response leads to CardLogin and a single retry.
        /// </summary>
        public async System.Threading.Tasks.Task<JObject> Check(string baseUrl, string secretKey, string api_key, string invoiceNumber)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                baseUrl = "https://mojafirma.me/api/v1";
            }

            var header = new List<Tuple<string, string>>();
            header.Add(new Tuple<string, string>("Authorization", $"Bearer {api_key}"));

            var response = await RestAPI.Instance(writeLogs).Result(baseUrl: baseUrl, endPoint: $"/sell/{invoiceNumber}", method: "GET", headers: header);
            if (response.StatusCode == 200)
            {
                return JObject.Parse(response.Response.ToString());
            }
            else if (response.StatusCode == 409)
            {
                // 409 and any other unhandled status both end in null, so callers cannot tell them
                // apart.
                return null;
            }
            else if (response.StatusCode == 401)
            {
                header = new List<Tuple<string, string>>();
                header.Add(new Tuple<string, string>("Authorization", $"Bearer {CardLogin(baseUrl, secretKey)}"));
                response = await RestAPI.Instance(writeLogs).Result(baseUrl: baseUrl, endPoint: $"/sell/{invoiceNumber}", method: "GET", headers: header);
                if (response.StatusCode == 200)
                {
                    return JObject.Parse(response.Response.ToString());
                }
            }

            return null;
        }
    }
}
