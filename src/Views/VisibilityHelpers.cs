/*
 * Attached boolean properties that set an element's Visibility from bindings. IsVisible true shows
 * the element and false collapses it. IsHidden true hides it while keeping its layout space, and
 * false shows it. Both callbacks write Visibility directly, so when both properties are used on
 * one element, the last one to change decides.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace EmbeddedUI.Views
{
    [ExcludeFromCodeCoverage]
    public static class VisibilityHelpers
    {
        #region IsVisible

        public static bool GetIsVisible(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsVisibleProperty);
        }

        public static void SetIsVisible(DependencyObject obj, bool value)
        {
            obj.SetValue(IsVisibleProperty, value);
        }

        /// <summary>
        /// The callback runs only when the value changes, so setting IsVisible to true on an
        /// element that still has the default true leaves its Visibility as it is.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(VisibilityHelpers),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, OnIsVisibleChanged));

        private static void OnIsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Targets that aren't a UIElement are ignored.
            if (d is UIElement element)
            {
                element.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion IsVisible

        #region IsHidden

        public static bool GetIsHidden(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsHiddenProperty);
        }

        public static void SetIsHidden(DependencyObject obj, bool value)
        {
            obj.SetValue(IsHiddenProperty, value);
        }

        /// <summary>
        /// With a default of false, setting IsHidden to false on a fresh element fires no callback
        /// and leaves its Visibility unchanged.
        /// </summary>
        public static readonly DependencyProperty IsHiddenProperty =
            DependencyProperty.RegisterAttached("IsHidden", typeof(bool), typeof(VisibilityHelpers),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, OnIsHiddenChanged));

        private static void OnIsHiddenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement element)
            {
                // Hidden, unlike Collapsed, keeps the element's space in layout.
                element.Visibility = (bool)e.NewValue ? Visibility.Hidden : Visibility.Visible;
            }
        }

        #endregion IsHidden
    }
}
