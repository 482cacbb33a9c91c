/*
 * Shape that draws one step of an arrow-like process bar, picking its outline from where its
 * templated parent's container sits in the owning ItemsControl. The first step has a flat left
 * edge and a pointed right edge, and middle steps are notched on the left and pointed on the
 * right. The last step is notched on the left and flat on the right. The position is looked up on
 * the first geometry request and cached.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EmbeddedUI.Views
{
    [ExcludeFromCodeCoverage]
    public class ProcessStepShape : Shape
    {
        /// <summary>
        /// Cached position: 0 means first, 1 middle and 2 end; it stays null until GetGeometry
        /// first runs.
        /// </summary>
        private int? _position;

        #region Geometry

        /// <summary>
        /// Returns the Geometry for the Step
        /// </summary>
        protected override Geometry DefiningGeometry => GetGeometry();

        #endregion Geometry

        #region MeasureOverride

        /// <summary>
        /// Don't let the Shape sizes itself, because we don't know the desired size.
        /// </summary>
        protected override Size MeasureOverride(Size constraint) => constraint;

        #endregion MeasureOverride

        #region GetGeometry

        /// <summary>
        /// Calculates the Shape's Geometry.
        /// </summary>
        private Geometry GetGeometry()
        {
            // The stroke thickness is subtracted from the actual size to get the width and height
            // used for the outline.
            double width = ActualWidth - StrokeThickness;
            double height = ActualHeight - StrokeThickness;

            // Because of this cache, the position is not recomputed if items are later added or
            // removed.
            if (_position == null)
            {
                // Determine if First, in Middle or at End
                var parentItemsControl = ItemsControl.ItemsControlFromItemContainer(TemplatedParent);
                var index = parentItemsControl.ItemContainerGenerator.IndexFromContainer(TemplatedParent);
                // The end check runs first, so a single item, whose index 0 is also the last, gets
                // the end shape.
                if (index == (parentItemsControl.Items.Count - 1))
                {
                    _position = 2; // End
                }
                else if (index == 0)
                {
                    _position = 0; // First
                }
                else
                {
                    _position = 1; // Middle
                }
            }

            switch (_position)
            {
                case 1: // Middle
                    // Example with width 110 and height 40: the path runs 100 along the top,
                    // points 10 out at mid-height 20, runs back along the bottom, and cuts a notch
                    // 10 inward at mid-height on the left.
                    return Geometry.Parse(string.Format(CultureInfo.InvariantCulture, "M 0,0 h {0} l 10, {1} l -10, {1} h -{0} l 10, -{1} Z", width - 10, height / 2));

                case 0: // First
                    return Geometry.Parse(string.Format(CultureInfo.InvariantCulture, "M 0,0 h {0} l 10, {1} l -10, {1} h -{0} Z", width - 10, height / 2));

                case 2: // End
                    // The right edge runs straight down the full height, and the left side is
                    // notched 10 inward at mid-height.
                    return Geometry.Parse(string.Format(CultureInfo.InvariantCulture, "M 0,0 h {0} v {2} h -{0} l 10, -{1} Z", width, height / 2, height));

                default:
                    return Geometry.Empty;
            }
        }

        #endregion GetGeometry
    }
}
