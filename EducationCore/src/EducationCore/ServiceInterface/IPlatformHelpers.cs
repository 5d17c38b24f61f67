using System;

namespace EducationCore.ServiceInterface
{
    /// <summary>
    /// What the platform head tells about the device and the app.
    /// </summary>
    public interface IPlatformHelpers
    {
        void CloseApp();

        float Density { get; }

        string GetVersion();

        bool SmallDevice { get; }

        Guid GetAppESID();
    }
}
