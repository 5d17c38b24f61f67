/*
 * Switches the status bar between a hex-colored style and a white one.
 */
namespace Education.Interfaces
{
	public interface IStatusBarStyleManager
	{
		void SetColoredStatusBar(string hexColor);
		void SetWhiteStatusBar();
	}
}
