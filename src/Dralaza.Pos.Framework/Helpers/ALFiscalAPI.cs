/*
 * Wraps a remote fiscalization HTTP API for a point of sale: onboarding a device and user, opening
 * and closing the cash register balance, and creating, copying and cancelling invoices. Each
 * public method builds the same two headers, a Bearer token from the caller's key and a User-Agent
 * carrying the stored version, then sends a POST through RestAPI and blocks on its task's Result.
 * The instance holds only the logging flag and version string, both read on every call. CreateUser
 * chains two requests, feeding the device's fiscalTcrCode into the user request.
 */
using System.Net;
using System.Collections.Generic;
using System.Net.Http;
using System;
using Newtonsoft.Json.Linq;

namespace Dralaza.Pos.Framework.Helpers
{
    public class ALFiscalAPI
    {
        /// <summary>
        /// Forwarded to every RestAPI.Instance call made by this class.
        /// </summary>
        private bool writeLogs { get; set; }
        /// <summary>
        /// Appended to the User-Agent header, so a version of "1.2" is sent as "DRALAZA/1.2".
        /// </summary>
        string pos_version = "";


        public ALFiscalAPI(bool writeLogs, string pos_version)
        {
            this.writeLogs = writeLogs;
            this.pos_version = pos_version;
        }

        /// <summary>
        /// Takes version first and writeLogs second, the reverse of the constructor's order, and
        /// returns a new object on each call.
        /// </summary>
        public static ALFiscalAPI Instance(string version, bool writeLogs)
        {
            return new ALFiscalAPI(writeLogs, version);
        }

        /// <summary>
        /// Returns an anonymous object that always has status; on success it also carries token and
        /// fiscal_tcr_code, otherwise a message.
        /// </summary>
        public dynamic CreateUser(string employeeName, string APIdata, string baseUrl)
        {
            // APIdata is semicolon-separated: part 0 is the SDC id, part 1 the PIN and part 3 the
            // API key. Fewer than four parts throws IndexOutOfRangeException here.
            string[] arrAPIdata = APIdata.Split(';');
            string api_key = arrAPIdata[3];
            string sdcid = arrAPIdata[0];
            string sdcpin = arrAPIdata[1];
            // Months and days are not zero-padded, so the third month yields "-3-" rather than
            // "-03-" in expirationDate.
            var deviceBody = new
            {
                username = "Arka " + employeeName,
                expirationDate = DateTime.Now.Year + "-" + DateTime.Now.Month + "-" + DateTime.Now.Day,
                activationDate = (string)null,
                pin = sdcpin
            };
            var headers = new List<Tuple<string, string>>
                {
                    new Tuple<string, string>("Authorization", string.Format("Bearer {0}", api_key)),
                    new Tuple<string, string>("User-Agent", string.Format("DRALAZA/{0}", pos_version))
                };
            // Blocks the calling thread until the request finishes; the same headers list is
            // reused for the second request.
            APIResponseModel deviceResponse = RestAPI.Instance(writeLogs).Result(baseUrl, "/on-boarding/fiscal-device", "POST", deviceBody, headers, true, false, true).Result;
            if (deviceResponse.StatusCode == 200)
            {
                JObject extResponse = JObject.Parse(deviceResponse.Response.ToString());
                bool status = (bool)extResponse.GetValue("status");
                // A false status in the device reply returns the server's message without
                // attempting user creation.
                if (status)
                {
                    JObject data = (JObject)extResponse.GetValue("data");
                    JObject device = (JObject)data["device"];
                    string fiscalTcrCode = (string)device["fiscalTcrCode"];
                    // The PIN doubles as the password, and the username is a random address, not
                    // derived from the employee's name.
                    var userBody = new
                    {
                        name = employeeName,
                        username = GenerateRandomEmail(employeeName),
                        sdc_id = sdcid,
                        password = sdcpin,
                        fiscal_tcr_code = fiscalTcrCode
                    };

                    // A non-200 reply here is not handled inside this branch and falls through to
                    // the generic connection error below.
                    APIResponseModel userResponse = RestAPI.Instance(writeLogs).Result(baseUrl, "/on-boarding/user", "POST", userBody, headers, true, false, true).Result;
                    if (userResponse.StatusCode == 200)
                    {
                        JObject externalResponse = JObject.Parse(userResponse.Response.ToString());
                        bool externalStatus = (bool)externalResponse.GetValue("status");
                        if (externalStatus)
                        {
                            JObject externalData = (JObject)externalResponse.GetValue("data");
                            JObject externalUser = (JObject)externalData["user"];
                            string authToken = (string)externalUser["token"];
                            return new { status = true, token = authToken, fiscal_tcr_code = fiscalTcrCode };
                        }
                        else
                        {
                            return new { status = false, message = (string)externalResponse.GetValue("message") };
                        }
                    }
                }
                else
                {
                    return new { status = false, message = (string)extResponse.GetValue("message") };
                }
            }
            // Reached whenever either request returns an HTTP status other than 200.
            return new
            {
                status = false,
                message = "Connection error!"
            };
        }


