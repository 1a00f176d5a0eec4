// Stand-in for the Microsoft.AppCenter package, which no registry here serves: Start records the secret
// and the services it was given; nothing is sent anywhere.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static bool Configured { get; private set; }
        public static string AppSecret { get; private set; }
        public static IReadOnlyList<Type> StartedServices { get; private set; } = Array.Empty<Type>();

        public static void Start(string appSecret, params Type[] services)
        {
            Configured = true;
            AppSecret = appSecret;
            StartedServices = services ?? Array.Empty<Type>();
        }
    }
}
