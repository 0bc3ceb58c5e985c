/*
 * Talks to a REST backend for a Unity game. It registers the device to get an app token, logs a
 * user in through a social identity, reads and writes per-user metadata, and builds leaderboard
 * and friend score lists. Every request goes through the REST instance created during
 * initialization and the shared headers dictionary, whose Authorization entry is rewritten just
 * before each send. Public operations are static wrappers that start a coroutine on the singleton,
 * and most of those coroutines first await CheckInitStatus so a device token exists. A repeating
 * check on world age drives seed rotation; seeds are stored in PlayerPrefs and announced through
 * Messenger.
 */
using System.Net;
using System;
using UnityEngine;
using Bingo;
using System.Collections.Generic;
using System.Collections;
using MiniJSON;

public class BuddyHelper : MonoSingleton<BuddyHelper> 
{
    /// <summary>
    /// Credentials sent in the device registration body; set in the Unity inspector.
    /// </summary>
    [SerializeField]
    private string appId;
    [SerializeField]
    private string appKey;
    public string serverUrl = "https://api.buddyplatform.com";

    /// <summary>
    /// Token from device registration; it authorizes the login call and is the fallback
    /// Authorization when no user token exists.
    /// </summary>
    private string appAccessToken;
    /// <summary>
    /// Set only by a successful social login; Post, Get and GetScores prefer it over the app token.
    /// </summary>
    private string userAccessToken;

    /// <summary>
    /// Created in InitializeCoroutine, so a call that reaches it before initialization has started
    /// finds it null.
    /// </summary>
    private REST rest;
    /// <summary>
    /// Set when GetScores finds this user's leaderboard entry with a score of zero or less; the
    /// code here only ever sets it to true.
    /// </summary>
    public bool scoreNeedsReset { get; set; }

    /// <summary>
    /// When true, the polling loop keeps pinging but sends no registration or seed requests.
    /// </summary>
    public bool suppressPolling;

    /// <summary>
    /// Backend id of the logged-in user; it names the user's data_ score key and their metadata
    /// path.
    /// </summary>
    private string userId;
    /// <summary>
    /// Position of this user's entry in scoreCache after the last GetScores; left unchanged when
    /// the user is not on the fetched page.
    /// </summary>
    public int ownScoreIndex;

    /// <summary>
    /// Maps backend user ids to the display names built in GetScores.
    /// </summary>
    IDictionary<string, string> userCache = new Dictionary<string, string>();
    /// <summary>
    /// Shared by every request; Awake adds the JSON content headers once, and each request rewrites
    /// Authorization before sending.
    /// </summary>
    Dictionary<string, string> headers = new Dictionary<string, string>();

    static long startupTime;
    static long clientTimeOffset;

    /// <summary>
    /// Guards InitializeCoroutine against running twice at once.
    /// </summary>
    bool isInitialzing;

    public bool isLoggedIn { get; private set; }

    public bool hasInitialized { get; private set; }
    /// <summary>
    /// True only after a successful seed fetch; it is cleared at the start of each fetch.
    /// </summary>
    bool hasWorldSeeds;

    /// <summary>
    /// Leaderboard entries in rank order, each a dictionary with id, user (name and score) and key;
    /// GetScores refills this same list object.
    /// </summary>
    public List<object> scoreCache { get; private set; }

    /// <summary>
    /// Reads or writes the entry at ownScoreIndex; an index outside the cache reads as null, and a
    /// write to it is ignored.
    /// </summary>
    public object OwnScore
    {
        get
        {
             if (scoreCache != null && ownScoreIndex >= 0 && ownScoreIndex < scoreCache.Count)
                return scoreCache[ownScoreIndex];
            return null;
        }
        set
        {
            if (scoreCache != null && ownScoreIndex >= 0 && ownScoreIndex < scoreCache.Count)
                scoreCache[ownScoreIndex] = value;
        }
    }

    /// <summary>
    /// Ticked once per second by Update, so its conditions are checked at that rate.
    /// </summary>
    RepeatingAssert repeatingAssert = new RepeatingAssert(2);
    /// <summary>
    /// Seconds accumulated since the last one-second tick.
    /// </summary>
    float updateTime;

