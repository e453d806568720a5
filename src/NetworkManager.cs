/*
 * Runs the game's connection to its backend: at start-up it pings a list of server URLs until one
 * answers, then authenticates the device and copies the limits and feature switches from the reply
 * into static fields. Requests are queued as nested NetworkRequest objects, ordered by priority
 * and then by age. A coroutine started on reconnect sends and polls the queued requests within a
 * small per-frame time budget, retrying failures with growing timeouts until an error label raises
 * the restart dialog. All requests share one header dictionary, so auth and cookie headers copied
 * from replies reach later requests, and finished WWW objects are disposed in Update. Helpers
 * cover server-corrected time, resource-to-skull pricing, text sanitizing, base64 and compression,
 * and payload encryption.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Lives as one persistent instance (see InitInstance); static fields carry the chosen server,
/// request limits and feature switches so other code reads them without the instance, while the
/// queue, headers and player identity sit on the instance.
/// </summary>
public class NetworkManager : MonoBehaviour
{
    /// <summary>
    /// Keys of m_MonetizationDataForResourceToSkulls; in this class only TIME_BUILDING, TIME, GOLD
    /// and RUM receive tables, and NONE stands for a server key that matches none of them, which is
    /// then ignored.
    /// </summary>
    public enum ResourceToSkullsType
    {
        NONE,
        TIME,
        TIME_BUILDING,
        GOLD,
        RUM,
        TIME_TUTORIALS,
        COUNTRY_COINS
    }

    internal static bool noAuthenticate = false;
    internal static bool m_OfflineMode = false;
    internal static string androidBundleID = "group.com.zalrizo.gangofpirates";
                                                                // bundle ID to keep storage shared between shooter and game
    internal static string androidGroupID = "YOUR_APP_GROUP_ID";
    /// <summary>
    /// Built once from the bundle's major and minor numbers joined straight onto the path;
    /// ApplyParameters replaces it with a non-empty s3_bucketv_&lt;major&gt;_&lt;minor&gt;
    /// parameter, and NetworkRequest.IsCDN treats any URL containing it as a storage download.
    /// </summary>
    internal static string generalURL = "https://config.gameserver.example/configdataver"+CurrentBundleVersion.major+CurrentBundleVersion.minor;
                                                                // URL of the configuration storage

    internal static string m_ClientVersion = string.Empty;     // Actual client version (which is used for ping)
    internal static string m_UpdateURL = string.Empty;         // URL to the store (can be pointing to opened web too)
    internal static bool m_ActualVersion = false;              // Set once the server parameters have been applied
    private static Regex banned_emoji = new Regex(@"\uD83D[\uDE00-\uDE8F]|\uD83C[\uDE00-\uDE3F]|\uD83C[\uDF00-\uDFFF]|\uD83D[\uDC00-\uDDFF]|[\u2700-\u27Bf]|\uD83D[\uDE80-\uDEFF]|\uD83C[\uDDE0-\uDDFF]|\uD83D[\uDC00-\uDF0F]|[\u2600-\u26ff]");                           
                                                                // RegEx looking for Unicode emojis (past U+FFFF as their UTF-16 surrogate pairs)
    internal static List<KeyValuePair<string, string>> Servers;
                                                                // list with all web services accessible now
    internal static string ServerURL = string.Empty;           // Server URL of what service we will work
    /// <summary>
    /// Stays within 0 to Servers.Count - 1 because SetServerIndex clamps; PingServers advances it
    /// when a server does not answer.
    /// </summary>
    internal static int ServerIndex = 0;                        // Index in the array of what service we work
    /// <summary>
    /// Taken from the X-CS-SCHEMA header of a ping reply and reset to 0 before each ping round, so
    /// a server that omits the header keeps request bodies and replies unencrypted.
    /// </summary>
    internal static int useSequenceHashSecurity = 0;            // Schema reported by the server; 1 or more encrypts the payloads
    /// <summary>
    /// Overridden by the reqto app parameter and clamped to 10–60 seconds; posted backend requests
    /// time out after this many seconds without progress.
    /// </summary>
    internal static float MaxTimeout = 30f;                     // Timeout for requests with no feedback at all
    /// <summary>
    /// Overridden by reqtoget and clamped to 3–60; other requests wait TimeoutStep × (retryCount +
    /// 1) seconds, capped at 60.
    /// </summary>
    internal static float TimeoutStep = 5f;                     // To calculate timeout of next request if previous timed out
    /// <summary>
    /// Overridden by reqmax and clamped to 1–30; UpdateNetworkQueue starts no new request while
    /// this many are counted as outstanding.
    /// </summary>
    internal static int MaxActivityCount = 15;                  // Max requests sent at the same time
    /// <summary>
    /// MaxErrors
    /// </summary>
    internal static int MaxErrors = 8;                          // Number of errors before disconnect
    /// <summary>
    /// ChatInterval
    /// </summary>
    internal static float ChatInterval = 3.0f;                  // Interval between chat messages
    /// <summary>
    /// ChatMax
    /// </summary>
    internal static int ChatMax = 160;                          // Max chars in one chat message

    /// <summary>
    /// While true a failed /auth request stays queued and is retried; when false it is answered
    /// with "offline" and dropped. Awake sets it to true.
    /// </summary>
    private static bool retryAuthentication = true;
    /// <summary>
    /// Server clock minus local clock, measured in OnAuthenticationResponse; zero until then and
    /// reset to zero at the start of each auth reply.
    /// </summary>
    private static TimeSpan serverTimeDiff = TimeSpan.Zero;

    /// <summary>
    /// Feature switches read from app parameters in ApplyParameters; a missing key leaves the
    /// current value, except TournamentsEnabled, which is reset to false before its key is read.
    /// </summary>
    internal static bool LighthouseEnabled = true;
    internal static bool ToplistsEnabled = true;
    internal static bool ReplaysEnabled = true;
    internal static bool MatchmakingEnabled = true;
    internal static bool AttacksEnabled = true;
    internal static bool GangCreationEnabled = true;
    internal static bool TournamentsEnabled = false;
    internal static bool ChatEnabled = true;
    internal static bool HelpshiftEnabled = true;
    internal static bool AdvertsEnabled = false;
    internal static bool EmailFriendRequestsEnabled = true;

    internal static bool UseDevServer = false;                  // the client talks to the development server
    internal static bool UseStagingServer = false;              // the client talks to the staging server

    /// <summary>
    /// Raised after the connection flag flips to connected, after it flips to disconnected, and
    /// after each authentication reply is handled.
    /// </summary>
    internal static System.Action onReconnect;
    internal static System.Action onDisconnect;
    internal static System.Action onAuthenticated;

    /// <summary>
    /// Set in OnAuthenticationResponse even when the reply does not parse; cleared by Awake and by
    /// OnDestroy of the live instance.
    /// </summary>
    internal static bool m_Initialized = false;                // NetworkManager is correctly initialized and ready to interact with backend

    /// <summary>
    /// Changed only by ConnectionStatusChanged and DisconnectedFromNetwork, which also raise
    /// onReconnect or onDisconnect.
    /// </summary>
    private bool isConnectedToNetwork; // cached value so that we can get an event when this value changes
    /// <summary>
    /// Prevents a second UpdateNetworkQueue coroutine; the coroutine clears it when it stops after
    /// an error that raised a dialog.
    /// </summary>
    private bool m_WorkInProgress;                              // true once the network queue runs
    private bool m_Suspended;

    /// <summary>
    /// Real time of the last touch or loading screen; Update shows the idle dialog when it is more
    /// than four minutes old.
    /// </summary>
    private float lastStopWatch;
    /// <summary>
    /// Holds the idle dialog so Update creates it only once while the player stays idle.
    /// </summary>
    private GameObject idleDialog;

    /// <summary>
    /// NetworkManager which is created when the game starts
    /// </summary>
    private static NetworkManager m_Instance = null;
    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static NetworkManager Instance
    {
        get { return m_Instance; }
    }

    /// <summary>
    /// AttemptAuthentication waits while this is true, so /auth goes to the server the pings
    /// settled on.
    /// </summary>
    internal bool m_PingInProgress;                             // true while the servers are pinged
    private bool _internetReachbleCachedValue;

    #region Network Queue
    /// <summary>
    /// Next request id; each NetworkRequest takes the current value and increments it, so ids start
    /// at 0 and grow by one.
    /// </summary>
    internal static int plastRequest = 0;

    /// <summary>
    /// WWW objects handed over by DestroyDownload; FreeJunkNWW disposes each one in Update once it
    /// reports done.
    /// </summary>
    private static List<WWW> downloadsInUse = new List<WWW> ();
    public static int bytesDownloadFailed = 0;
    public static int bytesDownloadSucceeded = 0;
    #endregion

    /// <summary>
    /// Set from the stcky parameter; when true a SET-COOKIE reply header is copied into the shared
    /// COOKIE request header.
    /// </summary>
    private bool useCookies = true;
    private bool accountResetFinished = true;
    /// <summary>
    /// Shared by every request the manager builds: NetworkRequest keeps this same dictionary, so
    /// the auth token and cookie written here after a reply reach queued requests too.
    /// </summary>
    private Dictionary<string, string> headers = new Dictionary<string, string>();
    private string _playerId = string.Empty;
    private string _SupportId = string.Empty;
    private string _memberKey = string.Empty;                   // social account linked to the player, from the auth reply
    /// <summary>
    /// Frame number of the cached reachability value; -1 never matches Time.frameCount, so the
    /// first call always reads it.
    /// </summary>
    private int _internetReachableStateCachedFrame = -1;
    /// <summary>
    /// Hash of the streamed dataset file, computed in AttemptAuthentication; left empty when the
    /// file cannot be read.
    /// </summary>
    internal string currentDatasetHash = string.Empty;
    /// <summary>
    /// Value of the datasetHash app parameter, or empty when the server does not send it.
    /// </summary>
    internal string datasetHash = string.Empty;
    /// <summary>
    /// Set from a finished request just before its callback runs, which lets
    /// OnAuthenticationResponse find its own request with IsThisRequest.
    /// </summary>
    internal int lastRequestId = -1;    // negative value when nothing happend

    /// <summary>
    /// Pending and in-flight requests, kept sorted by CompareNetworkQueue after each insert; a
    /// request leaves once UpdateNetworkQueue has handled its reply or cancellation.
    /// </summary>
    private List<NetworkRequest> reqQueue = new List<NetworkRequest> ();                // list of requests
    private List<DeltaDNA.EventBuilder> errorEvents = new List<DeltaDNA.EventBuilder>();
                                                                // Used to hold the events so we can send then once DeltaDNA
                                                                // is reinitialised after a connection error dialog

    #region Buildings and traps refresh

    internal Dictionary<ResourceToSkullsType, JSONObject> m_MonetizationDataForResourceToSkulls =
        new Dictionary<ResourceToSkullsType, JSONObject> ();

    /// <summary>
    /// Created on first use by CensorText or HasBadWords from HardCodedJson.censoredWords.
    /// </summary>
    private Censor m_Censor;

    #endregion

    /// <summary>
    /// Strips emoji from the focused UI input field in place; does nothing when no field is
    /// focused.
    /// </summary>
    internal static void RemoveEmoji ()
    {
        if (UIInput.current)
            UIInput.current.value = banned_emoji.Replace (UIInput.current.value, string.Empty);
    }
    /// <summary>
    /// Remove emojis and other unicode characters.
    /// </summary>
    /// <returns>The text without emojis.</returns>
    internal static string RemoveEmoji (string input, string replacement = "")
    {
        return banned_emoji.Replace (input, replacement);
    }
    #region SERVER
    internal static int ServerIdInUse() {
        return ServerIndex;
    }

    /// <summary>
    /// Sets the index of the server.
    /// </summary>
    /// <param name="index">Index.</param>
    internal static void SetServerIndex (int index)
    {
        // Clamps rather than wraps: with two servers, asking for index 2 gives 1, which
        // PingServers reads as having run out of servers.
        ServerIndex = Mathf.Clamp (index, 0, Servers.Count - 1);
    }
    #endregion

    internal bool NetworkWorking ()
    {
        return isConnectedToNetwork;
    }

    /// <summary>
    /// Gets a value indicating whether no account reset is pending.
    /// </summary>
    internal bool AccountResetFinished ()
    {
        return accountResetFinished;
    }

    /// <summary>
    /// Gets the player id.
    /// </summary>
    /// <returns>The player id.</returns>
    internal string PlayerId ()
    {
        return _playerId;
    }

    /// <summary>
    /// Gets the support id.
    /// </summary>
    /// <returns>The support id.</returns>
    internal string SupportId ()
    {
        return _SupportId;
    }

    /// <summary>
    /// Gets the social account (Facebook id) that the server linked to this player on authentication.
    /// </summary>
    /// <returns>The member key, empty when the account has none.</returns>
    internal string GetMemberKey ()
    {
        return _memberKey;
    }

    #region Unity event callbacks
    /// <summary>
    /// Keeps the first NetworkManager: a later copy destroys its own GameObject and returns false,
    /// so its Awake stops before touching shared state.
    /// </summary>
    private bool InitInstance ()
    {
        if (m_Instance != null) 
        {
            Destroy (gameObject);
            return false;
        } 

        ToolKit.DontDestroyOnLoad (gameObject);

        m_Instance = this;
        return true;
    }

    /// <summary>
    /// Pings the servers until one of them answers, moving to the next server when none of the pings succeed.
    /// </summary>
    private IEnumerator PingServers ()
    {
        m_PingInProgress = true;
        bool reachedServer = false;

        while (!reachedServer) {
            // Reset per round so only the answering server's header sets the schema.
            useSequenceHashSecurity = 0;
            float pingStart = Time.realtimeSinceStartup;
            // Each round fires four identical pings at the current server and accepts the first
            // that finishes without an error.
            WWW[] pings = new WWW[4];
            for (int i = 0; i < 4; i++) {
                pings [i] = new WWW (ServerURL + "/ping");
            }

            // Polls once per frame until a ping succeeds, all four fail, or 20 seconds of real
            // time pass.
            while (!reachedServer && Time.realtimeSinceStartup < pingStart + 20f) {
                yield return null;

                // Counted afresh each frame; only pings that are done with an error count, so
                // reaching 4 means every ping has failed.
                int failedPings = 0;
                for (int i = 0; i < 4; i++) {
                    WWW ping = pings [i];
                    if (!ping.isDone)
                        continue;

                    if (string.IsNullOrEmpty (ping.error)) {
                        Dictionary<string, string> responseHeaders = ping.responseHeaders;
                        if (responseHeaders != null && responseHeaders.ContainsKey ("X-CS-SCHEMA")) {
                            // A header that does not parse leaves the schema at 0, since TryParse
                            // writes 0 on failure.
                            int.TryParse (responseHeaders ["X-CS-SCHEMA"], out useSequenceHashSecurity);
                        }
                        reachedServer = true;
                        break;
                    }
                    failedPings++;
                }

                if (failedPings == 4)
                    break;
            }

            // Logs the collected error texts; pings still running at the 20-second limit have no
            // error and add nothing.
            if (!reachedServer) {
                string errors = string.Empty;
                for (int i = 0; i < 4; i++) {
                    if (pings [i].error != null) {
                        errors = errors + pings [i].error + "\n";
                    }
                }
                if (!string.IsNullOrEmpty (errors)) {
                    UnityEngine.Debug.LogError ("Ping to host " + ServerURL + " failed with: " + errors);
                }
            }

            // Pings go to DestroyDownload rather than being disposed here, since some may still be
            // running after the time limit.
            for (int i = 0; i < 4; i++) {
                DestroyDownload (pings [i]);
                pings [i] = null;
            }

            if (!reachedServer) {
                int previousIndex = ServerIdInUse ();
                // SetServerIndex clamps, so an unchanged index means the last server has also
                // failed and the connection error dialog ends the search.
                SetServerIndex (ServerIdInUse () + 1);
                if (previousIndex != ServerIdInUse ()) {
                    ServerURL = Servers [ServerIdInUse ()].Value;
                } else {
                    Instance.ThrowErrorDialog ("CONNECTION_ERROR", string.Empty);
                    yield break;
                }
                yield return null;
            }
        }

        m_PingInProgress = false;
    }

    /// <summary>
    /// Runs the start-up sequence: server list, ping coroutine, client version, language, then
    /// authentication, which itself waits for the pings to finish.
    /// </summary>
    private void Awake ()
    {
        if (!InitInstance ())
            return;

        m_Initialized = false;
        lastStopWatch = Time.realtimeSinceStartup;

        Servers = new List<KeyValuePair<string, string>> ();
        Servers.Add (new KeyValuePair<string, string> ("App Store", "https://api.gameserver.example"));
        Servers.Add (new KeyValuePair<string, string> ("App Store", "https://203.0.113.10"));
        // A non-empty GAME_SERVER_URL environment variable replaces both built-in servers with
        // that single URL.
        string serverOverride = Environment.GetEnvironmentVariable ("GAME_SERVER_URL");
        if (!string.IsNullOrEmpty (serverOverride)) {
            Servers.Clear ();
            Servers.Add (new KeyValuePair<string, string> ("GAME_SERVER_URL", serverOverride));
        }

        // Storage flags start off and are set again from app parameters after authentication.
        PlayerData.ServerUseS3 = false;
        PlayerData.ServerUseCDN = false;
        PlayerData.ServerUseCache = false;

        currentDatasetHash = string.Empty;
        datasetHash = string.Empty;

        SetServerIndex (0);
        ServerURL = Servers [ServerIdInUse ()].Value;
        // Started before authentication; AttemptAuthentication waits on m_PingInProgress.
        StartCoroutine (PingServers ()); 

        Assembly assembly = Assembly.GetExecutingAssembly ();
        if (assembly != null) {
            // Version string of the executing assembly; it is sent as v in /auth and included in
            // the c digest.
            m_ClientVersion = assembly.GetName ().Version.ToString ();
        }
        UnityEngine.Debug.Log ("CLIENT VERSION: " + m_ClientVersion);

        JailbreakDetector.InitJailBreakDetect ();
        LocalDB.HasKey ("offline_id");
        LocalDB.HasKey ("online_profile");
        PlayerPrefs.HasKey ("FirstRun");

        retryAuthentication = true;
        DetermineLanguage ();

        // Authenticate drives LoadingScreen progress steps, so without a loading screen it is
        // deferred until onLoadingScreenCreated fires.
        if (LoadingScreen.instance) {
            Authenticate ();
        } else {
            LoadingScreen.onLoadingScreenCreated += Authenticate;
        }
    }

    /// <summary>
    /// Order of choice: the saved language preference, else the system language, and if that yields
    /// INVALID the two-letter code of the current culture; the result is loaded even if it stays
    /// INVALID.
    /// </summary>
    private void DetermineLanguage ()
    {
        if (LoadingScreen.instance) {
            LoadingScreen.instance.Begin ("LoadLanguage", 0.25f);
        }

        LanguageCode lc = LanguageCode.INVALID;
        if (PlayerPrefs.HasKey ("language")){        
            ToolKit.TryParseEnum (ref lc, PlayerPrefs.GetString ("language"));
        } else {
            lc = Language.LanguageNameToCode (Application.systemLanguage);
        }

        if (lc == LanguageCode.INVALID) {
            var culture = CultureInfo.CurrentCulture;
            string language = culture.TwoLetterISOLanguageName;
            if (language != "iv") { // Invariant Language
                lc = LocalizationSettings.GetLanguageEnum (language);
            }
        }

        Language.LoadLanguageData (lc, true);

        if (LoadingScreen.instance) {
            LoadingScreen.instance.Finish ("LoadLanguage");
        }
    }
    
    /// <summary>
    /// Only the live instance clears the static state, so the duplicate destroyed by InitInstance
    /// does not unset it.
    /// </summary>
    void OnDestroy ()
    {
        if (m_Instance == this) {
            m_Instance = null;
            m_Initialized = false;
            LoadingScreen.onLoadingScreenCreated -= Authenticate;
        }
    }

    /// <summary>
    /// Marks the network usable, makes sure the queue coroutine runs and notifies onReconnect;
    /// called after /auth is queued and after a reply arrives while the flag is false.
    /// </summary>
    private void ConnectionStatusChanged ()
    {
        isConnectedToNetwork = true;
        HandleReconnect ();

        if (onReconnect != null) {
            onReconnect ();
        }
    }

    /// <summary>
    /// Called when a request error raises a dialog while the flag is up; notifies onDisconnect.
    /// </summary>
    private void DisconnectedFromNetwork ()
    {
        isConnectedToNetwork = false;
        HandleDisconnect ();

        if (onDisconnect != null) {
            onDisconnect ();
        }
    }

    /// <summary>
    /// The m_WorkInProgress check keeps a single UpdateNetworkQueue coroutine even when reconnect
    /// fires repeatedly.
    /// </summary>
    private void HandleReconnect ()
    {
        if (!m_WorkInProgress) {
            m_WorkInProgress = true;
            StartCoroutine (UpdateNetworkQueue ());
        }

        UpdateAuthorization ();
    }

    private void HandleDisconnect ()
    {
        UpdateAuthorization ();
    }

    #endregion

    /// <summary>
    /// Reads Application.internetReachability at most once per frame and reuses the value for
    /// further calls in that frame.
    /// </summary>
    internal bool InternetReachable ()
    {
        if (_internetReachableStateCachedFrame != Time.frameCount)
        {
            _internetReachableStateCachedFrame = Time.frameCount;
            _internetReachbleCachedValue = !(Application.internetReachability == NetworkReachability.NotReachable);
        }
        return _internetReachbleCachedValue;
    }

    #region Authentication

    /// <summary>
    /// Authenticate to backend
    /// </summary>
    internal void Authenticate ()
    {
        // Unsubscribes first so authentication starts once, whether called directly from Awake or
        // through the loading screen event.
        LoadingScreen.onLoadingScreenCreated -= Authenticate;
        StartCoroutine (AttemptAuthentication ());
    }

    /// <summary>
    /// Attempts the authentication so we can access the rest of the backend.
    /// </summary>
    /// <returns>The authentication.</returns>
    private IEnumerator AttemptAuthentication ()
    {
        // Waits for PingServers so ServerURL and the encryption schema are settled before /auth is
        // built.
        while (m_PingInProgress) {
            yield return null;
        }

        if (LoadingScreen.instance) {
            LoadingScreen.instance.Begin ("AuthenticationPre", 0.5f);
        }

        // Clears headers left by an earlier session, including X-CS-Auth and the cookie, before
        // the Basic credentials are added.
        headers.Clear ();
        string deviceIdentifier = SystemInfo.deviceUniqueIdentifier;
        string userAgent = string.Empty;
        // The Basic credentials are the device id and a digest derived from it, joined by a colon
        // and base64 encoded; OnAuthenticationResponse removes this header again.
        string salt = Cryptography.base26sha1 ("rog" + deviceIdentifier + deviceIdentifier);
        headers.Add ("Authorization", "Basic " + Convert.ToBase64String (System.Text.Encoding.ASCII.GetBytes (deviceIdentifier + ":" + salt)));

        string in_backupId = string.Empty;
        // A playerId.json in persistent storage supplies bckid; a missing file or a missing
        // playerid field sends it empty.
        string backupIdFilePath = Path.Combine (Application.persistentDataPath, "playerId.json");
        if (File.Exists (backupIdFilePath)) {
            JSONObject bckJSON = new JSONObject (File.ReadAllText (backupIdFilePath));
            if (bckJSON != null) {
                if (bckJSON.HasField ("playerid")) {
                    in_backupId = bckJSON ["playerid"].str;
                }
            }
        }

        string storeId = "00000";

        if (LoadingScreen.instance) {
            LoadingScreen.instance.Begin ("Hashing", 1.0f);
        }
        // In the editor the client sends p as gpa with a fixed h; on a device it hashes the
        // packaged game assembly read from inside the Android package, sends p as ga, and sends
        // "FAILED " plus the read error as h when the read fails.
        string client_sign = "gpa";
        string binHash = "editor-android";
        currentDatasetHash = string.Empty;

        if (!Application.isEditor) {
            string dllpath = "jar:file://" + Application.dataPath + "!/assets/bin/Data/Managed/Assembly-CSharp.dll";
            WWW dllreader = new WWW (dllpath);
            while (!dllreader.isDone)
                ;
            if (!string.IsNullOrEmpty (dllreader.error)) {
                binHash = "FAILED " + dllreader.error;
            } else {
                binHash = Cryptography.base26sha1 (dllreader.text);
            }
            client_sign = "ga";
        }

        string pathDatasetFileInStreaming = Path.Combine (Application.streamingAssetsPath, "dataset.zic");
        if (!pathDatasetFileInStreaming.Contains ("://")) {
            pathDatasetFileInStreaming = "file://" + pathDatasetFileInStreaming;
        }
        WWW datasetFile = new WWW (pathDatasetFileInStreaming);
        while (!datasetFile.isDone)
            ;
        // A missing dataset file leaves currentDatasetHash empty without stopping authentication.
        if (string.IsNullOrEmpty (datasetFile.error)) {
            currentDatasetHash = Cryptography.base26sha1 (datasetFile.text);
        }

        if (LoadingScreen.instance) {
            LoadingScreen.instance.Finish ("Hashing");
        }

        // Round-trip ISO 8601 UTC time; it is sent as localclk and also included in c.
        string localclk = DateTime.UtcNow.ToString ("o");
        // c is a digest over the server URL, all eight other fields sent below and a fixed suffix,
        // so the request carries a value that ties its fields together.
        string c = Cryptography.base26sha1 (ServerURL + m_ClientVersion + userAgent + client_sign + deviceIdentifier + storeId + in_backupId + localclk + binHash + "Auth");

        if (LoadingScreen.instance) {
            LoadingScreen.instance.Finish ("AuthenticationPre");
        }

        if (LoadingScreen.instance) {
            LoadingScreen.instance.Begin ("Authentication", 3.0f);
        }

        // Queued as urgent (noPause), at priority 100000 and with sendNow, so it goes out at once
        // and blocks new sends later in the same queue pass until it is answered.
        BeginNetworkRequest ("/auth", new Hashtable {
            {
                "v",
                m_ClientVersion
            },
            {
                "a",
                userAgent
            },
            {
                "d",
                deviceIdentifier
            },
            {
                "jstr",
                storeId
            },
            {
                "bckid",
                in_backupId
            },
            {
                "localclk",
                localclk
            },
            {
                "h",
                binHash
            },
            {
                "c",
                c
            },
            {
                "p",
                client_sign
            }
        }, OnAuthenticationResponse, true, false, 100000, true);
        // Flags the network as connected, which starts UpdateNetworkQueue to poll the /auth
        // request just sent.
        ConnectionStatusChanged ();
    }

    /// <summary>
    /// Handles the /auth reply, or "offline" when a failed auth is given up: resets identity and
    /// clock offset, reads ids and both parameter lists, measures the clock offset, then marks the
    /// manager initialised and requests the monetization tables.
    /// </summary>
    private void OnAuthenticationResponse (string obj)
    {
        if (LoadingScreen.instance) {
            LoadingScreen.instance.Finish ("Authentication");
        }

        if (LoadingScreen.instance) {
            LoadingScreen.instance.Begin ("AuthenticationPost", 0.5f);
        }

        // From here on requests go without Basic credentials; the X-CS-Auth header copied from
        // this reply before the callback identifies the session instead.
        headers.Remove ("Authorization");
        _playerId = string.Empty;
        _SupportId = string.Empty;
        _memberKey = string.Empty;
        serverTimeDiff = TimeSpan.Zero;

        JSONObject auth = new JSONObject (obj);

        if (auth) {
            _playerId = (!auth.HasField ("playerId")) ? string.Empty : auth ["playerId"].str;
            _SupportId = (!auth.HasField ("support_id")) ? string.Empty : auth ["support_id"].str;
            _memberKey = (!auth.HasField ("facebook_id")) ? string.Empty : auth ["facebook_id"].str;

            if (auth.HasField ("app_parameters")) {
                JSONObject liveOne = auth ["app_parameters"];

                // Turns the server's list of {_id, value} pairs into one object keyed by _id; a
                // non-array value leaves the parameters empty.
                LocalGame.appParameters = new JSONObject (JSONObject.Type.ARRAY);
                if (liveOne.type == JSONObject.Type.ARRAY) {
                    for (int i = 0, counti = liveOne.list.Count; i < counti; i++) {
                        JSONObject pair = liveOne.list [i];
                        LocalGame.appParameters.AddField (pair ["_id"].str, pair ["value"]);
                    }
                }
            } else {
                UnityEngine.Debug.LogError ("Did not get app_parameters!");
            }

            if (auth.HasField ("game_parameters")) {
                JSONObject emergency = auth ["game_parameters"];

                Dictionary<string, JSONObject> emergencyFields = null;

                LocalGame.gameParameters = new JSONObject (JSONObject.Type.ARRAY);

                if (emergency.type == JSONObject.Type.ARRAY) {
                    for (int i = 0, counti = emergency.list.Count; i < counti; i++) {
                        JSONObject pair = emergency.list [i];
                        var pairKey = pair ["_id"].str;
                        if (emergencyFields != null && emergencyFields.ContainsKey (pairKey)) {
                            LocalGame.gameParameters.AddField (pairKey, emergencyFields [pairKey]);
                        } else {
                            LocalGame.gameParameters.AddField (pairKey, pair ["value"]);
                        }
                    }
                }
                // Printing and reparsing gives gameParameters its own copy, with no value objects
                // shared with the reply.
                var key = LocalGame.gameParameters.Print (false);
                LocalGame.gameParameters = new JSONObject (key);
            } else {
                UnityEngine.Debug.LogError ("Did not get game_parameters!");
            }

            // Runs after both parameter sets are in place, since it reads app and game parameters.
            ApplyParameters ();

            if (auth.HasField ("srvclk")) {
                // Any exception while measuring leaves the offset at zero.
                try {
                    DateTime myClockNow = DateTime.UtcNow;
                    DateTime serverClock = ParseDateTimeString (auth ["srvclk"].str);

                    // Correct the clock difference to consider roundtrip(auth request time)/2
                    NetworkRequest connReq = reqQueue.Find (IsThisRequest);
                    // The /auth request is still queued while its callback runs, so IsThisRequest
                    // finds it through lastRequestId.
                    if (connReq != null) {
                        // Adds half the round trip measured from when /auth was sent: a server
                        // clock of T with a 2-second round trip becomes T + 1 s.
                        var clockCorrection = (Time.realtimeSinceStartup - connReq.timeSent) * 0.5;
                        serverClock = serverClock.AddSeconds (clockCorrection);
                    }

                    // Positive when the server is ahead: a corrected server time of 10:00:11
                    // against a local 10:00:00 gives +11 s, which GetCurrentUTCTime adds to local
                    // time.
                    serverTimeDiff = CalculateTimeSpan (serverClock, myClockNow);
                } catch (Exception) {
                }
            }
        }
        EventManager.Instance.AddEvent (PirateEventCreator.LoginEvent (JailbreakDetector.IsDeviceCracked (), true));

        // With a player id from the server, the offline marker is removed and the online profile
        // flag stored.
        if (_playerId != string.Empty) {
            if (LocalDB.HasKey ("offline_id")) {
                LocalDB.DeleteKey ("offline_id");
            }

            if (!LocalDB.HasKey ("online_profile")) {
                LocalDB.SaveString ("online_profile", "1");
            }
        }

        // Set even when the reply carried no player id, so onAuthenticated listeners run for every
        // handled reply.
        m_Initialized = true;
        if (onAuthenticated != null) {
            onAuthenticated ();
        }

        // Installs default skull tables and asks for the server versions now that a session
        // exists.
        UpdateMonetizationConfig ();
        if (LoadingScreen.instance) {
            LoadingScreen.instance.Finish ("AuthenticationPost");
        }
    }
    #endregion
    /// <summary>
    /// Copies server limits and switches into the static fields; keys absent from the parameters
    /// keep the current value, except the storage flag, datasetHash and tournaments, which reset.
    /// </summary>
    private void ApplyParameters ()
    {
        StringBuilder messages = new StringBuilder ();
        string key = "reqto";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject jo = LocalGame.GetAppParameterValue (key);
            MaxTimeout = jo.f;
        }

        key = "reqtoget";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject jo = LocalGame.GetAppParameterValue (key);
            TimeoutStep = jo.f;
        }

        key = "reqmax";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject jo = LocalGame.GetAppParameterValue (key);
            MaxActivityCount = (int)jo.n;
        }

        key = "maxret";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject jo = LocalGame.GetAppParameterValue (key);
            MaxErrors = (int)jo.n;
        }

        key = "chtint";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject jo = LocalGame.GetAppParameterValue (key);
            ChatInterval = jo.f;
        }

        key = "chtmax";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject jo = LocalGame.GetAppParameterValue (key);
            ChatMax = (int)jo.n;
        }

        key = "stcky";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject jo = LocalGame.GetAppParameterValue (key);
            useCookies = jo.b;
        }

        // Clamps run after all limits are read, so an out-of-range server value such as reqto 5
        // becomes 10, and an absent key keeps the current value within the same range.
        MaxTimeout = Mathf.Clamp (MaxTimeout, 10.0f, 60.0f);
        TimeoutStep = Mathf.Clamp (TimeoutStep, 3.0f, 60.0f);
        MaxActivityCount = Mathf.Clamp (MaxActivityCount, 1, 30);
        MaxErrors = Mathf.Clamp (MaxErrors, 2, 32);
        ChatInterval = Mathf.Clamp (ChatInterval, 1.0f, 200.0f);
        ChatMax = Mathf.Clamp (ChatMax, 50, 256);

        key = "use_s3";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject jo = LocalGame.GetAppParameterValue (key);
            bool useS3 = jo.b;
            if (!useS3)
                messages.Append ("NOT ");
            messages.Append ("using Simple Storage Service\n");
            PlayerData.ServerUseS3 = useS3;
        } else {
            PlayerData.ServerUseS3 = false;
        }
        // The key name depends on the bundle version, as s3_bucketv_<major>_<minor>; an empty
        // value keeps the current URL.
        key = "s3_bucketv_" + CurrentBundleVersion.major + "_" + CurrentBundleVersion.minor;
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject jo = LocalGame.GetAppParameterValue (key);
            string url = jo.str;
            if (!string.IsNullOrEmpty(url))
                generalURL = url;
        }

        messages.Append ("S3 Bucket url is ").Append(generalURL).AppendLine();

        key = "datasetHash";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject jo = LocalGame.GetAppParameterValue (key);
            datasetHash = jo.str;
        } else {
            datasetHash = string.Empty;
        }

        key = "lighthouse";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject jo = LocalGame.GetAppParameterValue (key);
            LighthouseEnabled = jo.b;
        }

        messages.Append ("Lighthouse is ").Append(!LighthouseEnabled ? "DISABLED" : "ENABLED").AppendLine();

        key = "toplists";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject jo = LocalGame.GetAppParameterValue (key);
            ToplistsEnabled = jo.b;
        }

        messages.Append ("Toplists are ").Append(!ToplistsEnabled ? "DISABLED" : "ENABLED").AppendLine();
        
        key = "replays";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject jo = LocalGame.GetAppParameterValue (key);
            ReplaysEnabled = jo.b;
        }

        messages.Append ("Replays are ").Append(!ReplaysEnabled ? "DISABLED" : "ENABLED").AppendLine();
        
        key = "store_url";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject jo = LocalGame.GetAppParameterValue (key);
            string storeURL = jo.str;
            if (!string.IsNullOrEmpty (storeURL))
                m_UpdateURL = storeURL;
        }

        messages.Append ("Store url is ").Append(m_UpdateURL).AppendLine();
        
        // Set once this step is reached, whether or not a store URL was sent.
        m_ActualVersion = true;
        
        key = "attacking";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject jo = LocalGame.GetAppParameterValue (key);
            AttacksEnabled = jo.b;
        }

        messages.Append ("Attacks are ").Append(!AttacksEnabled ? "DISABLED" : "ENABLED").AppendLine();

        key = "matchmaking";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject jo = LocalGame.GetAppParameterValue (key);
            MatchmakingEnabled = jo.b;
        }
        
        messages.Append ("Matchmaking is ").Append(!MatchmakingEnabled ? "DISABLED" : "ENABLED").AppendLine();
        
        key = "analytics_url";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject analyticURL   = LocalGame.GetAppParameterValue (key);
            if (analyticURL) {
                var urlAnalytic = analyticURL.str;
                NGAnalyticsSender.m_AnalyticsServer = urlAnalytic;
            }
        }
        key = "analytics_time";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject analyticWaitTime = LocalGame.GetAppParameterValue (key);
            float waitTime = analyticWaitTime.n;
            NGAnalyticsSender.m_WaitTime = waitTime;
        }
        key = "analytics_max";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject analyticMax = LocalGame.GetAppParameterValue (key);
            int max = (int)analyticMax.n;
            NGAnalyticsSender.maxSendAmount = max;
        }
        
        TournamentsEnabled = false;
        key = "tournaments";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject enabled = LocalGame.GetAppParameterValue (key);
            TournamentsEnabled = enabled.b;
        }

        messages.Append ("Tournaments are ").Append(!TournamentsEnabled ? "DISABLED" : "ENABLED").AppendLine();
        
        key = "gang_creation";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject option = LocalGame.GetAppParameterValue (key);
            GangCreationEnabled = option.b;
        }

        messages.Append ("Gang creation is ").Append(!GangCreationEnabled ? "DISABLED" : "ENABLED").AppendLine();
        
        key = "chat";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject enabled = LocalGame.GetAppParameterValue (key);
            ChatEnabled = enabled.b;
        }
        
        messages.Append ("Chat is ").Append(!ChatEnabled ? "DISABLED" : "ENABLED").AppendLine();
        
        key = "daily_mission_poll";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject enabled = LocalGame.GetAppParameterValue (key);
            MissionManager.Instance.dailyMissionPoll = (int)enabled.n;
        }

        // Each leader value defaults to 0 when its game parameter is missing, and all four are
        // passed together.
        int leaderResetBase = 0;
        key = "LEADER_RESET_BASE";
        if (LocalGame.gameParameters != null && LocalGame.gameParameters.HasField (key)) {
            JSONObject jo = LocalGame.GetGameParameterValue (key);
            leaderResetBase = (int)jo.n;
        }

        int leaderResetMax = 0;
        key = "LEADER_RESET_MAX";
        if (LocalGame.gameParameters != null && LocalGame.gameParameters.HasField (key)) {
            JSONObject jo = LocalGame.GetGameParameterValue (key);
            leaderResetMax = (int)jo.n;
        }

        int leaderResetIncrease = 0;
        key = "LEADER_RESET_INCREASE";
        if (LocalGame.gameParameters != null && LocalGame.gameParameters.HasField (key)) {
            JSONObject jo = LocalGame.GetGameParameterValue (key);
            leaderResetIncrease = (int)jo.n;
        }

        int leaderRespawnTime = 0;
        key = "LEADER_RESPAWN_TIME";
        if (LocalGame.gameParameters != null && LocalGame.gameParameters.HasField (key)) {
            JSONObject jo = LocalGame.GetGameParameterValue (key);
            leaderRespawnTime = (int)jo.n;
        }

        if (LeaderManager.Instance)
            LeaderManager.Instance.SetConfigValues (leaderResetBase, leaderResetMax, leaderResetIncrease, leaderRespawnTime);

        key = "BUILDING_SKULL_FINISH";
        if (LocalGame.gameParameters != null && LocalGame.gameParameters.HasField (key)) {
            JSONObject jo = LocalGame.GetGameParameterValue (key);
            GameManager.buildingSkullsEnabled = jo.b;
        }

        /////////////////////// Adverts ///////////////////////        
        key = "adverts";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject enabled = LocalGame.GetAppParameterValue (key);
            AdvertsEnabled = enabled.b;
        }
        
        messages.Append ("Adds are ").Append(!AdvertsEnabled ? "DISABLED" : "ENABLED").AppendLine();

        key = "helpshift";
        if (LocalGame.appParameters != null && LocalGame.appParameters.HasField (key)) {
            JSONObject enabled = LocalGame.GetAppParameterValue (key);
            HelpshiftEnabled = enabled.b;
            if (HelpshiftEnabled) // initialise Helpshift
                GameManager.Instance.InstallHelpshift ();
        }

        messages.Append ("Helpshift is ").Append(!HelpshiftEnabled ? "DISABLED" : "ENABLED").AppendLine();
    }

    /// <summary>
    /// Compares the network queue.
    /// </summary>
    /// <returns>The network queue.</returns>
    /// <param name="p">P.</param>
    /// <param name="n">N.</param>
    internal static int CompareNetworkQueue (NetworkRequest p, NetworkRequest n)
    {
        // Null entries sort first; otherwise higher priority comes first and, at equal priority,
        // the older request.
        if (p == null)
            return -1;
        if (n == null)
            return 1;

        int pp = p.priority;
        int np = n.priority;
        // At equal priority the larger elapsed time wins: a request 5 s old against one 2 s old
        // gives 2.CompareTo(5) = -1, so the older one sorts first.
        if (pp == np) {
            float pe = Time.realtimeSinceStartup - p.creation;
            float ne = Time.realtimeSinceStartup - n.creation;
            return ne.CompareTo (pe);
        } else {
            // The reversed compare puts higher numbers first: p at 100000 against n at 0 gives
            // 0.CompareTo(100000) = -1.
            return np.CompareTo (pp);
        }
    }

    // Safely destroys any WWW objects used by the NetworkManager
    internal static void DestroyDownload (WWW download)
    {
        // Null is ignored; others are not disposed here but by FreeJunkNWW once they report done,
        // so a running transfer is not cut off.
        if (download == null) {
            return;
        }
        downloadsInUse.Add (download);
    }

    /// <summary>
    /// Walks the list backwards so RemoveAt does not shift entries still to be visited.
    /// </summary>
    private void FreeJunkNWW ()
    {
        for (int i = downloadsInUse.Count - 1; i >= 0; i--) {
            WWW w = downloadsInUse [i];
            if (w != null && w.isDone) {
                w.Dispose ();
                downloadsInUse.RemoveAt (i);
            }
        }
    }

    /// <summary>
    /// Hands the request object to its own SendRequest and returns that result, or -1 while a
    /// restart dialog is up.
    /// </summary>
    internal int BeginNetworkRequest (global::NetworkRequest msgObj)
    {
        if (RestartDialog.instance != null) {
            return -1;
        }
        return msgObj.SendRequest ();
    }

    internal int StartNetworkRequest (global::NetworkRequest msgObj)
    {
        return BeginNetworkRequest (msgObj);
    }

    /// <summary>
    /// After the normal send, the matching queued entry is found by id and sent at once instead of
    /// waiting for UpdateNetworkQueue's next pass.
    /// </summary>
    internal int BeginUrgentNetworkRequest (global::NetworkRequest msgObj)
    {
        if (RestartDialog.instance != null) {
            return -1;
        }
        int requestId = StartNetworkRequest (msgObj);
        if (requestId >= 0) {
            NetworkRequest p = reqQueue.Find (req => req.reqId == requestId);
            if (p != null)
                p.SendRequest ();
        }
        return requestId;
    }
    // we should return the request Id so that we can disable it if the object that started it is closed.
    internal int BeginNetworkRequest (string msg, Hashtable data, System.Action<string> success, bool noPause = false, bool isAbsoluteURL = false, int priority = 0, bool sendNow = false) 
    {
        // Returns -1 while a RestartDialog exists; CancelNetworkRequest and GetNetworkRequest
        // ignore negative ids.
        if (RestartDialog.instance != null) {
            return -1;
        }
        // The request keeps the manager's headers dictionary itself, so header changes reach it
        // until it is sent.
        NetworkRequest n = new NetworkRequest (msg, data, headers, success, noPause, isAbsoluteURL, priority);
        reqQueue.Add (n);
        // Sorting after each add keeps high-priority and older requests at the front for
        // UpdateNetworkQueue.
        reqQueue.Sort (CompareNetworkQueue);

        // With sendNow the WWW starts here; UpdateNetworkQueue then only polls it, since it sends
        // only requests whose request is null.
        if (sendNow) {
            n.SendRequest ();
        }

        UpdateAuthorization ();

        return n.reqId;
    }

    // cancels a request right before being executed; good to cancel status-change requests ignored by the client view
    internal void CancelNetworkRequest(int requestId)
    {
        // Ids outside 0..plastRequest cannot belong to a queued request and are ignored.
        if (requestId<0||requestId>plastRequest)
            return;

        NetworkRequest network = reqQueue.Find (req => req.reqId==requestId);
        // Cancelling drops the callback and marks the request; UpdateNetworkQueue removes it on
        // its next pass and releases any WWW already started.
        if (network!=null)
            network.CancelRequest(); // marks it so that we dont execute
    }

    /// <summary>
    /// Linear search by id; returns null once the request has left the queue.
    /// </summary>
    internal NetworkRequest GetNetworkRequest(int requestId)
    {
        if (requestId<0||requestId>plastRequest)
            return null;

        for (int r = 0; r<reqQueue.Count; r++) {
            NetworkRequest n = reqQueue [r];
            if (n == null)
                continue;
            if (n.reqId == requestId)
                return n;
        }

        return null;
    }

    /// <summary>
    /// Runs for the instance's lifetime after the first reconnect, handling the queue once per
    /// frame; it ends only when an error raises a dialog, after which HandleReconnect can start it
    /// again.
    /// </summary>
    private IEnumerator UpdateNetworkQueue ()
    {
        UpdateAuthorization ();
        // Local count of requests sent and not yet finished; it caps new sends at MaxActivityCount
        // and resets to 0 whenever the queue is empty.
        int outstandingRequests = 0;
        
        while (true) {
            if (reqQueue.Count != 0) {                
                Stopwatch stopwatch = Stopwatch.StartNew ();

                bool completedAllFastReqs = false;

                // Take a current copy of the queue in case it gets altered by a new connection/request with priority. 
                // Also we will be removing resolved networking requests so the copy will also be stable in this regard.
                var queueCopy = new List<NetworkRequest> (reqQueue);
                for (int reqInc = 0; reqInc < queueCopy.Count; reqInc++) {
                    // About 10 ms of work per frame; requests not reached wait for the next pass.
                    if (stopwatch.ElapsedMilliseconds > 10)
                        break;

                    NetworkRequest req = queueCopy [reqInc];
                    if (req == null)
                        continue;

                    if (!req.HasCanceled ()) { // cancelled requests are only removed
                        if (req.request == null) {
                            // An unsent request starts only if no urgent request or lost
                            // connection was seen earlier in this pass and fewer than
                            // MaxActivityCount are outstanding.
                            if (!completedAllFastReqs && outstandingRequests < MaxActivityCount) {
                                outstandingRequests++;
                                req.SendRequest ();
                            } else
                                continue;
                        }
                        // Don't start further requests
                        if (req.IsUrgent () || !NetworkWorking ())
                            completedAllFastReqs = true;
                        // check this request has finished or timed out
                        if (!req.Hasdone ())
                            continue;

                        // HasError also counts a retry, so each failed attempt moves the request
                        // closer to the CONNECTION_ERROR label.
                        if (req.HasError ()) {
                            bool sendReconnect = false;

                            // An empty label means the failure is retried: the request stays
                            // queued with its WWW cleared, so a later pass sends it again.
                            string errorGuiLabel = GetErrorLabel (req);
                            if (!string.IsNullOrEmpty(errorGuiLabel)) {
                                sendReconnect = true;
                                string e = req.GetErrorDesc ();
                                // For a locked account the BAN-REASON header, when present,
                                // replaces the error description shown in the dialog.
                                if (errorGuiLabel == "ACCOUNT_LOCKED" && req.request.responseHeaders.ContainsKey ("BAN-REASON"))
                                    e = req.request.responseHeaders["BAN-REASON"];

                                ThrowErrorDialog (errorGuiLabel, e);
                            }
                            
                            // The failure is recorded for analytics; TrackInternetClock sends
                            // these once DeltaDNA is initialised.
                            try {
                                System.Uri serverURI;
                                if (req.isAbsoluteURL)
                                    serverURI = new System.Uri (req.getURL ());
                                else
                                    serverURI = new System.Uri (ServerURL + req.getURL ());
                                
                                DeltaDNA.EventBuilder eb = new DeltaDNA.EventBuilder ();
                                eb.AddParam ("path", serverURI.GetLeftPart (UriPartial.Path));
                                // For GET requests the reported timeout is the truncated
                                // TimeoutStep times the retry count (5.5 s and 2 retries give 10);
                                // posted requests report MaxTimeout.
                                eb.AddParam ("timeout", req.getPostData () == null ? (int)TimeoutStep * req.retryCount : (int)MaxTimeout);
                                eb.AddParam ("timesent", Mathf.RoundToInt (req.timeSent));
                                eb.AddParam ("lastprogressed", Mathf.RoundToInt (req.lastProgressed));
                                eb.AddParam ("totalTimeSinceStartup", Mathf.RoundToInt (Time.realtimeSinceStartup));
                                eb.AddParam ("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion);
                                eb.AddParam ("retrycount", req.retryCount);
                                eb.AddParam ("errormessage", req.GetErrorDesc());
                                eb.AddParam("network_type", PirateEventCreator.NetworkType());
                                errorEvents.Add (eb);
                            } catch (Exception ex) {
                                UnityEngine.Debug.LogException (ex);
                            }
                            
                            // With retryAuthentication off, a failed /auth is answered with
                            // "offline" and removed instead of retried.
                            if (req.getURL () == "/auth" && !retryAuthentication) { 
                                lastRequestId = req.reqId;
                                
                                if (req.getCompleteDelegate () != null)
                                    req.getCompleteDelegate () ("offline");

                                // Critical error, discard this request immediatly
                                reqQueue.Remove (req);
                            }

                            // Releasing the WWW and clearing timeout lets a later pass resend the
                            // request from scratch.
                            DestroyDownload (req.request);
                            req.request = null;
                            req.timeout = false;

                            outstandingRequests--;

                            // An error with a label stops the loop: the network is flagged down if
                            // it was up, and m_WorkInProgress is cleared so the next reconnect
                            // restarts the queue.
                            if (sendReconnect) {
                                if (NetworkWorking ()) {
                                    DisconnectedFromNetwork ();
                                }
                                m_WorkInProgress = false;
                                yield break;
                            }
                            continue;
                        }

                        // A successful reply shows the connection works, so a disconnected flag
                        // flips back and onReconnect fires.
                        if (!NetworkWorking ()) {
                            ConnectionStatusChanged ();
                        }

                        // Recorded before the callback so a handler can look up its own request
                        // with IsThisRequest.
                        lastRequestId = req.reqId;

                        // getResults decrypts the body when the server schema asks for it.
                        string msg = req.getResults ();

                        if (!string.IsNullOrEmpty (req.request.error)) {
                            UnityEngine.Debug.LogError ("UpdateNetworkQueue() Reply carries error: " + req.request.error);
                        }

                        Dictionary<string, string> d = req.request.responseHeaders;
                        // The session token arrives as success=<token>; only the token is kept,
                        // under X-CS-Auth, for all later requests.
                        if (d != null && d.ContainsKey ("X-CS-AUTH"))
                            headers ["X-CS-Auth"] = d ["X-CS-AUTH"].Replace ("success=", string.Empty);

                        if (useCookies && d != null && d.ContainsKey ("SET-COOKIE"))
                            headers ["COOKIE"] = d ["SET-COOKIE"];

                        bool tampered = false;
                        if (d != null && d.ContainsKey ("X-CS-CONTENT")) { // part of tampering
                            // The expected check value is a digest of the reply body, the current
                            // player id and a fixed suffix; a reply without X-CS-CONTENT skips
                            // this check.
                            string expected = Cryptography.base26sha1 (msg + _playerId + "ck"); 
                            string cs = d ["X-CS-CONTENT"]; 

                            // Message tampered: drop the authorization, keep the payload from the callback and show the connection error
                            if (expected != cs) {
                                tampered = true;
                                headers.Remove ("X-CS-Auth");

                                if (DeltaDNA.DDNA.Instance.IsInitialised) {
                                    DeltaDNA.EventBuilder eb = new DeltaDNA.EventBuilder ();
                                    eb.AddParam ("url", req.getURL ());
                                    eb.AddParam ("payload", msg.Substring (0, Math.Min (msg.Length, 512)));
                                    eb.AddParam ("totalTimeSinceStartup", Mathf.RoundToInt(Time.realtimeSinceStartup));
                                    eb.AddParam ("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion);
                                    DeltaDNA.DDNA.Instance.RecordEvent ("internal_error", eb);
                                }

                                ThrowErrorDialog ("CONNECTION_ERROR", string.Empty);
                            }
                        }

                        // A reply whose check value does not match never reaches the callback.
                        if (!tampered && req.getCompleteDelegate () != null) {
                            req.getCompleteDelegate () (msg);
                        }                            
                    }
                    // Work is done, end iteration and remove processed task
                    DestroyDownload (req.request);
                    // Both answered and cancelled requests leave the queue here; a failed one that
                    // is retried goes back to the loop through continue and never gets here.
                    req.request = null;
                    reqQueue.Remove (req);
                    UpdateAuthorization ();
                    
                    outstandingRequests--;
                }

                yield return Yielders.EndOfFrame;
            } else {
                // An empty queue means nothing is outstanding, so the counter starts fresh.
                outstandingRequests = 0;
                yield return Yielders.EndOfFrame;
            }
        }
    }
    
    /// <summary>
    /// Maps a failed request to a dialog label by searching the error text for status codes; an
    /// empty result means keep retrying.
    /// </summary>
    private string GetErrorLabel (NetworkRequest req)
    {
        string ret = string.Empty;
        string e = req.GetErrorDesc ();
        if (!string.IsNullOrEmpty (e)) {
            // Reply headers are ignored after a timeout, so the label then depends only on the
            // retry count; otherwise a STATUS header replaces the WWW error text.
            var headers = (req == null || req.timeout || req.request == null) ? null : req.request.responseHeaders;
            if (headers != null) {
                if (headers.ContainsKey ("STATUS")) {
                    e = headers ["STATUS"];
                }
            }

            // Matching is by substring, checked in this order, so the first code found in the text
            // decides the label.
            if (e.Contains ("426")) {
                if (headers.ContainsKey ("UPDATE-URL")) {
                    m_UpdateURL = headers ["UPDATE-URL"];
                } else {
                    m_UpdateURL = string.Empty;
                }
                ret = "UPDATE_AVAILABLE";
            } else if (e.Contains ("444")) {
                ret = "PAIRED_WITH_GAME_CENTER";
            } else if (e.Contains ("445")) {
                ret = "UNDER_ATTACK";
            } else if (e.Contains ("446")) {
                ret = "ACCOUNT_LOCKED";
            } else if (e.Contains ("401") || e.Contains ("403")) {
                // 401 and 403 split on the X-CS-AUTH header: error=maintenance and
                // error=sessionlockfail get their own labels, anything else is a connection error.
                if (headers != null && headers.ContainsKey ("X-CS-AUTH") && headers ["X-CS-AUTH"].Contains ("error=maintenance")) {
                    ret = "SERVER_MAINTENANCE";
                } else if (headers != null && headers.ContainsKey ("X-CS-AUTH") && headers ["X-CS-AUTH"].Contains ("error=sessionlockfail")) {
                    ret = "SESSION_CLOSED";
                } else {
                    ret = "CONNECTION_ERROR";
                }
            } else if (req.retryCount >= MaxErrors) {
                // Any other failure becomes CONNECTION_ERROR once HasError has counted MaxErrors
                // retries; with the default 8, the eighth failed attempt raises it.
                ret = "CONNECTION_ERROR";
            }
        }
        return ret;
    }

    /// <summary>
    /// Shows the fixed error text, adding the details on a new line when given.
    /// </summary>
    internal void ShowConnectionError (string details)
    {
        string message = "Error connecting to server";
        if (!string.IsNullOrEmpty (details)) {
            message = message + ":\n" + details;
        }
        GUIManager.Instance.ShowImportantMessage (message);
    }

    /// <summary>
    /// Shows the restart dialog for an error label, or restarts the game when there is no GUI to
    /// hold it; returns the dialog object, or null when its prefab cannot be loaded.
    /// </summary>
    internal GameObject ThrowErrorDialog (string errorType, string errorMessage)
    {
        // Pending analytics are uploaded before the dialog, unless an upload is already running.
        if (DeltaDNA.DDNA.Instance && !DeltaDNA.DDNA.Instance.IsUploading) {
            DeltaDNA.DDNA.Instance.Upload ();
        }
        headers.Remove ("X-CS-Auth"); // clear this for a possible new authentication

        UnityEngine.Object restartOriginal = Resources.Load ("GUI/Panels/RestartDialog");
        if (restartOriginal == null)
            return null;

        UnityEngine.Debug.LogWarning ("Restart dialog " + errorType + " : " + errorMessage);
        GameObject settingsInstance = (GameObject)UnityEngine.Object.Instantiate (restartOriginal);

        if (settingsInstance != null && GUIManager.Instance != null && GUIManager.Instance.uiRoot != null) {
            // Placed under the UI anchor when one exists, otherwise at the scene root, and reset
            // to the parent's origin at unit scale.
            settingsInstance.transform.parent = (GUIManager.Instance.uiAnchor) ? GUIManager.Instance.uiAnchor.transform : null;
            settingsInstance.transform.localPosition = Vector3.zero;
            settingsInstance.transform.localScale = Vector3.one;

            RestartDialog p = settingsInstance.GetComponent<RestartDialog> ();
            if (p != null) {
                p.Init (errorType, errorMessage, m_UpdateURL);
            }
        } else {
            GameManager.Instance.Restart ();
        }

        // While the dialog is up the frame rate drops to 15 and the screen may sleep again.
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        Application.targetFrameRate = 15;
        return settingsInstance;
    }

    /// <summary>
    /// Loads the account selection dialog under the UI root and fills its texts, putting
    /// num_accounts in place of {X}; without the GUI manager the instantiated dialog is left
    /// unplaced and unfilled.
    /// </summary>
    internal void ThrowSelectAccountDialog (int num_accounts, string socialId)
    {
        UnityEngine.Object selectAccountOriginal = Resources.Load ("GUI/Panels/SelectAccountDialog");
        if (selectAccountOriginal == null)
            return;
        
        GameObject selectAccountInstance = (GameObject)UnityEngine.Object.Instantiate (selectAccountOriginal);

        if (selectAccountInstance != null) {
            if (GUIManager.Instance != null && GUIManager.Instance.uiRoot != null) {
                selectAccountInstance.transform.parent = GUIManager.Instance.uiRoot.transform;
                selectAccountInstance.transform.localPosition = Vector3.zero;
                selectAccountInstance.transform.localScale = Vector3.one;

                SelectAccountDialog p = selectAccountInstance.GetComponent<SelectAccountDialog> ();
                if (p != null) {
                    p.SocialId = socialId;
                    if (p.m_Message != null) {
                        string msg = Language.Get ("GAME_CENTER_PROFILE_TEXT", "Backend");
                        if (!string.IsNullOrEmpty (msg)) {
                            p.m_Message.text = msg.Replace ("{X}", num_accounts.ToString ());
                        }
                        p.m_Title.text = Language.Get ("GAME_CENTER_PROFILE_TITLE", "Backend");
                        p.m_AcceptLabel.text = Language.Get ("GAME_CENTER_PROFILE_YES", "Backend");
                        p.m_DeclineLabel.text = Language.Get ("GAME_CENTER_PROFILE_NO", "Backend");
                    }
                }
            }
        }
    }

    internal void LaunchExternalStore ()
    {        
        if (!string.IsNullOrEmpty (m_UpdateURL))
            Application.OpenURL (m_UpdateURL);
    }

    private void UpdateAuthorization ()
    {
    }

    internal static TimeSpan GetServerTimeDiff ()
    {
        return serverTimeDiff;
    }

    /// <summary>
    /// Local UTC clock shifted by the offset measured at authentication, so it follows the server's
    /// clock.
    /// </summary>
    internal static DateTime GetCurrentUTCTime ()
    {
        return DateTime.UtcNow.Add (serverTimeDiff);
    }

    /// <summary>
    /// Returns a - b; OnAuthenticationResponse passes server time first, giving a positive span
    /// when the server is ahead.
    /// </summary>
    internal TimeSpan CalculateTimeSpan (DateTime a, DateTime b)
    {
        TimeSpan d = (a - b);
        return d;
    }

    /// <summary>
    /// True only when a is strictly later than b.
    /// </summary>
    internal bool Greater(DateTime a, DateTime b)
    {
        return (a - b).Ticks > 0;
    }

    /// <summary>
    /// Converts a unix timestamp in seconds, sent as text, to a UTC date; an empty or unreadable
    /// text gives DateTime.MinValue.
    /// </summary>
    internal static DateTime UnixTimeStampToDateTime (string unixTimeStamp)
    {
        double seconds;
        if (!double.TryParse (unixTimeStamp, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) {
            return DateTime.MinValue;
        }
        return new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds (seconds);
    }

    /// <summary>
    /// Expects exactly yyyy-MM-ddTHH:mm:ss.fffZ and returns UTC; on failure it logs and returns
    /// GetCurrentUTCTime, which during the auth reply is plain local UTC because the offset was
    /// just reset to zero.
    /// </summary>
    internal static DateTime ParseDateTimeString (string dateString)
    {
        DateTime dateTime = GetCurrentUTCTime (); // initialize to now

        try {
            dateTime = DateTime.ParseExact (dateString, "yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        } catch (Exception e) {
            UnityEngine.Debug.LogError("NetworkManager: Failed to parse date string '" + dateString + "', defaulting to NOW: " + e.Message);
        }

        return dateTime;
    }

    /// <summary>
    /// Wipes local preferences, caches and the local database before asking the server to reset the
    /// account; refuses while there is no player id or the connection flag is down.
    /// </summary>
    internal void DeleteAccount ()
    {
        if (GameManager.Instance.GetPlayerId () == string.Empty || !NetworkWorking ()) {
            GUIManager.Instance.ShowImportantMessage ("Can't reset yet: no player id received or offline.");
            return;
        }

        GameManager.Instance.DeletePreferencesAndCaches ();
        LocalDB.DeleteAll ();

        string request = "/reset/" + GameManager.Instance.GetPlayerId ();
        Hashtable query = new Hashtable ();
        query.Add ("d", SystemInfo.deviceUniqueIdentifier);
        BeginNetworkRequest (request, query, OnDeletedAccount, false, false, 0, false);

        // Stays false until OnDeletedAccount runs, so AccountResetFinished reports the reset as
        // pending.
        accountResetFinished = false;
    }

    /// <summary>
    /// Once the server answers, clears local data again, resets tutorials and restarts the game.
    /// </summary>
    private void OnDeletedAccount (string response)
    {
        LocalDB.DeleteAll ();

        if (TutorialsManager.Instance)
            TutorialsManager.Instance.Reset ();

        if (GameManager.Instance)
            GameManager.Instance.Restart ();

        accountResetFinished = true;
    }

    /// <summary>
    /// Drops every queued request, not only cancelled ones: their downloads go to disposal and none
    /// of their callbacks will run.
    /// </summary>
    internal void CleanCancelledReqs()
    {
        for (int r = 0; r < reqQueue.Count; r++) {
            NetworkRequest n = reqQueue [r];
            if (n == null)
                continue;

            DestroyDownload (n.request);
        }
        reqQueue.Clear();
        reqQueue.TrimExcess();
    }

    /// <summary>
    /// Installs built-in default tables for four resource types first, so ResourceToSkulls can
    /// price before the server answers, then asks for each table's server version.
    /// </summary>
    private void UpdateMonetizationConfig() {
        // Each table maps segment numbers to [firstX, firstY, secondX, secondY, base], the layout
        // ResourceToSkulls reads.
        string in_default_0_0_0_0_0 = @"
			{
				""0"":[0,0,0,0,0],
				""1"":[0,0,180,0,0],
				""2"":[35,1,3600,60,1],
				""3"":[600,30,86400,3600,30],
				""4"":[3800,640,604800,86400,640]
			}";
        string in_default_0_0_0_0_0_conjoined_tower = @"
			{
				""0"":[0,0,0,0,0],
				""1"":[0,0,60,0,1],
				""2"":[35,1,3600,60,1],
				""3"":[600,30,86400,3600,30],
				""4"":[3800,640,604800,86400,640]
			}";
        string in_default_0_0_0_0_0_6_6 = @"
		{
			""0"":[0,0,0,0,0],
			""1"":[0,0,1000,0,1],
			""2"":[20,1,5000,1000,1],
			""3"":[50,20,10000,5000,20],
			""4"":[250,50,100000,10000,50],
			""5"":[2000,250,1000000,100000,250],
			""6"":[2600,2000,2000000,1000000,2000],
		}";
        string in_default_0_0_0_0_0_6_5p5 = @"
		{
			""0"":[0,0,0,0,0],
			""1"":[0,0,1000,0,1],
			""2"":[30,1,7500,1000,1],
			""3"":[75,30,1500,7500,30],
			""4"":[275,75,100000,15000,75],
			""5"":[1800,275,1000000,100000,275],
			""6"":[2500,1800,1500000,1000000,1800],
		}";

        // Clearing first drops any table a previous session loaded.
        m_MonetizationDataForResourceToSkulls.Clear ();
        m_MonetizationDataForResourceToSkulls.Add (ResourceToSkullsType.TIME_BUILDING, new JSONObject (in_default_0_0_0_0_0));
        m_MonetizationDataForResourceToSkulls.Add (ResourceToSkullsType.TIME, new JSONObject (in_default_0_0_0_0_0_conjoined_tower));
        m_MonetizationDataForResourceToSkulls.Add (ResourceToSkullsType.GOLD, new JSONObject (in_default_0_0_0_0_0_6_6));
        m_MonetizationDataForResourceToSkulls.Add (ResourceToSkullsType.RUM, new JSONObject (in_default_0_0_0_0_0_6_5p5));


        // One handler serves all four requests and tells them apart by the key field of each
        // reply.
        Instance.BeginNetworkRequest (new GameParameterRequest ("MONETIZATION_TIME_TO_SKULLS_BUILDINGS", OnBuildingsResourcesToSkullsReqCompleted, true));
        Instance.BeginNetworkRequest (new GameParameterRequest ("MONETIZATION_TIME_TO_SKULLS", OnBuildingsResourcesToSkullsReqCompleted, true));
        Instance.BeginNetworkRequest (new GameParameterRequest ("MONETIZATION_GOLD_TO_SKULLS", OnBuildingsResourcesToSkullsReqCompleted, true));
        Instance.BeginNetworkRequest (new GameParameterRequest ("MONETIZATION_RUM_TO_SKULLS", OnBuildingsResourcesToSkullsReqCompleted, true));
    }

    private static Dictionary<string, int> k_MonetizationMessageIdToLoaded;

    /// <summary>
    /// Routes a game parameter reply to the resource type named by its key and stores its value
    /// over the default; unknown keys and unparsable replies are ignored.
    /// </summary>
    private void OnBuildingsResourcesToSkullsReqCompleted(string response)
    {
        // Unity's overloaded comparison is true once this component is destroyed, so a late reply
        // does nothing.
        if (this == null)
            return;
        
        JSONObject requestsResultJo = new JSONObject (response);
        if (!requestsResultJo) {
            return;
        }

        var keyId = requestsResultJo.GetString ("key", string.Empty);
        var resourceId = ResourceToSkullsType.NONE;
        if (keyId != null) {
            if (k_MonetizationMessageIdToLoaded == null)
            {
                // Built once and shared by all instances; the numbers only select a case in the
                // switch below.
                k_MonetizationMessageIdToLoaded = new Dictionary<string, int>(4)
                {
                    {"MONETIZATION_TIME_TO_SKULLS_BUILDINGS", 0},
                    {"MONETIZATION_TIME_TO_SKULLS", 1},
                    {"MONETIZATION_GOLD_TO_SKULLS", 2},
                    {"MONETIZATION_RUM_TO_SKULLS", 3},
                };
            }

            int keyState;
            if (k_MonetizationMessageIdToLoaded.TryGetValue(keyId, out keyState))
            {
                switch(keyState)
                {
                    case 0: { resourceId = ResourceToSkullsType.TIME_BUILDING; break; }
                    case 1: { resourceId = ResourceToSkullsType.TIME; break; }
                    case 2: { resourceId = ResourceToSkullsType.GOLD; break; }
                    case 3: { resourceId = ResourceToSkullsType.RUM; break; }
                }
            }
        }
        if(resourceId == ResourceToSkullsType.NONE)
            return;

        var dataJo = requestsResultJo.GetField ("value");

        // A reply replaces whatever table is stored for that type.
        if (m_MonetizationDataForResourceToSkulls.ContainsKey (resourceId)) {
            m_MonetizationDataForResourceToSkulls [resourceId] = dataJo;
        } else {
            m_MonetizationDataForResourceToSkulls.Add (resourceId, dataJo);
        }         
    }

    /// <summary>
    /// Converts a resource amount (seconds for the time types) to skulls with the server's
    /// formula for that resource: the table's segments "0", "1" … are [firstX, firstY, secondX,
    /// secondY, base]; the first segment whose secondX reaches the value prices it.
    /// </summary>
    internal int ResourceToSkulls (ResourceToSkullsType type, double value)
    {
        JSONObject formula;
        // A missing or null table logs an error and prices at 0.
        if (!m_MonetizationDataForResourceToSkulls.TryGetValue (type, out formula) || formula == null) {
            UnityEngine.Debug.LogError (type + " to skulls conversion formula not found");
            return 0;
        }

        float currentValue = (float)value;
        // Walks segments "0", "1", … and stops at the first whose secondX is at least the value,
        // or at the last segment present.
        for (int level = 0; ; level++) {
            JSONObject segment = formula.GetField (level.ToString ());
            // A missing segment, or one with fewer than five numbers, prices at 0.
            if (!segment || segment.Count < 5) {
                return 0;
            }
            float secondX = segment [2].n;
            if (currentValue > secondX && formula.HasField ((level + 1).ToString ())) {
                continue;
            }
            float firstX = segment [0].n;
            // The Y values are capped by their X values before use.
            float firstY = Mathf.Min (segment [1].n, firstX);
            float secondY = Mathf.Min (segment [3].n, secondX);
            int baseValue = (int)segment [4].n;
            // A segment with any zero point returns its base unchanged: a value of 500 against
            // segments [0,0,0,0,0] and [0,0,1000,0,1] stops at the second and gives 1.
            if (Mathf.Approximately (firstX, 0) || Mathf.Approximately (firstY, 0) || Mathf.Approximately (secondX, 0) || Mathf.Approximately (secondY, 0)) {
                return baseValue;
            }
            // Linear interpolation from the segment's points plus base, rounded up: a value of
            // 3000 in segment [20,1,5000,1000,1] gives ceil(19/4000 × 2000 + 1) = ceil(10.5) = 11.
            return Mathf.CeilToInt (((firstX - firstY) / (secondX - secondY)) * (currentValue - secondY) + baseValue);
        }
    }

    /// <summary>
    /// Both censor helpers create the shared Censor on first use and hand the text to it.
    /// </summary>
    internal string CensorText(ref string message)
    {
        if (m_Censor == null)
            m_Censor = new Censor (HardCodedJson.censoredWords);
        
        if (m_Censor == null)
            return message;

        return m_Censor.CensorText(ref message);
    }

    internal bool HasBadWords(ref string message)
    {
        if (m_Censor == null)
            m_Censor = new Censor (HardCodedJson.censoredWords);

        if (m_Censor == null)
            return false;

        return m_Censor.HasBadWords(ref message);
    }

    /// <summary>
    /// Sanitizes and cuts the text like a nickname, to 15 characters, before checking, so words
    /// past that length are not checked.
    /// </summary>
    internal bool HasBadWords(string message)
    {
        var sentence = NameSanitized(message);
        var hasSwear = HasBadWords(ref sentence);
        return hasSwear;
    }

    /// <summary>
    /// A valid id is any non-null string of exactly 24 characters; the characters themselves are
    /// not checked.
    /// </summary>
    internal static bool IsAValidPlayerId(string playerId)
    {
        if (playerId == null)
            return false;
        return playerId.Length == 24;
    }

    /// <summary>
    /// Escapes backslashes and double quotes so that the text can sit inside a JSON string.
    /// </summary>
    internal static string EscapeJSONFormat(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;
        // Backslashes are doubled first so the backslashes added before quotes are not doubled
        // again: a"b\c becomes a\"b\\c.
        return text.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }

    /// <summary>
    /// UTF-8 bytes in base64; null and empty come back unchanged.
    /// </summary>
    internal static string EncodeToBase64(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }

    /// <summary>
    /// Decodes text that the server keeps base64 encoded (ids and names); text that is not base64
    /// is returned as it is.
    /// </summary>
    internal static string DecodeFromBase64(string text)
    {
        // Text that passes IsBase64String is decoded as UTF-8; a FormatException from the decoder
        // returns the input unchanged.
        if (string.IsNullOrEmpty(text) || !text.IsBase64String())
            return text;
        try {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        } catch (FormatException) {
            return text;
        }
    }

    /// <summary>
    /// Replaces accented and other extended letters by their plain base letter (é becomes e).
    /// </summary>
    internal void AlterXlatingCharacters_CK_TO_English(ref string message)
    {
        if (string.IsNullOrEmpty(message))
            return;
        // Form D splits a letter such as é into e plus a combining accent; dropping the
        // non-spacing marks and recomposing with Form C leaves the base letters.
        string decomposed = message.Normalize(NormalizationForm.FormD);
        StringBuilder plain = new StringBuilder(decomposed.Length);
        foreach (char c in decomposed) {
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                plain.Append(c);
        }
        message = plain.ToString().Normalize(NormalizationForm.FormC);
    }

    /// <summary>
    /// The first event type that comes with an event shop; a lower type means no event runs.
    /// </summary>
    internal static eEventType loungeEventType()
    {
        return eEventType.VALENTINE;
    }

    internal static string EscapeUrl(string urlToEscape)
    {
        return UnityEngine.WWW.EscapeURL(urlToEscape);
    }

    internal static string UnEscapeUrl(string urlToUnEscape)
    {
        return UnityEngine.WWW.UnEscapeURL(urlToUnEscape);
    }

    /// <summary>
    /// Characters SanitizeText strips: quotes, backslashes, dollar signs, tabs and line breaks.
    /// </summary>
    private static char[] waysToFinishALine = new char[] { '"', '\\', '\n', '\t', '\r', '$' };

    private static string[] mixedWhitespaceChars = new string[]
    {
        "\u00A0", // nonBreakingSpace
        "\u0009", // tab
        "\u000A", // lineFeed
        "\u000B", // verticalTab
        "\u000C", // formFeed
        "\u000D", // carriageReturn
        "\u0085", // CL - nextLine
        "\u1680", // Unicode.Self.Ogham.Space.Mark
        "\u2000", // En quad
        "\u2001", // Em Quad
        "\u2002", // En space
        "\u2003", // Em space
        "\u2004", // Three-Per-Em Space
        "\u2005", // Four-Per-Em Space
        "\u2006", // Six-Per-Em Space
        "\u2007", // Figure Space
        "\u2008", // Punctuation Space
        "\u2009", // Thin Space
        "\u200A", // Hair Space
        "\u2028", // Line separator
        "\u2029", // Paragraph separator
        "\u202F", // Narrow no-break spcae
        "\u205F", // Medium mathematical space
        "\u3000", // Idiographic space
        "\u0090"
    };

    internal static string RemoveMixedWhitespaces(string message)
    {
        foreach (var dirt in mixedWhitespaceChars)
        {
            message = message.Replace(dirt, string.Empty);
        }
        return message;
    }

    internal static string SanitizeText(string message)
    {
        message = RemoveEmoji(message, string.Empty);
        // Splitting on the stripped characters and joining with nothing removes them: a"b$c
        // becomes abc.
        return string.Join(string.Empty, message.Split(waysToFinishALine));
    }
    
    internal static string NameSanitized(string nickname)
    {
        nickname.Trim();
        nickname = SanitizeText(nickname);
        // Cuts to at most 15 characters after sanitizing, then trims; a 20-character name keeps
        // its first 15.
        return nickname.Substring(0, Math.Min(nickname.Length, 15)).Trim();
    }

    internal static string DeckNameSanitized(string deckname)
    {
        deckname.Trim();
        deckname = SanitizeText(deckname);
        // Same as NameSanitized with a 24-character limit for deck names.
        return deckname.Substring(0, Math.Min(deckname.Length, 24)).Trim();
    }

    /// <summary>
    /// Compresses the UTF-8 bytes with LzfCodec and base64-encodes them; any exception returns the
    /// input unchanged, so the result may be the plain text.
    /// </summary>
    internal static string CompressAndEncode (string s)
    {
        if (string.IsNullOrEmpty (s)) {
            return s;
        }
        try {
            string t = Convert.ToBase64String (LzfCodec.Compress (System.Text.Encoding.UTF8.GetBytes (s)));
            s = t;
        } catch (System.Exception) {
        }
        return s;
    }
    
    internal static string DecodeAndDecompress (string s)
    {
        if (string.IsNullOrEmpty (s)) {
            return s;
        }
        // Text that is not base64 is taken as never encoded and returned as is; a decode or
        // decompress failure also returns the input.
        if (!s.IsBase64String ()) {
            return s;
        }
        try {
            byte[] data2 = Convert.FromBase64String (s);
            byte[] data1 = null;            
            data1 = LzfCodec.Decompress (data2);
            string res = System.Text.Encoding.UTF8.GetString (data1);
            s = res;
        } catch (System.Exception) {
        }
        return s;
    }

    /// <summary>
    /// Encrypts only when the server schema is 1 or more, keyed by the player id; empty text and
    /// any exception return the input unchanged.
    /// </summary>
    internal string Encrypt (string toEncrypt)
    {
        if (string.IsNullOrEmpty (toEncrypt) || useSequenceHashSecurity < 1) {
            return toEncrypt;
        }
        try {
            toEncrypt = Encrypt (toEncrypt, _playerId);
        } catch (System.Exception) {
        }
        return toEncrypt;
    }

    internal string Decrypt (string toDecrypt)
    {
        if (string.IsNullOrEmpty (toDecrypt) || useSequenceHashSecurity < 1) {
            return toDecrypt;
        }
        // Replies that are not base64 pass through, so plain replies still work under an
        // encrypting schema.
        if (!toDecrypt.IsBase64String ()) {
            return toDecrypt;
        }
        try {
            toDecrypt = Decrypt (toDecrypt, _playerId);
        } catch (System.Exception) {
        }
        return toDecrypt;
    }

    /// <summary>
    /// An empty passphrase, or one over 24 characters, is replaced by the fixed 24-character one;
    /// the key is the passphrase's UTF-8 bytes and the IV its first 16, so only 16- or 24-byte
    /// passphrases form a valid AES key, and a 24-character player id gives a 192-bit key. A
    /// passphrase shorter than 16 throws in Substring, which the instance wrappers catch.
    /// </summary>
    internal static string Encrypt(string message, string passphrase) {
        if (passphrase == string.Empty || passphrase.Length>24)
            passphrase = "ENCRYPTION_KEY_24_CHARS!";
            
        byte[] key = System.Text.Encoding.UTF8.GetBytes(passphrase);
        byte[] iv = System.Text.Encoding.UTF8.GetBytes(passphrase.Substring(0, 16));
        byte[] input = System.Text.Encoding.UTF8.GetBytes (message);

        // Instantiate the Rijndael algorithm object and afterwards create the encrypter with configuration
        RijndaelManaged rijAlg = new RijndaelManaged ();
        rijAlg.Key = key;
        rijAlg.IV = iv;
        rijAlg.Mode = CipherMode.CBC;
        rijAlg.Padding = PaddingMode.PKCS7;
        ICryptoTransform encrypter = rijAlg.CreateEncryptor ();
        // CBC with PKCS7 padding; the result is base64 encoded so it fits in a form field.
        byte[] data = encrypter.TransformFinalBlock (input, 0, input.Length);

        // Encode encrypted string as base64 string to send
        return System.Convert.ToBase64String (data, 0, data.Length);
    }

    /// <summary>
    /// Mirror of Encrypt: base64 input, the same key and IV derivation, CBC with PKCS7; bad base64
    /// or padding throws, which the instance Decrypt catches, returning the input.
    /// </summary>
    internal static string Decrypt(string encryptedMessage, string passphrase) {
        if (passphrase == string.Empty || passphrase.Length>24)
            passphrase = "DECRYPTION_KEY_24_CHARS!";
            
        byte[] key = System.Text.Encoding.UTF8.GetBytes(passphrase);
        byte[] iv = System.Text.Encoding.UTF8.GetBytes(passphrase.Substring(0, 16));
        byte[] input = System.Convert.FromBase64String (encryptedMessage);

        // Instantiate the Rijndael algorithm object and afterwards create the decripter with configuration
        RijndaelManaged rijAlg = new RijndaelManaged ();
        rijAlg.Key = key;
        rijAlg.IV = iv;
        rijAlg.Mode = CipherMode.CBC;
        rijAlg.Padding = PaddingMode.PKCS7;
        ICryptoTransform decrypter = rijAlg.CreateDecryptor ();
        byte[] data = decrypter.TransformFinalBlock (input, 0, input.Length);

        // return decrypted bytes as a string
        return System.Text.Encoding.UTF8.GetString (data);
    }

    /// <summary>
    /// Keeps the part before the first apostrophe, so "Owner's Phone" becomes "Owner"; otherwise
    /// the text inside the first parentheses, so "Tablet (Model X2)" becomes "Model X2".
    /// </summary>
    internal string TrimDeviceName() {
        string ret = SystemInfo.deviceName.Trim ();

        if (ret.Contains ("'")) { // most common is format <owner's> <device name> <version name>
            int i = ret.IndexOf ("'");
            ret = ret.Replace (ret.Substring (i), string.Empty);
        } else if (ret.Contains ("(")) {
            System.Text.RegularExpressions.Match m = Regex.Match (ret, @"\((.*?)\)");
            if (m.Groups.Count > 1) {
                ret = m.Groups [1].Value;
            }
        }

        return ret.Trim ();
    }

    /// <summary>
    /// Each frame flushes buffered error events, disposes finished downloads, and checks for four
    /// idle minutes with no touch and no loading screen.
    /// </summary>
    private void Update () {
        TrackInternetClock ();
        FreeJunkNWW ();
        if (!TouchManager.Instance)
            return;
        if (TouchManager.Instance.IsPressed || GUIManager.Instance.loadingSreenIsOn) {
            lastStopWatch = Time.realtimeSinceStartup;
        } else {
            // Real time minus 240 s, floored at 0: at 300 s the checkpoint is 60, so a last touch
            // at 50 s counts as idle.
            float checkPoint = Mathf.Max (0, Time.realtimeSinceStartup - (4 * 60));
            if (lastStopWatch < checkPoint) {
                // The dialog and the particle shutdown happen once; while idle the queue is
                // emptied again every frame.
                if (idleDialog == null) { // First time clean and show logo
                    if (BlacksmithScreen.instance) {
                        BlacksmithScreen.instance.DeactivateParticles ();
                    }
                    if (SquadSelectionScreen.instance) {
                        SquadSelectionScreen.instance.DeactivateParticles ();
                    }
                    if (CardDetailsPanel.instance) {
                        CardDetailsPanel.instance.ShowUpgradeParticles (false);
                    }
                    idleDialog = ThrowErrorDialog ("IDLE", string.Empty);
                }

                CleanCancelledReqs();

            }
        }

    }

    /// <summary>
    /// Sends the buffered connection_error events once DeltaDNA is initialised, then empties the
    /// buffer; until then they wait.
    /// </summary>
    private void TrackInternetClock() {
        if (!DeltaDNA.DDNA.Instance.IsInitialised)
            return;
        if (errorEvents.Count == 0)
            return;

        for (int i = 0; i < errorEvents.Count; ++i) {
            DeltaDNA.DDNA.Instance.RecordEvent ("connection_error", errorEvents [i]);
        }
        errorEvents.Clear ();
    }

    internal string GetClientVersion () {
        return m_ClientVersion;
    }

    /// <summary>
    /// Predicate for List.Find matching the request whose reply was handled last.
    /// </summary>
    private bool IsThisRequest(NetworkRequest request) {
        return request.reqId == lastRequestId;
    }

    #region Network Message class
    /// <summary>
    /// One queued call: its URL, form data, shared headers, callback and priority, plus the WWW in
    /// flight and the progress and retry state that drive its timeout.
    /// </summary>
    internal sealed class NetworkRequest
    {
        private Dictionary<string, string> headers;

        internal int reqId; // A unique ID so that other classes can cancel individual requests
        /// <summary>
        /// Real time of creation; CompareNetworkQueue uses its age to order requests of equal
        /// priority.
        /// </summary>
        internal float creation;
        /// <summary>
        /// Real time of the latest send; zero until sent, which HasContact treats as never sent,
        /// and the start of the half round trip used for the clock offset.
        /// </summary>
        internal float timeSent;
        internal float lastProgressed; // last moment the download or upload progress changed
        internal float progress; // last recorded download progress
        internal float progressUpload; // last recorded upload progress
        internal WWW request; // carries the async request itself and tracks status
        internal bool timeout; // true when no progress was seen for too long
        internal bool aborted; // true after cancellation (cancelled requests are not sent)
        internal bool isAbsoluteURL;
        internal int retryCount; // count this request retries
        internal int priority; // higher values are sorted to the front of the queue

        private string message; // request message
        private Hashtable data; // query data for the request
        private System.Action<string> callback; // called with the reply when finished
        private bool noPause;
        internal NetworkRequest(string msg, Hashtable data = null, Dictionary<string, string> h = null, System.Action<string> c = null, bool p = false, bool isAbsoluteURL = false, int priority = 0)
        {
            SetURL(msg);
            SetPostData(data);
            SetHeaders(h);
            SetCompleteDelegate(c);
            SetNoPauseFlag(p);
            this.isAbsoluteURL = isAbsoluteURL;

            // Takes the next global id; every request built consumes one, whether or not it is
            // queued.
            reqId = NetworkManager.plastRequest++;
            creation = Time.realtimeSinceStartup;
            timeSent = 0;
            lastProgressed = 0;
            progress = 0;
            progressUpload = 0;
            request = null;
            timeout = false;
            aborted = false;
            this.priority = priority;
        }

        internal string getURL()
        {
            return this.message;
        }

        internal void SetURL(string msg)
        {
            message = msg;
        }

        internal Hashtable getPostData()
        {
            return this.data;
        }

        internal void SetPostData(Hashtable d)
        {
            this.data = d;
        }

        internal Dictionary<string, string> getHeaders()
        {
            return this.headers;
        }

        internal void SetHeaders(Dictionary<string, string> h)
        {
            // Stores the caller's dictionary itself and adds Connection: Keep-Alive to it when
            // absent, so the manager's shared headers gain that entry too.
            this.headers = h;
            if (this.headers != null)
            {
                if (!this.headers.ContainsKey("Connection"))
                    this.headers.Add("Connection", "Keep-Alive");
            }
        }

        internal System.Action<string> getCompleteDelegate()
        {
            return this.callback;
        }

        internal void SetCompleteDelegate(System.Action<string> c)
        {
            this.callback = c;
        }

        internal bool getNoPauseFlag()
        {
            return this.noPause;
        }

        internal void SetNoPauseFlag(bool p)
        {
            noPause = p;
        }

        /// <summary>
        /// Each call starts a fresh WWW and resets the progress clock; a cancelled request is not
        /// sent and returns null.
        /// </summary>
        internal WWW SendRequest()
        {
            if (HasCanceled ())
                return null;

            timeSent = Time.realtimeSinceStartup;
            lastProgressed = Time.realtimeSinceStartup;
            timeout = false;
            progress = 0.0f;
            progressUpload = 0.0f;

            // Requests with data are POSTed as a form; without data they are GETs.
            if (getPostData () != null) {
                WWWForm bodyForm;
                WWWForm form = new WWWForm ();
                bodyForm = new WWWForm ();
                foreach(DictionaryEntry fieldKeyValue in getPostData ()) {
                    form.AddField(fieldKeyValue.Key.ToString(), fieldKeyValue.Value.ToString());
                }

                // Under an encrypting schema the whole URL-encoded form, such as v=1&d=…, is
                // encrypted and sent as a single _body field.
                if (NetworkManager.useSequenceHashSecurity < 1) {
                    bodyForm = form;
                } else {
                    string stringifiedForm = System.Text.Encoding.ASCII.GetString (form.data);
                    stringifiedForm = NetworkManager.Instance.Encrypt (stringifiedForm);
                    bodyForm.AddField("_body", stringifiedForm);
                }

                // Relative URLs are joined to ServerURL at send time, so a resend uses whatever
                // ServerURL holds then.
                if (isAbsoluteURL) {
                    request = new WWW (getURL (), bodyForm.data, getHeaders ());
                } else {
                    request = new WWW (ServerURL + getURL (), bodyForm.data, getHeaders ());
                }

                return request;
            } else {
                // GET REQUEST
                if (isAbsoluteURL) {
                    request = new WWW (getURL (), null, getHeaders ());
                } else {
                    request = new WWW (ServerURL + getURL (), null, getHeaders ());
                }

                return request;
            }
        }

        /// <summary>
        /// Done means finished or timed out; the timeout counts from the last change in upload or
        /// download progress, not from the send.
        /// </summary>
        internal bool Hasdone()
        {
            if (request == null)
                return false;

            if (progressUpload != request.uploadProgress || progress != request.progress)
            { // Instead of a fixed timeout, count the time since the last progress
                lastProgressed = Time.realtimeSinceStartup;
                progress = request.progress;
                progressUpload = request.uploadProgress;
            }
                
            float timeoutCurve = MyTimeout ();
            // Only a sent request can time out: with MaxTimeout 30, a POST that last progressed at
            // 10 s is timed out at any check after 40 s.
            if (HasContact () && (Time.realtimeSinceStartup - lastProgressed) > timeoutCurve) {
                timeout = true;
                return true;
            }

            bool requestDone = request.isDone;
            return requestDone;
        }

        /// <summary>
        /// Counts one retry per failed attempt up to MaxErrors, then reports whether there is an
        /// error description.
        /// </summary>
        internal bool HasError ()
        {
            if (timeout || (request != null && request.error != null)) {
                if (retryCount < NetworkManager.MaxErrors)
                    retryCount++;
            }

            return GetErrorDesc () != null;
        }

        internal string GetErrorDesc ()
        {
            string ret = null;
            // A timeout always reads as "No response from server", whatever the WWW error says.
            string error = (request == null) ? "<no WWW object>" : request.error;
            if (!timeout) {
                ret = error;
            } else {
                ret = "No response from server";
            }

            return ret;
        }

        internal bool HasContact()
        {
            return timeSent > 0;
        }

        /// <summary>
        /// Urgent means noPause; an urgent request stops UpdateNetworkQueue from starting others
        /// later in the same pass.
        /// </summary>
        internal bool IsUrgent()
        {
            return getNoPauseFlag ();
        }

        /// <summary>
        /// The callback is dropped first, so a reply that arrives after cancelling is never
        /// delivered.
        /// </summary>
        internal void CancelRequest()
        {
            SetCompleteDelegate(null);
            aborted = true;
        }

        internal bool HasCanceled()
        {
            return aborted;
        }

        /// <summary>
        /// True when the URL contains generalURL, so storage downloads get the timeout that grows
        /// with retries.
        /// </summary>
        internal bool IsCDN() // MyTimeout()
        {
            return getURL ().Contains(generalURL);
        }

        internal float MyTimeout() // Hasdone()
        {
            // Posted requests to the backend (other than auth) get the fixed timeout, the rest grow with each retry
            if (getURL () != "/auth" && getPostData () != null && !IsCDN ()) {
                // With TimeoutStep 5, a GET on its third try (retryCount 2) waits 5 + 5 × 2 = 15
                // s; POSTs to the backend wait MaxTimeout; both are capped at 60.
                return Mathf.Min (60, MaxTimeout);
            } else {
                return Mathf.Min (60, TimeoutStep + TimeoutStep * retryCount);
            }
        }

        internal float GetDownloadUploadStatus() // Logging purposes
        {
            return progress;
        }

        internal void CleanRequest ()
        {
            DestroyDownload (request);
        }

        /// <summary>
        /// Empty until the WWW is done; the text passes through Decrypt, which leaves it as is
        /// unless the schema encrypts.
        /// </summary>
        internal string getResults ()
        {
            string ret = string.Empty;

            if (request != null && request.isDone) {
                ret = NetworkManager.Instance.Decrypt (request.text);
            }

            return ret;
        }
    }
    #endregion
}
