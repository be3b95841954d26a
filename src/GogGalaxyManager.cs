/*
 * Integrates the GOG Galaxy SDK through one persistent component that is created on first access
 * to Instance, unless the version file is missing from the working directory. Awake initializes
 * the SDK, and OnEnable then creates the authentication listener and starts sign-in. Update pumps
 * SDK data every frame, which is what delivers the listener callbacks. On successful
 * authentication the listener stores the user's Galaxy ID and adds the stats-and-achievements
 * component. OnDestroy shuts the SDK down only for the registered instance. Every SDK call is
 * skipped while initialized is false, so a failed Init leaves the component inert but alive.
 */
using System;
using UnityEngine;
using System.Runtime.CompilerServices;
using System.IO;
using Galaxy.Api;

[DisallowMultipleComponent]
public class GogGalaxyManager : MonoBehaviour
{
    public const string GOG_CLIENT_ID = "YOUR_GOG_CLIENT_ID";
    public const string GOG_CLIENT_SECRET = "YOUR_GOG_CLIENT_SECRET";
    public const string GAME_VERSION_FILE = "gversion.txt";
    /// <summary>
    /// Set only by AuthenticationListener.OnAuthSuccess and exposed through MyGalaxyId.
    /// </summary>
    private static GalaxyID myGalaxyID;
    private static bool isDisabled;
    /// <summary>
    /// Caches the file check so the disk is queried at most once per process.
    /// </summary>
    private static bool isDisabledCheckDone;
    private static GogGalaxyManager instance;
    private bool initialized;
    public GogGalaxyManager.AuthenticationListener authListener;
    [NonSerialized]
    public GogGalaxyStatsAndAchievements StatsAndAchievements;

    public static GalaxyID MyGalaxyId => myGalaxyID;

    public static bool IsDisabled
    {
        get
        {
            if (!isDisabledCheckDone)
            {
                // A relative path, so it is resolved against the process's current directory, not
                // the executable's folder.
                isDisabled = !File.Exists(GAME_VERSION_FILE);
                Debug.Log("GOG Galaxy integration is " + (isDisabled ? "disabled" : "enabled"));
                isDisabledCheckDone = true;
            }
            return isDisabled;
        }
    }

    public static GogGalaxyManager Instance
    {
        get
        {
            if (IsDisabled)
                return null;
            // AddComponent runs Awake immediately, which registers the new component as instance
            // and initializes the SDK before this returns.
            return instance == null ? new GameObject(nameof (GogGalaxyManager)).AddComponent<GogGalaxyManager>() : instance;
        }
    }

    public static bool Initialized
    {
        get
        {
            // Goes through Instance, so reading Initialized can create the manager and trigger SDK
            // initialization.
            GogGalaxyManager manager = GogGalaxyManager.Instance;
            return manager != null && manager.initialized;
        }
    }

    private void Awake()
    {
        // Removes extra copies, for example one placed in a scene after the lazily created one, so
        // only one object owns the SDK.
        if (GogGalaxyManager.IsDisabled || GogGalaxyManager.instance != null)
        {
            UnityEngine.Object.Destroy(this.gameObject);
        }
        else
        {
            GogGalaxyManager.instance = this;
            UnityEngine.Object.DontDestroyOnLoad(this.gameObject);
            try
            {
                // On failure initialized stays false, so OnEnable skips sign-in, Update skips
                // ProcessData and OnDestroy skips Shutdown.
                GalaxyInstance.Init(new InitParams(GOG_CLIENT_ID, GOG_CLIENT_SECRET));
            }
            catch (GalaxyInstance.Error ex)
            {
                Debug.LogError("Failed to initialize GOG Galaxy: Error = " + ex.ToString(), this);
                return;
            }
            Debug.Log("Galaxy SDK was initialized", this);
            this.initialized = true;
        }
    }

    private void ListenersInit()
    {
        // Keeps a single listener instance across repeated enables.
        if (this.authListener != null)
            return;
        this.authListener = new GogGalaxyManager.AuthenticationListener();
    }

    private void ListenersDispose()
    {
        if (this.authListener == null)
            return;
        this.authListener.Dispose();
    }

    private void SignIn()
    {
        Debug.Log("Signing user in...");
        try
        {
            GalaxyInstance.User().SignInGalaxy();
        }
        catch (GalaxyInstance.Error ex)
        {
            Debug.LogWarning("SignIn failed for reason " + ex);
        }
    }

    private void OnEnable()
    {
        // Unity runs Awake before OnEnable, so when Init succeeded, initialized is already true
        // here and sign-in follows immediately.
        if (GogGalaxyManager.instance == null)
            GogGalaxyManager.instance = this;
        if (!this.initialized)
            return;
        this.ListenersInit();
        this.SignIn();
    }

    private void OnDisable() => this.ListenersDispose();

    private void OnDestroy()
    {
        // A duplicate destroyed in Awake never became instance, so it leaves the static and the
        // SDK alone.
        if (GogGalaxyManager.instance != this)
            return;
        GogGalaxyManager.instance = null;
        if (!this.initialized)
            return;
        GalaxyInstance.Shutdown(true);
    }

    private void Update()
    {
        if (!this.initialized)
            return;
        // Dispatches queued SDK callbacks, including the AuthenticationListener methods, on the
        // main thread.
        GalaxyInstance.ProcessData();
    }

    /// <summary>
    /// Returns false both when the user is not signed in and when the SDK throws; silent suppresses
    /// all logging.
    /// </summary>
    public bool IsSignedIn(bool silent = false)
    {
        bool signedIn = false;
        if (!silent)
            Debug.Log("Checking SignedIn status...");
        try
        {
            signedIn = GalaxyInstance.User().SignedIn();
            if (!silent)
                Debug.Log("User SignedIn: " + signedIn);
        }
        catch (GalaxyInstance.Error ex)
        {
            if (!silent)
                Debug.LogWarning("Could not check user signed in status for reason " + ex);
        }
        return signedIn;
    }

    public void StartStatsAndAchievements()
    {
        // Idempotent: a second call while the component exists adds nothing.
        if (this.StatsAndAchievements == null)
            this.StatsAndAchievements = this.gameObject.AddComponent<GogGalaxyStatsAndAchievements>();
    }

    public void ShutdownStatsAndAchievements()
    {
        if (!(this.StatsAndAchievements != null))
            return;
        UnityEngine.Object.Destroy(this.StatsAndAchievements);
    }

    public class AuthenticationListener : GlobalAuthListener
    {
        public override void OnAuthSuccess()
        {
            Debug.Log("Successfully signed in");
            // Must run before StartStatsAndAchievements, since the added component may rely on
            // MyGalaxyId.
            GogGalaxyManager.myGalaxyID = GalaxyInstance.User().GetGalaxyID();
            GogGalaxyManager.Instance.StartStatsAndAchievements();
        }

        public override void OnAuthFailure(IAuthListener.FailureReason failureReason)
        {
            Debug.LogWarning("Failed to sign in for reason " + failureReason);
        }

        public override void OnAuthLost() => Debug.LogWarning("Authorization lost");
    }
}