    /// <summary>
    /// The returned assertion completes once TimeManager reports the world as old.
    /// </summary>
    RepeatingAssert.AssertInfo WaitForNewWorld()
    {
        return repeatingAssert.AssertUntil(() => TimeManager.IsWorldOld);
    }

    /// <summary>
    /// Sets offline defaults before any network call: an empty score cache, a server startup time
    /// from the local clock, and the JSON headers. It then arms the world-age watch.
    /// </summary>
    void Awake()
    {
        InternetChecker.Init();

        MonoSingleton<BuddyHelper>.Instance.scoreCache = new List<object>();

        // DateTime ticks are 100 ns units, so the tick difference from 1970-01-01 divided by
        // TicksPerSecond gives whole Unix seconds; a successful registration replaces this value.
        long epochTicks = new DateTime(1970, 1, 1).Ticks;
        long unixTime = ((DateTime.UtcNow.Ticks - epochTicks) / TimeSpan.TicksPerSecond);
        TimeManager.serverStartupTime = unixTime;

		Debug.Log("Offline Startup Time: " + DateTime.UtcNow);

         // The ContainsKey checks stop Dictionary.Add from throwing if the headers already hold
         // these keys.
         if (!MonoSingleton<BuddyHelper>.Instance.headers.ContainsKey("Content-Type"))
                MonoSingleton<BuddyHelper>.Instance.headers.Add("Content-Type", "application/json");

            if (!MonoSingleton<BuddyHelper>.Instance.headers.ContainsKey("Accept"))
                MonoSingleton<BuddyHelper>.Instance.headers.Add("Accept", "application/json"); 

        LoadWaitForNewWorld();
    }

    /// <summary>
    /// Each completion starts seed rotation and arms a fresh wait by calling this method again from
    /// the callback, so the watch keeps repeating.
    /// </summary>
    private void LoadWaitForNewWorld()
    {
        WaitForNewWorld().OnComplete(() =>
        {
            Debug.Log("WaitForNewWorld");
            MonoSingleton<BuddyHelper>.Instance.StartCoroutine(OnWorldOldCoroutine());
            LoadWaitForNewWorld();
        });
    }
    
    /// <summary>
    /// Promotes the stored next seed to the current seed first, so a new world can start even
    /// offline, falling back to "0" when nothing is stored. If initialized, it then fetches fresh
    /// seeds that overwrite both values.
    /// </summary>
    IEnumerator OnWorldOldCoroutine()
    {
        yield return CheckInitStatus();

        var nextSeed = PlayerPrefs.GetString("NextWorldSeed", "0");
        PlayerPrefs.SetString("WorldSeed", nextSeed);
        
        if (hasInitialized)
        {
            yield return GetWorldSeedsCoroutine();
        }

        Messenger.Send(GameEventTags.ONUPDATEWORLDSEED);//update for anything waiting for seed before render new world.
    }
    
    /// <summary>
    /// Runs the one-second tick. Subtracting 1 keeps the fraction, e.g. 1.3 s becomes 0.3 s, so the
    /// leftover counts toward the next tick; each tick also re-sends the seed update event.
    /// </summary>
    void Update()
    {
        updateTime += Time.deltaTime;

        if (updateTime >= 1)
        {
            repeatingAssert.Update();
            updateTime -= 1;
            Messenger.Send(GameEventTags.ONUPDATEWORLDSEED);
        }
    }

    /// <summary>
    /// Starts the retry loop, handing the singleton's StartCoroutine overload a wrapper that calls
    /// callback when one is given.
    /// </summary>
    public static void PollInitialize(Action callback = null)
    {
        MonoSingleton<BuddyHelper>.Instance.StartCoroutine(MonoSingleton<BuddyHelper>.Instance.PollInitializeCoroutine(), () => 
        {
            if (callback != null) 
                callback();
        });
    }

    /// <summary>
    /// Retries in two stages, pinging before each attempt: device registration until
    /// hasInitialized, then the seed fetch until hasWorldSeeds. With no connectivity, or with
    /// suppressPolling set, it loops on pings without sending requests, and it ends only when both
    /// flags are true.
    /// </summary>
    IEnumerator PollInitializeCoroutine(REST.WWWDelegate callback = null)
    {
        while (!hasInitialized)
        {
            yield return InternetChecker.Ping();
            if ( InternetChecker.HasConnectivity && !suppressPolling)
            {
                yield return InitializeCoroutine();
            }
        }

        while (!hasWorldSeeds)
        {
            yield return InternetChecker.Ping();
            if (InternetChecker.HasConnectivity && !suppressPolling)
            {
                yield return GetWorldSeedsCoroutine();
            }
        }
    }

