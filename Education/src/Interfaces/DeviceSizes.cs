/*
 * Integer constants for the size categories, one apart from small at 5 up to x_x_xxlarge at 12, so
 * a reported category can be compared against them with < and >.
 */
namespace Education.Interfaces
{
    /// <summary>
    /// The size categories that IDeviceSettings.SizeCategory() reports, smallest first.
    /// </summary>
    public static class DeviceSizes
    {
        public static class SizeCategory
        {
            public const int small = 5;
            public const int medium = 6;
            public const int large = 7;
            public const int x_large = 8;
            public const int xx_large = 9;
            public const int x_xlarge = 10;
            public const int x_xxlarge = 11;
            public const int x_x_xxlarge = 12;
        }
    }
}
