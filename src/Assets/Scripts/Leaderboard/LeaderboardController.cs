/*
 * Keeps the local player's best score for one leaderboard through Unity's Social API. Initialize
 * loads the stored score into Highscore, and UpdatedHighscore reports a new value only when it
 * beats that cached value. Scores passed in before Initialize are ignored, because Leaderboard is
 * still null then.
 */
using System;
using JalraTra.Core.Common;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class LeaderboardController : Singleton<LeaderboardController>
{
    public string LeaderboardID;

    /// <summary>
    /// Starts at int.MinValue so the first reported score always counts as higher, e.g. 0 &gt;
    /// -2147483648.
    /// </summary>
    private long _Highscore = int.MinValue;
    public ILeaderboard Leaderboard { get; set; }

    public long Highscore
    {
        get { return _Highscore; }
    }

    public void Initialize()
    {
        Debug.Log("[GC] User ID: " + Social.localUser.id);

        Leaderboard = Social.CreateLeaderboard();
        Leaderboard.id = LeaderboardID;
        Leaderboard.LoadScores(OnScoresLoaded);
    }

    public void UpdatedHighscore(double newHighscore)
    {
        if (Leaderboard != null)
        {
            // The cast drops the fraction, so 12.9 becomes 12 and only beats a stored 11 or lower.
            var highscoreCasted = (long) newHighscore;

            if (highscoreCasted > Highscore)
            {
                _Highscore = highscoreCasted;
                Social.ReportScore(_Highscore, LeaderboardID, OnScoresSubmitted);
            }
        }
    }

    private void OnScoresLoaded(bool success)
    {
        Debug.Log("[GC] Score Load Success? : " + success);

        if (success)
        {
            _Highscore = Leaderboard.localUserScore.value;
            Debug.Log("[GC] HighSore: " + _Highscore);
            Debug.Log("[GC] HighSore2: " + Leaderboard.localUserScore.formattedValue);
        }
    }

    private void OnScoresSubmitted(bool success)
    {
        Debug.Log("[GC] Score submitted successfully? : " + success);
    }
}
