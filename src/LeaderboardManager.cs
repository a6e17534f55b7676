using UnityEngine;
using GooglePlayGames;

/// <summary>
/// The endless mode height leaderboard on Google Play Games. Shows it when the menus ask, signing
/// the player in first if needed, and posts the best endless height before showing it.
/// </summary>
public class LeaderboardManager : MonoBehaviour
{
    private static LeaderboardManager _instance = null;
    public static LeaderboardManager instance
    {
        get
        {
            return _instance;
        }
    }

    [SerializeField]
    private string m_LeaderboardIDEndlessMaxHeight = "YOUR_LEADERBOARD_ID_ENDLESS_MAX_HEIGHT";

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);
        PlayGamesPlatform.Activate();
    }

    void Start()
    {
        LevelMenu.OnShowLeaderboard += HandleEventShowLeaderboard;
        FailMenu.OnShowExternalLeaderboard += HandleEventShowLeaderboard;
        // Try to sign in quietly at start, so the leaderboard can open straight away later.
        PlayGamesPlatform.Instance.Authenticate(HandleSignInAtStart);
    }

    void OnDestroy()
    {
        LevelMenu.OnShowLeaderboard -= HandleEventShowLeaderboard;
        FailMenu.OnShowExternalLeaderboard -= HandleEventShowLeaderboard;
    }

    public bool GetLoggedInStatus()
    {
        return PlayGamesPlatform.Instance.IsAuthenticated();
    }

    private void HandleSignInAtStart(bool success)
    {
        Debug.Log("Signing into social system at start, success: " + success);
    }

    private void HandleEventShowLeaderboard()
    {
        if (GetLoggedInStatus())
        {
            PostBestHeightAndShowLeaderboard();
        }
        else
        {
            // Not signed in: ask the player to sign in, and only show the leaderboard if they do.
            Debug.Log("Not logged into social system, trying to sign in before showing leaderboard");
            PlayGamesPlatform.Instance.Authenticate(HandleSignInToShowLeaderboard);
        }
    }

    private void HandleSignInToShowLeaderboard(bool success)
    {
        if (success)
        {
            PostBestHeightAndShowLeaderboard();
        }
        else
        {
            Debug.LogWarning("Could not log into social system, can't show leaderboard");
        }
    }

    private void PostBestHeightAndShowLeaderboard()
    {
        // Leaderboard scores are whole numbers, so the height is posted in whole metres.
        long bestHeight = (long)Mathf.Floor(P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed);
        Debug.Log("Posting best endless height: " + bestHeight + " to leaderboard and showing it");
        PlayGamesPlatform.Instance.ReportScore(bestHeight, m_LeaderboardIDEndlessMaxHeight, HandleScorePosted);
        PlayGamesPlatform.Instance.ShowLeaderboardUI();
    }

    private void HandleScorePosted(bool success)
    {
        Debug.Log("Posted best endless height to leaderboard, success: " + success);
    }
}
