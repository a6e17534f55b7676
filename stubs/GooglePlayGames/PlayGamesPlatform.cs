// Stand-in for Google Play Games for Unity (GooglePlayGames.PlayGamesPlatform, GooglePlayGames.BasicApi): sign-in
// always fails, so the player is never signed in and leaderboards are never shown.
using System;
using UnityEngine;

// Only imported by the game (DebugMenu's using directive).
namespace GooglePlayGames.BasicApi
{
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform s_Instance;

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (s_Instance == null) s_Instance = new PlayGamesPlatform();
                return s_Instance;
            }
        }

        public static PlayGamesPlatform Activate()
        {
            return Instance;
        }

        public bool IsAuthenticated()
        {
            return false;
        }

        public void Authenticate(Action<bool> callback)
        {
            Debug.Log("[PlayGames stand-in] sign-in not available: not authenticated");
            if (callback != null) callback(false);
        }

        // Scores are only posted for a signed-in player, which never happens here.
        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Debug.Log("[PlayGames stand-in] not signed in: score " + score + " for " + board + " not posted");
            if (callback != null) callback(false);
        }

        public void ShowLeaderboardUI()
        {
            Debug.Log("[PlayGames stand-in] not signed in: leaderboard UI not shown");
        }
    }
}
