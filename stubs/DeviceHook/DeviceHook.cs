// The hook through which stand-ins ask the device for what the user or the hardware answers:
// permission dialogs, camera and gallery, URIs to open, the display. The device host fills it;
// while it is empty, nothing is granted, no photo comes back and no URI is opened.
using System;
using System.Threading.Tasks;

namespace DeviceStandIn
{
    public static class DeviceHook
    {
        /// <summary>Asks the user to grant a permission (by name); true when granted.</summary>
        public static Func<string, Task<bool>> RequestPermission { get; set; }

        /// <summary>Lets the user take a photo ("camera") or pick one ("gallery"); the file's path, or null.</summary>
        public static Func<string, Task<string>> GetPhoto { get; set; }

        /// <summary>Hands a URI (tel:, mailto:, a route, a file) to the device.</summary>
        public static Action<Uri> OpenUri { get; set; }

        /// <summary>The display's size in pixels and its density.</summary>
        public static double DisplayWidth { get; set; } = 1080;
        public static double DisplayHeight { get; set; } = 1920;
        public static double DisplayDensity { get; set; } = 2.75;
    }
}
