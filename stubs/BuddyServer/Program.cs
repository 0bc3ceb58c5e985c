// Plain stand-in for the leaderboard backend that BuddyHelper talks to over HTTP (a server that can't be had here).
// Memory only, listens on 127.0.0.1 only. Routes and shapes follow what BuddyHelper, BuddyExtensions and REST send
// and parse: {"status": n, "result": ...} envelopes, "/Date(ms)/" expiries, metadata {key, value} records, listing by
// key prefix sorted by value with the paging token "limit;skip", and batch envelopes {requests: '[...]'}.
// It starts with a few demo players on the board (some linked to a Facebook id, as the game's social login leaves
// them); a social login maps the same identity to the same user every time.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

static class BuddyServer
{
    class User
    {
        public string id, userName, firstName, lastName;
    }

    class Reply
    {
        public int status;
        public JToken result;
        public string error;

        public Reply(int status, JToken result = null, string error = null)
        {
            this.status = status;
            this.result = result;
            this.error = error;
        }
    }

    static readonly HashSet<string> appTokens = new HashSet<string>();
    static readonly Dictionary<string, string> userTokens = new Dictionary<string, string>();          // token -> user id
    static readonly Dictionary<string, User> users = new Dictionary<string, User>();
    static readonly Dictionary<string, string> identities = new Dictionary<string, string>();          // provider/id -> user id
    static readonly Dictionary<string, SortedDictionary<string, JToken>> metadata = new Dictionary<string, SortedDictionary<string, JToken>>();
    static int nextUserNumber = 1;

    static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        SeedPlayers();
        Console.WriteLine("BuddyServer listening on http://127.0.0.1:" + port + "/");

