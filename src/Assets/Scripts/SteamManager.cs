/*
 * Starts Steamworks once per run and keeps it running. Awake keeps only the first instance, quits
 * when Steam asks to relaunch the game, initialises the API, registers the stats and achievement
 * callbacks and then tells BBSteamController that Steam is available. Update calls
 * SteamAPI.RunCallbacks every frame, which is what delivers those callbacks, and OnDestroy shuts
 * the API down. After a failed initialisation, m_bInitialized makes every later step return early.
 * The handlers ignore results for other game IDs: received stats are passed on to
 * BBSteamController, while store results are only logged.
 */
using Steamworks;
using System.Text;
using UnityEngine;

class SteamManager : MonoBehaviour
{
private static SteamManager m_instance;

    public Callback<UserStatsReceived_t> userStatsReceivedCallback;
    protected Callback<UserStatsReceived_t> m_UserStatsReceived;
    protected Callback<UserStatsStored_t> userStatsStored;
    protected Callback<UserAchievementStored_t> userAchievementStored;


private CGameID gameID;
/// <summary>
/// This flag belongs to each instance, so a destroyed duplicate, which never initialised, skips
/// SteamAPI.Shutdown in its own OnDestroy.
/// </summary>
private bool m_bInitialized = false;

/// <summary>
/// Reads the static instance, so a SteamManager must already have run Awake or OnEnable before this
/// is read.
/// </summary>
public static bool Initialized
{
    get
    {
        return m_instance.m_bInitialized;
    }
}

private SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

/// <summary>
/// The attribute lets native Steam code call this static method on platforms that are compiled
/// ahead of time.
/// </summary>
[AOT.MonoPInvokeCallback(typeof(SteamAPIWarningMessageHook_t))]
private static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
{
    Debug.LogWarning(pchDebugText);
}

private void Awake()
{

    Debug.Log("[STEAM CONTROLLER] Awake");
    // Only one instance of SteamManager at a time!
    if (m_instance != null)
    {
        Destroy(gameObject);
        return;
    }
    m_instance = this;
    // Keeps the manager alive across scene loads, so a scene change does not trigger OnDestroy and
    // its SteamAPI.Shutdown.
    DontDestroyOnLoad(gameObject);

    // Initialize Steamworks
    Debug.Log("[STEAM CONTROLLER] check RestartAppIfNecessary");
    try {
        // A true result means Steam will start the game itself, so this copy quits.
        if (SteamAPI.RestartAppIfNecessary(AppId_t.Invalid)) {
            Debug.Log("[STEAM CONTROLLER] check RestartAppIfNecessary returned true, quitting");
            Application.Quit();
            return;
        }
    }
    catch (System.DllNotFoundException e) { // We catch this exception here, as it will be the first occurrence of it.
        Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);
        Application.Quit();
        return;
    }
    Debug.Log("[STEAM CONTROLLER] trying to init steam");
    m_bInitialized = SteamAPI.Init();
    if (!m_bInitialized)
    {
        Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);
        return;
    }
    ConsoleText.Log("[STEAM CONTROLLER] steamworks did initialize");
    // Stored so that each stats callback's game ID can be compared against it.
    gameID = new CGameID(SteamUtils.GetAppID());

    // These callbacks fire only when Update calls SteamAPI.RunCallbacks.
    userStatsReceivedCallback = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
    userStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
    userAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);

    BBSteamController.instance.steamIsAvailable = true;
    BBSteamController.instance.startupSteam();
}

private void OnEnable()
{
    if (m_instance == null)
    {
        m_instance = this;
    }

    if (!m_bInitialized)
        return;

    // Unity calls OnEnable right after Awake, so on the first enable Steam is already initialised.
    // The null check installs the warning hook only once.
    if (m_SteamAPIWarningMessageHook == null)
    {
        m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
        SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
    }

}

private void OnDestroy()
{
    if (!m_bInitialized)
        return;
    SteamAPI.Shutdown();
}

private void Update()
{
    if (!m_bInitialized)
        return;
    // Run Steam client callbacks
    SteamAPI.RunCallbacks();
}

void OnUserStatsReceived(UserStatsReceived_t pCallback)
{
    // we may get callbacks for other games' stats arriving, ignore them
    if ((ulong)gameID != pCallback.m_nGameID)
        return;
    // Only a successful fetch leads to loadUserStats.
    if (EResult.k_EResultOK != pCallback.m_eResult)
        return;
    BBSteamController.instance.loadUserStats();
}

void OnUserStatsStored(UserStatsStored_t pCallback)
{
    // we may get callbacks for other games' stats arriving, ignore them
    if ((ulong)gameID == pCallback.m_nGameID)
    {
        if (EResult.k_EResultOK == pCallback.m_eResult)
        {
            Debug.Log("StoreStats - success");
        }
        else if (EResult.k_EResultInvalidParam == pCallback.m_eResult)
        {
            // One or more stats we set broke a constraint. They've been reverted.
            Debug.Log("StoreStats - some failed to validate");
        }
        else
        {
            Debug.Log("StoreStats - failed, " + pCallback.m_eResult);
        }
    }
}

void OnAchievementStored(UserAchievementStored_t pCallback)
{
    // we may get callbacks for other games' stats arriving, ignore them
    if ((ulong)gameID == pCallback.m_nGameID)
    {
        // 0 max progress means its just a plain achievement not a progress
        if (0 == pCallback.m_nMaxProgress)
        {
            Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
        }
        else
        {
            Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
        }
    }
}

}
