/*
 * Exposes the app's version name and version code as strings.
 */
namespace Education.Interfaces
{
	public interface ISystemInformation
	{
        string VersionName { get; }
        string VersionCode { get; }
	}
}
