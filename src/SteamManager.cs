using System;
using System.IO;
using System.Text;
using UnityEngine;
using Steamworks;

//
// The SteamManager provides a high level wrapper around the Steamworks API.
//
// It handles initialization and shutdown of the native API.
//
// This component is marked with `DontDestroyOnLoad`, and will survive between scene
// loads. Only one instance is kept; further ones destroy their GameObject.
//
// All of the API functions are exposed via the static SteamAPI object. The
// component simply pumps the native SDK callbacks.
//
[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
	/// <summary>
	/// Steam is used only when version.txt exists, looked up relative to the current working
	/// directory.
	/// </summary>
	public const uint STEAM_APP_ID = 812040;

	public const string GAME_VERSION_FILE = "version.txt";
	/// <summary>
	/// Cached after the first read of IsDisabled, so the file is checked only once per session.
	/// </summary>
	static private bool isDisabled;
	static private bool isDisabledCheckDone;
	static public bool IsDisabled { get {
			if (!isDisabledCheckDone) {
				isDisabled = !File.Exists (GAME_VERSION_FILE);
				if (isDisabled)
					Debug.Log ("Steam integration is disabled");
				isDisabledCheckDone = true;
			}
			return isDisabled;
		}}

	static private SteamManager instance;

	/// <summary>
	/// Reading this can create the manager. AddComponent runs Awake at once, and Awake registers
	/// the new instance.
	/// </summary>
	static private SteamManager Instance { get {
			if(IsDisabled)
				return null;
			return instance ? instance : new GameObject ("SteamManager").AddComponent<SteamManager> ();
		}}

	//-------------------------------------------------------------------------
	// Purpose: Returns true if the Steamworks API has been successfully initialized.
	//-------------------------------------------------------------------------
	static public bool Initialized { get { return Instance && Instance.initialized; } }

	private bool initialized;


	//-------------------------------------------------------------------------
	// Purpose: Called when Steam wants to show a warning or error message.
	//-------------------------------------------------------------------------
	private SteamAPIWarningMessageHook_t steamAPIWarningMessageHook;
	private static void SteamAPIDebugTextHook(int nSeverity, System.Text.StringBuilder pchDebugText)
	{
		Debug.LogWarning (pchDebugText);
	}

	void Awake()
	{
		// Only the first manager survives. Later ones, and every one while Steam is disabled,
		// remove their whole GameObject.
		if(IsDisabled || SteamManager.instance != null) {
			Destroy (this.gameObject);
			return;
		}
		SteamManager.instance = this;

		// everInitialized is static and set only after a successful Init. A manager that follows a
		// destroyed, initialized one throws here instead of initializing again.
		if (everInitialized) {
			// If you see this error, it means that you have called SteamAPI_Init twice. There is only SteamAPI_Init, you only need to call it once.
			throw new System.Exception ("Tried to Initialize the SteamAPI twice in one session!");
		}

		// We want our SteamManager Instance to persist across scenes.
		DontDestroyOnLoad(gameObject);
		// Both checks only log, so startup continues even when they fail.
		if (!Packsize.Test())
		{
			Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
		}

		if (!DllCheck.Test())
		{
			Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
		}

		try {
			// If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the 
			// Steam client and also launches this game again if the User owns it. This can act as a rudimentary form of DRM.
			// See the Valve documentation for more information: https://partner.steamgames.com/doc/sdk/api#initialization_and_shutdown
			if (SteamAPI.RestartAppIfNecessary((AppId_t)STEAM_APP_ID))
			{
				// Steam is relaunching the game through the client, so this copy quits without
				// initializing.
				Application.Quit();
				return;
			}
		}
		catch (System.DllNotFoundException e) { // We catch this exception here, as it will be the first occurence of it.
			Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);

			Application.Quit();
			return;
		}

		// Initializes the Steamworks API.
		// If this returns false then this indicates one of the following conditions:
		// [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
		// [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline]steam_appid.txt[/code-inline] file.
		// [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
		// [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
		// [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
		// Valve's documentation for this is located here:
		// https://partner.steamgames.com/doc/sdk/api#initialization_and_shutdown
		initialized = SteamAPI.Init();
		// On failure instance stays set, so Initialized keeps returning false without creating
		// another manager.
		if (!initialized)
		{
			Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);

			return;
		}
		Debug.Log ("Steam API was initialized", this);
		everInitialized = true;
	}

	static private bool everInitialized;

	// This should only ever get called on first load and after an Assembly reload, You should never Disable the Steamworks Manager yourself.
	void OnEnable()
	{
		// Re-registers after an assembly reload, when the static field has been cleared but this
		// component survives.
		if(instance == null) {
			instance = this;
		}

		if (!initialized) {
			return;
		}

		// The delegate is kept in a field so it is not collected while native code still holds it.
		if (steamAPIWarningMessageHook == null)
		{
			// Set up our callback to recieve warning messages from Steam.
			// You must launch with "-debug_steamapi" in the launch args to recieve warnings.
			steamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
			SteamClient.SetWarningMessageHook(steamAPIWarningMessageHook);
		}
	}

	// OnApplicationQuit gets called too early to shutdown the SteamAPI.
	// Because the SteamManager should be persistent and never disabled or destroyed we can shutdown the SteamAPI here.
	// Thus it is not recommended that you Disable/Destroy this component.
	void OnDestroy()
	{
		// Duplicates destroyed in Awake reach here too. Only the registered instance may shut the
		// API down.
		if(instance != this)
			return;
		instance = null;

		if (!initialized)
		{
			return;
		}

		// everInitialized stays true, so no later Init is allowed this session.
		SteamAPI.Shutdown();
	}

	void Update()
	{
		// Callbacks are pumped once per frame, and none are delivered while Init has failed.
		if (!initialized) {
			return;
		}

		// Run Steam client callbacks
		SteamAPI.RunCallbacks();
	}
}