    /// <summary>
    /// Does nothing when already initialized, and then the callback is not called.
    /// </summary>
    public static void Initialize(REST.WWWDelegate callback = null)
    {
        if (!MonoSingleton<BuddyHelper>.Instance.hasInitialized)
        {
            MonoSingleton<BuddyHelper>.Instance.StartCoroutine<WWW>(MonoSingleton<BuddyHelper>.Instance.InitializeCoroutine(), (www) =>
            {
                if(callback != null)
                    callback(www);
            });
        }
    }

    /// <summary>
    /// Registers the device and records the app token and server time. A request error or a status
    /// outside 200 to 202 leaves hasInitialized false, so a later call retries; isInitialzing is
    /// reset either way.
    /// </summary>
    IEnumerator InitializeCoroutine()
    {
        // A call made while another registration is running returns after one frame without
        // waiting, so its caller goes on while hasInitialized may still be false.
        if (isInitialzing)
        {
            yield return null;
            yield break;
        }

        isInitialzing = true;

        Debug.Log("Buddy: Initializing...");

        string time = string.Empty;
        // A new REST instance is made on every attempt, using the current serverUrl.
        rest = new REST(serverUrl);
        
        var www = rest.Post("/devices", "{appid: '" + appId + "', appkey: '" + appKey + "', platform: 'REST Client'}", headers);
        yield return www;

        if (String.IsNullOrEmpty(www.error))
        {
            var data = Json.Deserialize(www.text) as Dictionary<string, object>;
            // MiniJSON yields JSON integers as long, hence the cast.
            var status = (long) data["status"];

            if (status >= 200 && status <= 202)
            {
                var result = data["result"] as Dictionary<string, object>;
                appAccessToken = result["accessToken"].ToString();
                time = result["accessTokenExpires"].ToString();

                long serverTime = 0;
                long epochTicks = new DateTime(1970, 1, 1).Ticks;
                
                // The expiry string is read as the digits between a 6-character prefix and a
                // 2-character suffix; a string shorter than 8 characters makes Substring throw.
                // When the digits do not parse, hasServerTime becomes false and the local clock in
                // milliseconds is used instead.
                if (!(TimeManager.hasServerTime = long.TryParse(time.Substring(6, time.Length - 8), out serverTime)))
                    serverTime = (DateTime.UtcNow.Ticks - epochTicks) / TimeSpan.TicksPerMillisecond;

                serverTime /= 1000; //Milliseconds from Unix

                long startupTime = (DateTime.UtcNow.Ticks - epochTicks) / TimeSpan.TicksPerSecond;

                //Subtract 30 days
                long serverTimestamp = serverTime - (60 * 60 * 24 * 30);
                // Subtracting the seconds already elapsed means that adding realtimeSinceStartup
                // back gives the shifted server time at any later moment. Example: 1,000,000,000 s
                // minus 2,592,000 s is 999,997,408; 10 s after launch this stores 999,997,398.
                TimeManager.serverStartupTime = serverTimestamp - (long)Time.realtimeSinceStartup;
                hasInitialized = true;
            }
        }
        isInitialzing = false;
    }

    /// <summary>
    /// Awaited at the top of most coroutines so they run with a device token; it does not wait for
    /// a registration that is already in progress.
    /// </summary>
    IEnumerator CheckInitStatus() 
    {
        if (!hasInitialized)
            yield return InitializeCoroutine();
    }

    public static void GetWorldSeeds()
    {
        MonoSingleton<BuddyHelper>.Instance.StartCoroutine(MonoSingleton<BuddyHelper>.Instance.GetWorldSeedsCoroutine());
    }

