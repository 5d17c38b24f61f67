/*
 * Declares a Xamarin.Forms view type that adds no properties or behavior.
 */
using Xamarin.Forms;

namespace Education.CustomControls
{
	public class IndeterminateProgressBar : View
	{
		public IndeterminateProgressBar()
		{
		}
	}
}
