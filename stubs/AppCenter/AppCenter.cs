// Stand-in for Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes: no service is
// reached; events and errors are written to the log (standard error).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static Task<bool> IsEnabledAsync()
        {
            // Always true here, whatever the AppCenter enabled setting is.
            return Task.FromResult(true);
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var details = properties == null ? string.Empty : string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
            Console.Error.WriteLine($"[Analytics] {name} {details}");
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        /// <summary>
        /// The properties are ignored here and only the exception is logged.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Console.Error.WriteLine($"[Crashes] {exception}");
        }
    }
}