    /// <summary>
    /// Fetches the current and next seeds from app metadata. On success both go to PlayerPrefs,
    /// listeners are told, and hasWorldSeeds is set; on any failure the flag stays false, so
    /// PollInitialize keeps trying.
    /// </summary>
    IEnumerator GetWorldSeedsCoroutine()
    {
        Debug.Log("Get World Seeds 1");
        yield return CheckInitStatus();
        hasWorldSeeds = false;
        Debug.Log("Get World Seeds 2");
        var www = Get("/metadata/app/worldseed");
        yield return www;

        var data = Json.Deserialize(www.text) as Dictionary<string, object>;
        // A transport error forces status 0, which fails the range test below.
        var status = String.IsNullOrEmpty(www.error) ? (long) data["status"] : 0;

        if (String.IsNullOrEmpty(www.error) && status >= 200 && status <= 202)
        {
            var result = data["result"] as Dictionary<string, object>;
            var seedData = result["value"] as Dictionary<string, object>;
            var seed = seedData["seed"].ToString();
            var nextSeed = seedData["nextseed"].ToString();
            var oldSeed = PlayerPrefs.GetString("WorldSeed", string.Empty);

            // The fetched seed replaces whatever OnWorldOldCoroutine promoted.
            PlayerPrefs.SetString("WorldSeed", seed);
            PlayerPrefs.SetString("NextWorldSeed", nextSeed);

            Debug.Log("Using world seed: " + seed + " nextseed: " + nextSeed);
            Messenger.Send(GameEventTags.ONUPDATEWORLDSEED);
            hasWorldSeeds = true;
        }
    }

    public static void LoginSocial(string facebookId, string accessToken, REST.WWWDelegate callback = null)
    {
        MonoSingleton<BuddyHelper>.Instance.StartCoroutine<WWW>(MonoSingleton<BuddyHelper>.Instance.LoginSocialCoroutine(facebookId, accessToken), (www) =>
        {
            if (callback != null)
                callback(www);
        });
    }

    /// <summary>
    /// Exchanges a social identity for a user token, then records the user's backend id under the
    /// app metadata key fbid_&lt;social id&gt;. GetFriendsScores reads that key to map friends to
    /// backend users.
    /// </summary>
    IEnumerator LoginSocialCoroutine(string facebookId, string accessToken)
    {
        yield return CheckInitStatus();

        Debug.Log("Buddy: LoginSocial...");

        var args = new Dictionary<string, string>();
        args.Add("identityProviderName", "Facebook");
        args.Add("identityID", facebookId);
        args.Add("identityAccessToken", accessToken);

        // Login is authorized with the app token, since no user token exists yet.
        headers["Authorization"] = "Buddy " + appAccessToken;

        var jsonData = Json.Serialize(args);

        var www = rest.Post("/users/login/social", jsonData, headers);
        yield return www;

        if (String.IsNullOrEmpty(www.error))
        {
            var data = Json.Deserialize(www.text) as Dictionary<string, object>;
            var status = (long) data["status"];

            if (status >= 200 && status <= 202)
            {
                var result = data["result"] as Dictionary<string, object>;
                userAccessToken = result["accessToken"].ToString();
                userId = result["id"].ToString();
                isLoggedIn = true;
                Debug.Log("Logged In");

                var value = "{ value: '" + userId + "'}";
                // Doubled braces are literal braces in string.Format. The batch list is sent as a
                // string value inside the requests field, so its inner quotes are single quotes.
                var requests = string.Format("{{requests: \"[{{'Key': '0', 'Method':'PUT', 'Path': '/metadata/app/fbid_{0}', 'Parameters': {1}}}]\"}}", facebookId, value);

                Debug.Log("request:" + requests);

                www = rest.Post("/batch", requests, headers);
                yield return www;
            }
        }
    }

    /// <summary>
    /// Static helpers for outside callers: they prefer the user token, fall back to the app token,
    /// and need rest, which exists only after InitializeCoroutine has run.
    /// </summary>
    public static WWW Post(string url, string requests)
    {
        MonoSingleton<BuddyHelper>.Instance.headers["Authorization"] = "Buddy " + (!string.IsNullOrEmpty(MonoSingleton<BuddyHelper>.Instance.userAccessToken) ? MonoSingleton<BuddyHelper>.Instance.userAccessToken : MonoSingleton<BuddyHelper>.Instance.appAccessToken);
        return MonoSingleton<BuddyHelper>.Instance.rest.Post(url, requests, MonoSingleton<BuddyHelper>.Instance.headers);
    }

