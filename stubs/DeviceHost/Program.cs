// The device host: does what Android and the touch screen do for the app, and no more. It
// launches MainActivity as Android does, sends page appearing/disappearing as pages change,
// prints the screen as text and takes typed input (see Help). Option: --data FOLDER, the app's
// private storage (default: ./device-data).
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using DeviceStandIn;
using Education.Droid;
using Xamarin.Forms.Platform.Android;

namespace DeviceHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var data = "device-data";
            for (var i = 0; i < args.Length - 1; i++)
                if (args[i] == "--data")
                    data = args[i + 1];
            data = Path.GetFullPath(data);
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);

            var device = new Device();
            DeviceHook.RequestPermission = name => device.Ask("permission", name, "Allow", "Deny").ContinueWith(t => t.Result == "Allow");
            DeviceHook.GetPhoto = source => device.Ask("photo", source, "Cancel");
            DeviceHook.OpenUri = uri => device.Opened(uri.ToString());

            HeadlessPlatform.MainThread.Run(() => ActivityManager.Launch(new Intent(null, typeof(MainActivity)))).Wait();
            device.Print();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                    break;
                device.Execute(line.Trim());
            }
            return 0;
        }
    }
}
