// Stand-in for Microsoft.AppCenter.Analytics, which no registry here serves: the analytics
// service is not rebuilt. Events are kept in memory on this machine and sent nowhere.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        static readonly List<KeyValuePair<string, IDictionary<string, string>>> events = new List<KeyValuePair<string, IDictionary<string, string>>>();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (events)
                events.Add(new KeyValuePair<string, IDictionary<string, string>>(name, properties));
        }
    }
}
