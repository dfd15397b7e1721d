// Stand-in for Firebase Analytics (Firebase.Analytics): every event is reported with its parameters
// as "[analytics] name key=value …", and the collection switch as "[analytics] collection …";
// nothing is sent anywhere.
using System.Linq;
using UnityEngine;

namespace Firebase.Analytics
{
    public class Parameter
    {
        internal readonly string theName;
        internal readonly string theValue;

        public Parameter(string parameterName, long parameterValue) : this(parameterName, parameterValue.ToString()) { }

        public Parameter(string parameterName, string parameterValue)
        {
            theName = parameterName;
            theValue = parameterValue;
        }
    }

    public static class FirebaseAnalytics
    {
        public const string ParameterItemId = "item_id";
        public const string ParameterItemName = "item_name";
        public const string ParameterValue = "value";

        public static void SetAnalyticsCollectionEnabled(bool enabled) =>
            Engine.Report("analytics", "collection " + (enabled ? "enabled" : "disabled"));

        public static void LogEvent(string name) => Engine.Report("analytics", name);

        public static void LogEvent(string name, params Parameter[] parameters) =>
            Engine.Report("analytics", name + string.Concat(parameters.Select(p => " " + p.theName + "=" + p.theValue)));
    }
}
