/*
 * Keeps the player's platform achievements and reports achievement progress through Unity's Social
 * API. Initialize starts an asynchronous load, and its callback fills the Achievements array.
 * UpdatedAchievement reports progress without reading the array at all.
 */
using System;
using JalraTra.Core.Common;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class AchievementController : Singleton<AchievementController> {

    #region PROPERTIES ####################################################################################

    /// <summary>
    /// Stays null until the first load returns at least one achievement, and a later empty or
    /// failed load leaves the earlier array in place.
    /// </summary>
    public IAchievement[] Achievements {
        get ; set ;
    }

    #endregion

    #region PUBLIC METHODS ######################################################################################

    public void Initialize() {
        LoadAchievements();
    }

    public void UpdatedAchievement(string id, double progress) {
        Debug.Log( "[GC] Setting achievement " + id + " to " + progress );
        // The callback is null, so whether the platform accepted the report is never seen here.
        Social.ReportProgress(id, progress, null);
    }

    #endregion

    #region PRIVATE METHODS #################################################################################

    void LoadAchievements() {
        Social.LoadAchievements((IAchievement[] achievements) => {
            // Both a null result and a zero-length result count as a failed load. Only a non-empty
            // array replaces Achievements.
            if (achievements != null && achievements.Length > 0) {
                Debug.Log( "[GC] got " + achievements.Length + " achievements" );
                Achievements = achievements;
            }  else {
                Debug.LogWarning( "Couldn't retrieve achievements." );
            }
        } );
    }

    #endregion

}
