/*
 * Registers a Steamworks callback for the user's stats, requests them from Steam, and sets the
 * static active flag once a successful result arrives.
 */
using Steamworks;

public class SteamStats{
    public static bool active = false;

    protected static Callback<UserStatsReceived_t> m_UserStatsReceived;

    private static void OnUserStatsReceived(UserStatsReceived_t pCallback) {
        // Any result other than OK only logs and leaves active unchanged.
        if (pCallback.m_eResult != EResult.k_EResultOK) {
            UnityEngine.Debug.Log("Failed to receive Stats.");
            return;
        }

        active = true;
    }

    public static void Initialize() {
        m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        SteamUserStats.RequestCurrentStats();
    }
}
