/*
 * Items control that shows a sequence of steps and sets each step's state from CurrentIndex. Steps
 * before the index are enabled but ignore hits, the current step is enabled and clickable, and
 * later steps are disabled. The same update runs when CurrentIndex changes and whenever the
 * container generator's status changes, so containers generated after the index was set still get
 * the right state.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace EmbeddedUI.Views
{
    [ExcludeFromCodeCoverage]
    public class ProcessNavigationControl : ItemsControl
    {
        public ProcessNavigationControl()
        {
            // Containers may not exist yet when CurrentIndex is first set, because
            // ContainerFromIndex returns null for them. This event reapplies the state once they
            // are generated.
            ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
        }

        private void ItemContainerGenerator_StatusChanged(object? sender, EventArgs e)
        {
            UpdateStepControl(this, CurrentIndex);
        }

        #region CurrentIndex (int)

        /// <summary>
        /// Current Index of Step
        /// </summary>
        public int CurrentIndex
        {
            get { return (int)GetValue(CurrentIndexProperty); }
            set { SetValue(CurrentIndexProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CurrentIndex.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CurrentIndexProperty =
            DependencyProperty.Register(nameof(CurrentIndex), typeof(int), typeof(ProcessNavigationControl),
                new PropertyMetadata(0, OnStepIndexChanged));

        private static void OnStepIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpdateStepControl(d as ItemsControl, (int)e.NewValue);
        }

        private static void UpdateStepControl(ItemsControl itemsControl, int currentIndex)
        {
            // Example with CurrentIndex 2 and five items: items 0 and 1 are enabled but not
            // hit-testable, item 2 is fully active, and items 3 and 4 are disabled.
            for (int i = 0; i < currentIndex; i++)
            {
                var obj = itemsControl.ItemContainerGenerator.ContainerFromIndex(i);
                obj?.SetValue(IsEnabledProperty, true);
                obj?.SetValue(IsHitTestVisibleProperty, false);
            }

            // An index with no generated container gives null, and the null-conditional calls then
            // skip it.
            var current = itemsControl.ItemContainerGenerator.ContainerFromIndex(currentIndex);
            current?.SetValue(IsEnabledProperty, true);
            current?.SetValue(IsHitTestVisibleProperty, true);

            for (int i = currentIndex + 1; i < itemsControl.Items.Count; i++)
            {
                var obj = itemsControl.ItemContainerGenerator.ContainerFromIndex(i);
                obj?.SetValue(IsEnabledProperty, false);
                obj?.SetValue(IsHitTestVisibleProperty, false);
            }
        }

        #endregion CurrentIndex (int)
    }
}