        /// <summary>
        /// Builds 8 characters, each drawn from the 62 letters and digits, and adds the fixed
        /// domain suffix.
        /// </summary>
        private string GenerateRandomEmail(string employeeName)
        {
            const string allowedChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            char[] chars = new char[8];
            Random rd = new Random();

            for (int i = 0; i < 8; i++)
            {
                chars[i] = allowedChars[rd.Next(0, allowedChars.Length)];
            }
            string randomString = new string(chars);
            return randomString + "@dralaza.io";
        }

        /// <summary>
        /// Tri-state result: true on HTTP 200, false on 409, null for any other status.
        /// </summary>
        public bool? OpenBalance(string baseUrl, string api_key, double cash)
        {
            var headers = new List<Tuple<string, string>>
                {
                    new Tuple<string, string>("Authorization", string.Format("Bearer {0}", api_key)),
                    new Tuple<string, string>("User-Agent", string.Format("DRALAZA/{0}", pos_version))
                };
            // The cash amount is sent as initialDeposit in the JSON body.
            dynamic response = RestAPI.Instance(writeLogs).Result(baseUrl, "/cash-register/open-balance", "POST", new
            {
                initialDeposit = cash
            }, headers, true, false, true).Result;
            if (response.StatusCode == 200)
            {
                return true;
            }
            else if (response.StatusCode == 409)
            {
                return false;
            }
            return null;
        }

        public bool? CloseBalance(string baseUrl, string api_key)
        {
            var headers = new List<Tuple<string, string>>
                {
                    new Tuple<string, string>("Authorization", string.Format("Bearer {0}", api_key)),
                    new Tuple<string, string>("User-Agent", string.Format("DRALAZA/{0}", pos_version))
                };
            // Sends no body and passes fewer arguments than OpenBalance, so RestAPI's remaining
            // parameters take their defaults; results map as in OpenBalance.
            dynamic response = RestAPI.Instance(writeLogs).Result(baseUrl, "/cash-register/close-balance", "POST", null, headers, true).Result;
            if (response.StatusCode == 200)
            {
                return true;
            }
            else if (response.StatusCode == 409)
            {
                return false;
            }
            return null;
        }

        /// <summary>
        /// The body is passed through unchanged; a 200 reply is parsed into a JObject, and any
        /// other status yields null.
        /// </summary>
        public dynamic CreateInvoice(string baseUrl, string api_key, dynamic body)
        {
            var headers = new List<Tuple<string, string>>
                {
                    new Tuple<string, string>("Authorization", string.Format("Bearer {0}", api_key)),
                    new Tuple<string, string>("User-Agent", string.Format("DRALAZA/{0}", pos_version))
                };
            dynamic response = RestAPI.Instance(writeLogs).Result(baseUrl, "/invoice/cash", "POST", body, headers, true, false, true).Result;
            if (response.StatusCode == 200)
            {
                return JObject.Parse(response.Response.ToString());
            }
            return null;
        }

        public dynamic CreateCopyOfInvoice(string baseUrl, string api_key, Guid documentId)
        {
            var headers = new List<Tuple<string, string>>
                {
                    new Tuple<string, string>("Authorization", string.Format("Bearer {0}", api_key)),
                    new Tuple<string, string>("User-Agent", string.Format("DRALAZA/{0}", pos_version))
                };
            // The GUID is appended to the path in its default hyphenated form.
            dynamic response = RestAPI.Instance(writeLogs).Result(baseUrl, "/invoice/details/" + documentId.ToString(), "POST", null, headers, true).Result;
            if (response.StatusCode == 200)
            {
                return JObject.Parse(response.Response.ToString());
            }
            return null;
        }

        public dynamic CancelInvoice(string baseUrl, string api_key, Guid documentId)
        {
            var headers = new List<Tuple<string, string>>
                {
                    new Tuple<string, string>("Authorization", string.Format("Bearer {0}", api_key)),
                    new Tuple<string, string>("User-Agent", string.Format("DRALAZA/{0}", pos_version))
                };
            // Cancels by the POS's own document id rather than a fiscal identifier; a 200 reply is
            // parsed, anything else returns null.
            dynamic response = RestAPI.Instance(writeLogs).Result(baseUrl, "/invoice/cancel-by-internal-id/" + documentId.ToString(), "POST", null, headers, true).Result;

            if (response.StatusCode == 200)
            {
                return JObject.Parse(response.Response.ToString());
            }
            return null;
        }
    }
}