    public static WWW Get(string url)
    {
        MonoSingleton<BuddyHelper>.Instance.headers["Authorization"] = "Buddy " + (!string.IsNullOrEmpty(MonoSingleton<BuddyHelper>.Instance.userAccessToken) ? MonoSingleton<BuddyHelper>.Instance.userAccessToken : MonoSingleton<BuddyHelper>.Instance.appAccessToken);
        return MonoSingleton<BuddyHelper>.Instance.rest.Get(url, MonoSingleton<BuddyHelper>.Instance.headers);
    }

    public static void PostScore(int score, REST.WWWDelegate callback = null)
    {
        MonoSingleton<BuddyHelper>.Instance.StartCoroutine<WWW>(MonoSingleton<BuddyHelper>.Instance.PostScoreCoroutine(score), (www) =>
        {
            if (callback != null)
                callback(www);
        });
    }

    /// <summary>
    /// Writes the score under the app metadata key data_&lt;userId&gt;, the prefix GetScores lists,
    /// then updates the cached own entry.
    /// </summary>
    IEnumerator PostScoreCoroutine(int score)
    {
        yield return CheckInitStatus();

        Debug.Log("Posting score to Buddy");

        headers["Authorization"] = "Buddy " + userAccessToken;

        var args = new Dictionary<string, string>();

        var data = "{ value: { score: " + score + " }}";
        // The batch request's 'Key' is filled with appKey; the score goes in the value object.
        var requests = string.Format("{{requests: \"[{{'Key': '{0}', 'Method':'PUT', 'Path': '{1}', 'Parameters': {2}}}]\"}}", appKey, "/metadata/app/data_" + userId, data);

        args.Add("value", "{ score: " + score + " }");

        var www = rest.Post("/batch", requests, headers);
        yield return www;

        // The cached entry takes GameStateManager.HighScore rather than the posted value; nothing
        // changes when this user is not in scoreCache.
        if (OwnScore != null)
        {
            var entry = OwnScore as Dictionary<string, object>;
            var user = entry["user"] as Dictionary<string, object>;
        user["score"] = GameStateManager.HighScore;
        OwnScore = entry;
    }
    }

    /// <summary>
    /// limit and skip become the paging token; callback receives scoreCache, and wwwCallback goes
    /// to the singleton's StartCoroutine overload.
    /// </summary>
    public static void GetScores(int limit = 10, int skip = 0, Action<List<object>> callback = null, REST.WWWDelegate wwwCallback = null)
    {
        MonoSingleton<BuddyHelper>.Instance.StartCoroutine<WWW>(MonoSingleton<BuddyHelper>.Instance.GetScoresCoroutine(limit, skip, callback), (www) =>
        {
            if (wwwCallback != null)
                wwwCallback(www);
        });
    }

