// Stand-in for the Microsoft.AppCenter.Analytics package, which no registry here serves: the service type
// passed to AppCenter.Start; events are kept in memory.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static List<string> TrackedEvents { get; } = new List<string>();
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) { lock (TrackedEvents) TrackedEvents.Add(name); }
    }
}