        while (true)
        {
            var context = listener.GetContext();
            try
            {
                Handle(context);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                context.Response.Abort();
            }
        }
    }

    static void Handle(HttpListenerContext context)
    {
        var request = context.Request;
        string body;
        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            body = reader.ReadToEnd();

        string auth = request.Headers["Authorization"] ?? string.Empty;
        string token = auth.StartsWith("Buddy ") ? auth.Substring(6).Trim() : string.Empty;

        Reply reply;
        try
        {
            JObject parameters = request.HttpMethod == "GET" || body.Trim().Length == 0 ? FromQuery(request.QueryString) : JObject.Parse(body);
            string path = request.Url.AbsolutePath;
            reply = path == "/batch" && request.HttpMethod == "POST" ? Batch(parameters, token) : Route(request.HttpMethod, path, parameters, token);
        }
        catch (Exception e) when (e is JsonException || e is ArgumentException || e is InvalidCastException || e is FormatException)
        {
            reply = new Reply(400, null, "bad request: " + e.Message);
        }
        Write(context.Response, reply);
    }

    static void Write(HttpListenerResponse response, Reply reply)
    {
        var json = new JObject { ["status"] = reply.status };
        if (reply.result != null)
            json["result"] = reply.result;
        if (reply.error != null)
            json["error"] = reply.error;

        byte[] bytes = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
        response.StatusCode = reply.status;
        response.ContentType = "application/json";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes, 0, bytes.Length);
        response.Close();
    }

    static JObject FromQuery(NameValueCollection query)
    {
        var json = new JObject();
        foreach (string name in query.AllKeys)
        {
            if (name != null)
                json[name] = query[name];
        }
        return json;
    }

    // Batch envelope: {requests: '[{Key, Method, Path, Parameters}, ...]'} (the list may also come as a plain array).
    // Answers {results: [{key, status, result | error}, ...]} in request order, keys echoed as sent.
    static Reply Batch(JObject parameters, string token)
    {
        JToken requests = parameters["requests"];
        JArray list = requests is JArray ? (JArray)requests : JArray.Parse((string)requests ?? "[]");
        if (!IsKnownToken(token))
            return new Reply(401, null, "unknown access token");

        var results = new JArray();
        foreach (JObject item in list.OfType<JObject>())
        {
            string method = ((string)Field(item, "Method") ?? "GET").ToUpperInvariant();
            string subPath = (string)Field(item, "Path") ?? string.Empty;
            var subParameters = Field(item, "Parameters") as JObject ?? new JObject();

            int queryStart = subPath.IndexOf('?');
            if (queryStart >= 0)
            {
                subParameters.Merge(FromQuery(HttpUtility.ParseQueryString(subPath.Substring(queryStart + 1))));
                subPath = subPath.Substring(0, queryStart);
            }

            Reply reply = subPath == "/batch" ? new Reply(400, null, "nested batch") : Route(method, subPath, subParameters, token);
            var entry = new JObject { ["key"] = Field(item, "Key"), ["status"] = reply.status };
            if (reply.result != null)
                entry["result"] = reply.result;
            if (reply.error != null)
                entry["error"] = reply.error;
            results.Add(entry);
        }
        return new Reply(200, new JObject { ["results"] = results });
    }

    static JToken Field(JObject item, string name)
    {
        var property = item.Properties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        return property != null ? property.Value : null;
    }

    static Reply Route(string method, string path, JObject parameters, string token)
    {
        string[] parts = path.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();

        if (method == "POST" && path == "/devices")
            return RegisterDevice();

        if (!IsKnownToken(token))
            return new Reply(401, null, "unknown access token");

        if (method == "POST" && path == "/users/login/social")
            return LoginSocial(parameters);

        if (method == "GET" && parts.Length == 2 && parts[0] == "users")
        {
            User user;
            return users.TryGetValue(parts[1], out user) ? new Reply(200, UserJson(user)) : new Reply(404, null, "no such user");
        }

        if (parts.Length == 2 && parts[0] == "metadata" && method == "GET")
            return ListMetadata(parts[1], parameters);

        if (parts.Length == 3 && parts[0] == "metadata")
        {
            string scope = parts[1], key = parts[2];
            if (method == "GET")
                return GetMetadata(scope, key);
            if (method == "PUT")
            {
                string caller;
                if (scope != "app" && (!userTokens.TryGetValue(token, out caller) || caller != scope))
                    return new Reply(403, null, "user metadata needs that user's access token");
                if (parameters["value"] == null)
                    return new Reply(400, null, "missing value");
                if (!metadata.ContainsKey(scope))
                    metadata[scope] = new SortedDictionary<string, JToken>(StringComparer.Ordinal);
                bool created = !metadata[scope].ContainsKey(key);
                metadata[scope][key] = parameters["value"].DeepClone();
                return new Reply(created ? 201 : 200, true);
            }
        }

        return new Reply(404, null, "no route " + method + " " + path);
    }

    static bool IsKnownToken(string token)
    {
        return appTokens.Contains(token) || userTokens.ContainsKey(token);
    }

    // Tokens expire 30 days on; BuddyHelper takes the expiry minus 30 days as the server time.
    static JObject NewToken(out string token)
    {
        token = Guid.NewGuid().ToString("N");
        long expires = DateTimeOffset.UtcNow.AddDays(30).ToUnixTimeMilliseconds();
        return new JObject { ["accessToken"] = token, ["accessTokenExpires"] = "/Date(" + expires + ")/" };
    }

    // Any app id/key is accepted (the game's are serialized settings that a scene may leave empty).
    static Reply RegisterDevice()
    {
        string token;
        JObject result = NewToken(out token);
        appTokens.Add(token);
        return new Reply(201, result);
    }

    static User NewUser(string userName, string firstName = null, string lastName = null)
    {
        var user = new User { id = "u" + nextUserNumber++, userName = userName, firstName = firstName, lastName = lastName };
        users[user.id] = user;
        return user;
    }

    // Demo players: user name or first/last name, best score (data_<id> with {score}), Facebook id ("" for none).
    static void SeedPlayers()
    {
        string[,] players =
        {
            { "ann.baker", "Ann", "Baker", "612400000", "1001" }, { "nova_rider", "", "", "143250000", "" },
            { "ken.ito", "Ken", "Ito", "58900000", "1003" }, { "dee", "Dee", "", "7315420", "" },
            { "mira.solis", "Mira", "Solis", "742800", "1005" }, { "zephyr", "", "", "250115", "" },
            { "leo.park", "Leo", "Park", "98760", "" }, { "quasar", "", "", "41005", "" },
            { "ida.wren", "Ida", "Wren", "12345", "" }, { "hoverhawk", "", "", "5210", "" },
            { "sam.okafor", "Sam", "Okafor", "980", "" }, { "driftling", "", "", "640", "" },
        };
        metadata["app"] = new SortedDictionary<string, JToken>(StringComparer.Ordinal);
        for (int i = 0; i < players.GetLength(0); i++)
        {
            User user = NewUser(players[i, 0], players[i, 1], players[i, 2]);
            metadata["app"]["data_" + user.id] = new JObject { ["score"] = long.Parse(players[i, 3]) };
            if (players[i, 4].Length > 0)
            {
                identities["Facebook/" + players[i, 4]] = user.id;
                metadata["app"]["fbid_" + players[i, 4]] = user.id;
            }
        }
    }

    // Logs in by an outside identity, creating the user on first sight. firstName/lastName/userName are optional
    // (the game sends none; the user name then defaults to "<provider>_<identityID>").
    static Reply LoginSocial(JObject parameters)
    {
        string provider = (string)parameters["identityProviderName"];
        string identity = (string)parameters["identityID"];
        if (string.IsNullOrEmpty(provider) || string.IsNullOrEmpty(identity) || string.IsNullOrEmpty((string)parameters["identityAccessToken"]))
            return new Reply(400, null, "missing identityProviderName, identityID or identityAccessToken");

        string identityKey = provider + "/" + identity;
        string userId;
        bool created = !identities.TryGetValue(identityKey, out userId);
        if (created)
        {
            userId = NewUser((string)parameters["userName"] ?? provider.ToLowerInvariant() + "_" + identity).id;
            identities[identityKey] = userId;
        }
        User user = users[userId];
        if (parameters["firstName"] != null)
            user.firstName = (string)parameters["firstName"];
        if (parameters["lastName"] != null)
            user.lastName = (string)parameters["lastName"];

        string token;
        JObject result = NewToken(out token);
        userTokens[token] = userId;
        result.Merge(UserJson(user));
        return new Reply(created ? 201 : 200, result);
    }

    static JObject UserJson(User user)
    {
        var json = new JObject { ["id"] = user.id, ["userName"] = user.userName };
        if (!string.IsNullOrEmpty(user.firstName))
            json["firstName"] = user.firstName;
        if (!string.IsNullOrEmpty(user.lastName))
            json["lastName"] = user.lastName;
        return json;
    }

    static Reply GetMetadata(string scope, string key)
    {
        if (scope == "app" && key == "worldseed")
        {
            long day = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 86400;
            return new Reply(200, new JObject { ["key"] = key, ["value"] = new JObject { ["seed"] = Seed(day), ["nextseed"] = Seed(day + 1) } });
        }

        SortedDictionary<string, JToken> records;
        JToken value;
        if (metadata.TryGetValue(scope, out records) && records.TryGetValue(key, out value))
            return new Reply(200, new JObject { ["key"] = key, ["value"] = value.DeepClone() });
        return new Reply(404, null, "no metadata " + scope + "/" + key);
    }

    // The world seed of UTC day d: a fixed mix of d, positive and below int.MaxValue.
    static int Seed(long day)
    {
        ulong x = (ulong)day + 0x9E3779B97F4A7C15UL;
        x = (x ^ (x >> 30)) * 0xBF58476D1CE4E5B9UL;
        x = (x ^ (x >> 27)) * 0x94D049BB133111EBUL;
        x ^= x >> 31;
        return (int)(x % 2147483647UL);
    }

    // Lists {key, value} records of a scope whose key starts with keyPrefix, sorted by sortOrder ("value", "key", a
    // leading '-' for descending; default "-value") on the value at valuePath (dot separated, optional), paged by
    // pagingToken "limit;skip" (default "10;0"). Answers {pageResults, pagingToken} with the next page's token (null
    // after the last page).
    static Reply ListMetadata(string scope, JObject parameters)
    {
        string prefix = (string)parameters["keyPrefix"] ?? string.Empty;
        string valuePath = (string)parameters["valuePath"];
        string sortOrder = (string)parameters["sortOrder"] ?? "-value";
        string[] paging = ((string)parameters["pagingToken"] ?? "10;0").Split(';');
        int limit, skip;
        if (paging.Length != 2 || !int.TryParse(paging[0], out limit) || !int.TryParse(paging[1], out skip) || limit < 0 || skip < 0)
            return new Reply(400, null, "pagingToken must be \"limit;skip\"");

        SortedDictionary<string, JToken> records;
        metadata.TryGetValue(scope, out records);
        var matches = (records ?? new SortedDictionary<string, JToken>()).Where(r => r.Key.StartsWith(prefix, StringComparison.Ordinal)).ToList();

        bool descending = sortOrder.StartsWith("-");
        bool byKey = sortOrder.TrimStart('-') == "key";
        Comparison<KeyValuePair<string, JToken>> compare = (a, b) => byKey ? string.CompareOrdinal(a.Key, b.Key) : CompareValues(At(a.Value, valuePath), At(b.Value, valuePath));
        matches.Sort((a, b) =>
        {
            int order = descending ? -compare(a, b) : compare(a, b);
            return order != 0 ? order : string.CompareOrdinal(a.Key, b.Key);
        });

        var page = new JArray(matches.Skip(skip).Take(limit).Select(r => new JObject { ["key"] = r.Key, ["value"] = r.Value.DeepClone() }));
        string next = skip + limit < matches.Count ? limit + ";" + (skip + limit) : null;
        return new Reply(200, new JObject { ["pageResults"] = page, ["pagingToken"] = next });
    }

    static JToken At(JToken value, string valuePath)
    {
        if (string.IsNullOrEmpty(valuePath))
            return value;
        foreach (string step in valuePath.Split('.'))
            value = value is JObject ? value[step] : null;
        return value;
    }

    // Missing values sort lowest, numbers below strings, numbers by value, the rest by their text.
    static int CompareValues(JToken a, JToken b)
    {
        int rankA = Rank(a), rankB = Rank(b);
        if (rankA != rankB)
            return rankA.CompareTo(rankB);
        if (rankA == 1)
            return ((double)a).CompareTo((double)b);
        return rankA == 0 ? 0 : string.CompareOrdinal(a.ToString(Formatting.None), b.ToString(Formatting.None));
    }

    static int Rank(JToken token)
    {
        if (token == null || token.Type == JTokenType.Null)
            return 0;
        return token.Type == JTokenType.Integer || token.Type == JTokenType.Float ? 1 : 2;
    }
}