    /// <summary>
    /// Builds the leaderboard in two requests: a page of data_ score keys, then one batch of user
    /// lookups for names. Entries with a positive score are kept in rank order, and the shared
    /// scoreCache list is refilled in place.
    /// </summary>
    IEnumerator GetScoresCoroutine(int limit, int skip, Action<List<object>> callback)
    {
        yield return CheckInitStatus();

        Debug.Log("Buddy: GetScores...");

        headers["Authorization"] = "Buddy " + (!string.IsNullOrEmpty(userAccessToken) ? userAccessToken : appAccessToken);
        // %5F and %3B are the URL-encoded '_' and ';', so limit 10 and skip 20 send keyPrefix
        // data_ and pagingToken 10;20.
        var www = rest.Get("/metadata/app?keyPrefix=data%5F&valuePath=score&sortOrder=-value&pagingToken=" + limit + "%3B" + skip, headers); //simple request
        yield return www;

        if (String.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.text);

            var data = Json.Deserialize(www.text) as Dictionary<string, object>;
            var results = ((Dictionary<string, object>) data["result"])["pageResults"] as List<object>;
            var status = (long) data["status"];

            Debug.Log("Buddy: GetScores status " + status);
            if (status >= 200 && status <= 202)
            {
                var _scoreCache = new List<object>();

                var scores = new List<long>();
                var batch = new List<object>();
                var index = 0;
                for (var i = 0; i < results.Count; i++)
                {
                    var result = results[i] as Dictionary<string, object>;
                    var score = (long) (result["value"] as Dictionary<string, object>)["score"];
                    // Remove(0, 5) drops the 5-character data_ prefix, leaving the user id.
                    var _userId = result["key"].ToString().Remove(0, 5);

                    //No longer on LB if it's negative
                    if (score > 0)
                    {
                        IDictionary<string, object> request = new Dictionary<string, object>();
                        // Batch keys count only kept entries, so key n matches scores[n] even when
                        // non-positive scores are skipped. Example: scores 50, 0, 30 give key 0
                        // for 50 and key 1 for 30.
                        request["Key"] = index++;
                        request["Method"] = "GET";
                        request["Path"] = "/users/" + _userId;
                        request["Parameters"] = new Dictionary<string, object>();

                        batch.Add(request);
                        scores.Add(score);
                    }
                    //If we're on the leaderboard, but score is negative, we need to reset
                    else if (!string.IsNullOrEmpty(userId) && userId.Equals(_userId))
                    {
                        scoreNeedsReset = true;
                    }
                }

                var batchJson = Json.Serialize(batch);
                // The batch array is sent as a single-quoted string; a page with no positive
                // scores still sends an empty batch.
                var batchRequestData = "{requests: '" + batchJson + "'}";
                var batchWWW = rest.Post("/batch", batchRequestData, headers);
                yield return batchWWW;

                var batchResult = Json.Deserialize(batchWWW.text) as Dictionary<string, object>;
                var batchStatus = String.IsNullOrEmpty(batchWWW.error) ? (long)batchResult["status"] : 0;

                if (batchStatus >= 200 && batchStatus <= 202)
                {
                    var pageResults = ((Dictionary<string, object>)batchResult["result"])["results"] as List<object>;

                    for (var i = 0; i < pageResults.Count; i++)
                    {
                        var pageResult = pageResults[i] as Dictionary<string, object>;
                        var userResult = pageResult["result"] as Dictionary<string, object>;
                        var key = int.Parse(pageResult["key"].ToString());

                        var name = string.Empty;
                        var hasFirstName = userResult.ContainsKey("firstName");
                        var hasLastName = userResult.ContainsKey("lastName");

                        // Names become first name plus last initial, e.g. Ann and Lee give "Ann
                        // L."; with only a last name, Trim turns " L." into "L."; with neither,
                        // userName is used.
                        if (hasFirstName || hasLastName)
                        {
                            if (hasFirstName)
                                name += userResult["firstName"];

                            if (hasLastName)
                                name += " " + userResult["lastName"].ToString()[0] + ".";

                            name = name.Trim();
                        }
                        else
                        {
                            name = userResult["userName"].ToString();
                        }

                        var _userId = userResult["id"].ToString();

                        userCache[_userId] = name;

                        if (!string.IsNullOrEmpty(userId) && userId.Equals(_userId))
                        {
                            // The key is this entry's position once the sort below restores the
                            // ranking order.
                            ownScoreIndex = key;
                            // ResolveScoresGlobal gets this user's fetched score narrowed to int.
                            GameStateManager.ResolveScoresGlobal((int)scores[key]);
                        }

                        var entry = new Dictionary<string, object>();
                        var user = new Dictionary<string, object>();
                        user.Add("name", name);
                        user.Add("score", scores[key]);

                        entry.Add("id", _userId);
                        entry.Add("user", user);
                        entry.Add("key", key);

                        _scoreCache.Add(entry);
                    }

                    _scoreCache.Sort(delegate(object x, object y)
                                    {
                                        int a = (int)((Dictionary<string, object>)x)["key"];
                                        int b = (int)((Dictionary<string, object>)y)["key"];
                                        return a.CompareTo(b);
                                    });
                    
                    // Clear and AddRange keep the same list object, so holders of scoreCache see
                    // the new entries. A failed lookup batch leaves the old entries, and the
                    // callback below still receives them.
                    scoreCache.Clear();
                    scoreCache.AddRange(_scoreCache);
                }

                if (callback != null)
                    callback(scoreCache);
            }
        }
    }

    /// <summary>
    /// Results arrive only through callback, which is skipped when either batch fails.
    /// </summary>
    public static void GetFriendsScores(string[] friendIds, Action<long[]> callback = null)
    {
        MonoSingleton<BuddyHelper>.Instance.StartCoroutine(MonoSingleton<BuddyHelper>.Instance.GetFriendsScoresCoroutine(friendIds, callback));
    }

    /// <summary>
    /// Resolves each friend's social id to a backend id through fbid_ metadata, then reads each
    /// found user's data_ score. Batch keys are the friend's index, so scores line up with
    /// friendIds, and anyone without a mapping or score stays -1. Example: friends a, b, c with
    /// only b mapped send one score request, with key 1, and yield [-1, s, -1].
    /// </summary>
    IEnumerator GetFriendsScoresCoroutine(string[] friendIds, Action<long[]> callback)
    {
        long[] scores = new long[friendIds.Length];

        for (var i = 0; i < scores.Length; i++)
        {
            scores[i] = -1;
        }

        var batch = new List<object>();
        for (var i = 0; i < friendIds.Length; i++)
        {
            IDictionary<string, object> request = new Dictionary<string, object>();
            request["Key"] = i;
            request["Method"] = "GET";
            request["Path"] = "/metadata/app/fbid_" + friendIds[i];
            request["Parameters"] = new Dictionary<string, object>();

            batch.Add(request);
        }

        var batchJson = Json.Serialize(batch);
        var batchRequestData = "{requests: '" + batchJson + "'}";

        Debug.Log("Batch: " + batchRequestData);

        var batchWWW = rest.Post("/batch", batchRequestData, headers);
        yield return batchWWW;

        var batchResult = Json.Deserialize(batchWWW.text) as Dictionary<string, object>;
        var batchStatus = String.IsNullOrEmpty(batchWWW.error) ? (long)batchResult["status"] : 0;

        if (batchStatus >= 200 && batchStatus <= 202)
        {
            var pageResults = ((Dictionary<string, object>)batchResult["result"])["results"] as List<object>;

            Debug.Log(batchWWW.text);
            //success now get the scores

            var buddyIds = new string[friendIds.Length];
            //parse out buddyIds first

            for (var i = 0; i < pageResults.Count; i++)
            {
                var pageResult = pageResults[i] as Dictionary<string, object>;
                // Entries without a result have no mapping and are skipped, leaving that friend's
                // id null.
                if (pageResult.ContainsKey("result"))
                {
                    var userResult = pageResult["result"] as Dictionary<string, object>;
                    var key = int.Parse(pageResult["key"].ToString());
                    var id = userResult["value"].ToString();

                    buddyIds[key] = id;
                }
            }

            batch.Clear();

            for (var i = 0; i < buddyIds.Length; i++)
            {
                // Only friends with an id get a score request; the key keeps the friend's index.
                if (!string.IsNullOrEmpty(buddyIds[i]))
                {
                    IDictionary<string, object> request = new Dictionary<string, object>();
                    request["Key"] = i;
                    request["Method"] = "GET";
                    request["Path"] = "/metadata/app/data_" + buddyIds[i];
                    request["Parameters"] = new Dictionary<string, object>();

                    batch.Add(request);
                }
            }


            batchJson = Json.Serialize(batch);
            batchRequestData = "{requests: '" + batchJson + "'}";

            Debug.Log("Batch: " + batchRequestData);

            batchWWW = rest.Post("/batch", batchRequestData, headers);
            yield return batchWWW;

            batchResult = Json.Deserialize(batchWWW.text) as Dictionary<string, object>;
            batchStatus = String.IsNullOrEmpty(batchWWW.error) ? (long)batchResult["status"] : 0;

            if (batchStatus >= 200 && batchStatus <= 202)
            {
                pageResults = ((Dictionary<string, object>)batchResult["result"])["results"] as List<object>;

                Debug.Log(batchWWW.text);

                for (var i = 0; i < pageResults.Count; i++)
                {
                    var pageResult = pageResults[i] as Dictionary<string, object>;

                    if (pageResult.ContainsKey("result"))
                    {
                        var userResult = pageResult["result"] as Dictionary<string, object>;
                        var key = int.Parse(pageResult["key"].ToString());
                        var score = long.Parse((userResult["value"] as Dictionary<string, object>)["score"].ToString());

                        // Each found score overwrites the -1 default at the friend's index.
                        scores[key] = score;

                        Debug.Log("score: " + score);
                    }
                }

                if (callback != null)
                    callback(scores);
            }
        }
    }

    public static void GetMetadata(string key, Action<Dictionary<string, object>> onDone = null)
    {
        MonoSingleton<BuddyHelper>.Instance.StartCoroutine(MonoSingleton<BuddyHelper>.Instance.GetMetadataCoroutine(key, onDone));
    }

    /// <summary>
    /// Reads one of the user's metadata values with the user token. Unlike most coroutines here, it
    /// neither checks initialization nor inspects the status. It passes the whole deserialized
    /// response to onDone only when the request has no transport error.
    /// </summary>
    IEnumerator GetMetadataCoroutine(string key, Action<Dictionary<string, object>> onDone)
    {
        headers["Authorization"] = "Buddy " + userAccessToken;

        var www = rest.Get("/metadata/" + userId + "/" + key, headers);
        yield return www;

        if (String.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.text);

            var result = Json.Deserialize(www.text) as Dictionary<string, object>;

            if (onDone != null)
                onDone(result);
        }
    }

    public static void PostMetadata(string key, Dictionary<string, object> data, Action onDone = null, REST.WWWDelegate wwwCallback = null)
    {
        MonoSingleton<BuddyHelper>.Instance.StartCoroutine<WWW>(MonoSingleton<BuddyHelper>.Instance.PostMetadataCoroutine(key, data, onDone), (www) =>
        {
            if (wwwCallback != null)
                wwwCallback(www);
        });
    }

    /// <summary>
    /// Writes a dictionary as the user's metadata value under key, using a one-entry batch PUT;
    /// onDone runs only when the request has no transport error.
    /// </summary>
    IEnumerator PostMetadataCoroutine(string key, Dictionary<string, object> data, Action onDone)
    {
        yield return CheckInitStatus();

        headers["Authorization"] = "Buddy " + userAccessToken;

        // Double quotes become single quotes so the JSON fits inside the double-quoted requests
        // string, e.g. {"a":1} becomes {'a':1}.
        var value = "{ value: " + Json.Serialize(data).Replace('"', '\'') + "}";
        var requests = string.Format("{{requests: \"[{{'Key': '0', 'Method':'PUT', 'Path': '/metadata/{0}/{1}', 'Parameters': {2}}}]\"}}", userId, key, value);

        Debug.Log("request:" + requests);

        var www = rest.Post("/batch", requests, headers);
        yield return www;

        if (String.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.text);
            if (onDone != null)
                onDone();
        }
    }

    /// <summary>
    /// In this overload, data is inserted verbatim as the value, so it must already be quoted to
    /// fit inside the double-quoted batch string.
    /// </summary>
    IEnumerator PostMetadataCoroutine(string key, string data, Action onDone)
    {
        yield return CheckInitStatus();

        headers["Authorization"] = "Buddy " + userAccessToken;

        var value = "{ value: " + data + "}";
        var requests = string.Format("{{requests: \"[{{'Key': '0', 'Method':'PUT', 'Path': '/metadata/{0}/{1}', 'Parameters': {2}}}]\"}}", userId, key, value);

        Debug.Log("request:" + requests);

        var www = rest.Post("/batch", requests, headers);
        yield return www;

        if (String.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.text);
            if (onDone != null)
                onDone();
        }
    }

    /// <summary>
    /// Logs a nested dictionary for debugging, indenting each nesting level by four more spaces and
    /// printing one line per list item. Only values that are Dictionary&lt;K, V&gt; or
    /// List&lt;V&gt; are expanded; everything else is logged in its string form.
    /// </summary>
    public void EnumerateDictionary<K, V>(IDictionary<K, V> dict, int padding = 0)
    {
        var padStr = string.Empty;
        for (var i = 0; i < padding; i++)
            padStr += " ";

        foreach (var pair in dict)
        {
            if (pair.Value is Dictionary<K, V>)
            {
                Debug.Log(padStr + pair.Key + ": {");
                EnumerateDictionary(pair.Value as IDictionary<K, V>, padding + 4);
                Debug.Log(padStr + "}");
            }
            else if (pair.Value is List<V>)
            {
                var nestedPad = padStr + "    ";

                Debug.Log(padStr + pair.Key + ": {");
                
                var list = pair.Value as List<V>;
                for (var i = 0; i < list.Count; i++)
                {
                    Debug.Log(nestedPad + list[i]);
                }

                Debug.Log(padStr + "}");
            }
            else
            {
                Debug.Log(padStr + pair.Key + ": " + pair.Value);
            }
        }
    }
}
