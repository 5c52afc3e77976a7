/*
 * Sends one HTTP request per call through a new HttpClient wrapped in a TinyRestClient and turns
 * the reply into an APIResponseModel. The wide Result overload trims the URL parts, maps the verb
 * text, attaches headers and body, then runs the request under a 30-second cancellation. The short
 * overload forwards to it with bearer handling on and the body sent as an object. When writeLogs
 * is set, each outcome goes to FileLogger. A timeout throws DralazaGeneralException, and any other
 * exception comes back as a status-500 model.
 */
using Newtonsoft.Json;
using Dralaza.Pos.Framework.Exceptions;
using System.Linq;
using Tiny.RestClient;

namespace Dralaza.Pos.Framework.Helpers;

public class RestAPI
{
    public bool writeLogs { get; set; }
    JsonSerializerSettings settings = new JsonSerializerSettings()
    {
        DateFormatString = "yyyy-MM-dd'T'HH:mm:ss.ffffff"
    };
    public RestAPI(bool writeLogs)
    {
        this.writeLogs = writeLogs;
    }
    /// <summary>
    /// Builds a new instance on every call, so nothing is shared between callers.
    /// </summary>
    public static RestAPI Instance(bool writeLogs)
    {
        return new RestAPI(writeLogs);
    }

    public async Task<APIResponseModel> Result
        (string baseURL, string URI, string HTTPMethod, dynamic body, List<Tuple<string, string>> headerKeys, bool withOAuthBearer = true, bool bodyAsStringJson = false, bool bodyAsDynamic = false)
    {
        // Remove trailing / and leading /
        baseURL = baseURL.TrimEnd('/');
        URI = URI.TrimStart('/');
        HttpMethod method = GetMethod(HTTPMethod);

        DateTime start = DateTime.Now;

        var httpClient = new HttpClient();
        httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
        httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json; charset=utf-8");
        var client = new TinyRestClient(httpClient, baseURL);
        client.Settings.DefaultTimeout = TimeSpan.FromSeconds(30);

        var request = client.NewRequest(method, URI);
        if (headerKeys != null && headerKeys.Any())
        {
            headerKeys.ForEach(item =>
            {
                // The "Bearer " prefix is stripped so that WithOAuthBearer receives the raw token,
                // e.g. "Bearer abc" becomes "abc". When withOAuthBearer is false, Authorization is
                // added as a plain header.
                if (item.Item1 == "Authorization" & withOAuthBearer)
                {
                    request.WithOAuthBearer(item.Item2.Replace("Bearer ", ""));
                }
                else
                {
                    request.AddHeader(item.Item1, item.Item2);
                }
            });
        }

        // Unrecognised verbs map to GET in GetMethod, so their body is dropped too.
        // bodyAsStringJson wins over bodyAsDynamic when both are true.
        if (body != null && method != HttpMethod.Get)
        {
            if (bodyAsStringJson)
            {
                request.AddStringContent(body, "application/json");
            } else if (bodyAsDynamic)
            {
                request.AddContent<object>(body);
            }
            else
            {
                request.AddContent<string>(body);
            }

        }

        using (var cts = new CancellationTokenSource())
        {
            cts.CancelAfter(TimeSpan.FromSeconds(30));
            try
            {
                // Resets the start time so the logged duration covers only the network call.
                start = DateTime.Now;
                var result = await request.ExecuteAsHttpResponseMessageAsync(cts.Token);

                // Reads the content once, into Response on a success status or into Error
                // otherwise, and leaves the other null.
                APIResponseModel res = new APIResponseModel()
                {
                    StatusCode = (int)result.StatusCode,
                    Response = result.IsSuccessStatusCode ? (await result.Content.ReadAsStringAsync()) : null,
                    Error = result.IsSuccessStatusCode ? null : (await result.Content.ReadAsStringAsync()),
                };

                // For a non-success status, the logged response is null because only Response is
                // passed.
                if (writeLogs)
                    FileLogger.Instance().Log(baseURL + "/" + URI, HTTPMethod, body?.ToString(), res.Response?.ToString(), start, DateTime.Now);

                return res;


            }
            catch (TaskCanceledException)
            {
                var message = "Request timed out! Looks like your network took a coffee break, or maybe the server's just on vacation. Either way, someone's definitely slacking off!";
                if (writeLogs)
                    FileLogger.Instance().Log(baseURL + "/" + URI, HTTPMethod, body?.ToString(), message, start, DateTime.Now);

                // Unlike other failures, a timeout is thrown rather than returned.
                throw new DralazaGeneralException(message);
            }
            catch (Exception ex)
            {

                if (writeLogs)
                    FileLogger.Instance().Log(baseURL + "/" + URI, HTTPMethod, body?.ToString(), "ex: " + ex.Message, start, DateTime.Now);

                // Callers must check StatusCode, because failures other than a timeout arrive as a
                // normal result.
                return new APIResponseModel()
                {
                    StatusCode = 500,
                    Response = null,
                    Error = ex.Message
                };
            }
        }
    }

    public Task<APIResponseModel> Result(string baseUrl, string endPoint, string method, object body = null, List<Tuple<string, string>> headers = null)
    {
        // Turns bearer handling on and sends the body as an object rather than as a JSON string.
        return Result(baseUrl, endPoint, method, body, headers, true, false, true);
    }

    private HttpMethod GetMethod(string method)
    {
        // Matching ignores case, so "post" maps to POST. GET and any other text fall through to
        // GET.
        switch (method.ToUpper())
        {
            case "POST":
                return HttpMethod.Post;
            case "PUT":
                return HttpMethod.Put;
            case "DELETE":
                return HttpMethod.Delete;
            case "PATCH":
                return HttpMethod.Patch;
            default:
                return HttpMethod.Get;
        }
    }
}
