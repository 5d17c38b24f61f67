/*
 * Contract to enable or disable the back button in the navigation bar.
 */
namespace Education.Interfaces
{
	public interface INavigationBar
	{
        void EnableNavigationBackButton(bool enable);
	}
}
