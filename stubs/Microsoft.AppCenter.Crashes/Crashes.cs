// Stand-in for the Microsoft.AppCenter.Crashes package, which no registry here serves: the service type
// passed to AppCenter.Start; reported errors are kept in memory.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static List<Exception> TrackedErrors { get; } = new List<Exception>();
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) { lock (TrackedErrors) TrackedErrors.Add(exception); }
    }
}
