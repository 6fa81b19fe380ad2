/*
 * Sends custom game events to Unity Analytics. Events with exactly one data entry are also
 * forwarded to the Tenjin manager. RegisterMilestone sends a milestone to both services.
 * SetTotalTubCount builds a one-entry event, which TrackEvent forwards to both, and then passes
 * the same count to the Fuse manager as a level.
 */
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using JalraTra.Core.Common;
using UnityEngine;
using UnityEngine.Analytics;

public class AnalyticsManager : Singleton<AnalyticsManager> {

    public void TrackEvent( string name, Dictionary<string,object> eventData ) {
        Analytics.CustomEvent( name , eventData );

        // Only a single-entry event is forwarded, with its value keeping its type. For example,
        // {"Count": 7} reaches Tenjin as an int, while an event with three entries goes only to
        // Unity Analytics.
        if (eventData.Count == 1) {
            object val = eventData.First().Value;
            // A value of any type other than int, double, bool or string matches none of these
            // branches, so it goes only to Unity Analytics.
            if (val is int) {
                Singleton<TenjinManager>.Instance.SendEvent(name, (int)val);
            } else if (val is double) {
                Singleton<TenjinManager>.Instance.SendEvent(name, (double)val);
            } else if (val is bool) {
                Singleton<TenjinManager>.Instance.SendEvent(name, (bool)val);
            } else if (val is string) {
                Singleton<TenjinManager>.Instance.SendEvent(name, (string)val);
            }
        }
    }

    public void RegisterMilestone(string name) {
        Analytics.CustomEvent( name );
        Singleton<TenjinManager>.Instance.SendMilestone(name);
    }

    public void SetTotalTubCount(int level) {
        string eventName = "TotalTubCount";
        Dictionary<string, object> eventData = new Dictionary<string, object>();
        // The int value makes this a single-entry int event, so TrackEvent also forwards it to
        // Tenjin.
        eventData.Add("Count", level);
        TrackEvent(eventName, eventData);

        Singleton<FuseManager>.Instance.SetLevel(level);

    }

}
