/*
 * Draws a thin separator line as a BoxView. The line is 1 unit across and its other size is left
 * at -1, so the layout stretches it. The spacing properties become margin on the two sides that
 * face across the line.
 */
using Xamarin.Forms;

namespace Education.Controls
{
    public enum SeparatorOrientation
    {
        Horizontal,
        Vertical
    }

    public enum StrokeType
    {
        Solid,
        Dotted,
        Dashed,
        Rectangular
    }

    /// <summary>
    /// A thin line between parts of a page, with space before and after it.
    /// </summary>
    public class esSeparator : BoxView
    {
        private SeparatorOrientation _orientation;
        private double _spacingBefore;
        private double _spacingAfter;

        public esSeparator()
        {
            // Assigns through the property so that its setter applies the sizes and margin to a
            // new separator.
            Orientation = SeparatorOrientation.Horizontal;
        }

        public SeparatorOrientation Orientation
        {
            get => _orientation;
            set
            {
                _orientation = value;
                // A request of -1 means no size is requested, so the layout decides the length of
                // the line.
                HeightRequest = value == SeparatorOrientation.Horizontal ? 1 : -1;
                WidthRequest = value == SeparatorOrientation.Vertical ? 1 : -1;
                UpdateMargin();
            }
        }

        public StrokeType StrokeType { get; set; }

        public double SpacingBefore { get => _spacingBefore; set { _spacingBefore = value; UpdateMargin(); } }

        public double SpacingAfter { get => _spacingAfter; set { _spacingAfter = value; UpdateMargin(); } }

        private void UpdateMargin()
        {
            // With SpacingBefore 8 and SpacingAfter 4, a horizontal line gets Thickness(0, 8, 0,
            // 4) and a vertical one gets Thickness(8, 0, 4, 0).
            Margin = Orientation == SeparatorOrientation.Horizontal
                ? new Thickness(0, SpacingBefore, 0, SpacingAfter)
                : new Thickness(SpacingBefore, 0, SpacingAfter, 0);
        }
    }
}
