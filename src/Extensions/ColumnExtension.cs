/*
 * Attached properties for TreeListView columns: setting IsEnabled to true on a TreeListView
 * creates a ColumnExtensionHelper for it, while Width and MinWidth store per-column sizes, with
 * MinWidth defaulting to 30.
 */
using System.Windows;
using System.Windows.Controls;
using Soltemex.DroidBuilder.Controls;

namespace Soltemex.DroidBuilder.Extensions
{
    public static class ColumnExtension
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled",
            typeof(bool),
            typeof(ColumnExtension),
            new FrameworkPropertyMetadata(OnIsEnabledChanged));

        /// <summary>
        /// No default is given, so a column whose Width is never set is not treated as
        /// proportional.
        /// </summary>
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.RegisterAttached("Width",
            typeof(GridLength),
            typeof(ColumnExtension),
            new FrameworkPropertyMetadata());

        public static readonly DependencyProperty MinWidthProperty =
            DependencyProperty.RegisterAttached("MinWidth",
            typeof(double),
            typeof(ColumnExtension),
            new FrameworkPropertyMetadata(30.0d));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool isEnabled)
        {
            obj.SetValue(IsEnabledProperty, isEnabled);
        }

        private static void OnIsEnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TreeListView listView = sender as TreeListView;
            // Acts only on TreeListView targets and only when the value turns true; setting it
            // back to false does nothing, and the helper is not stored here.
            if (listView != null && (bool)e.NewValue)
            {
                new ColumnExtensionHelper(listView);
            }
        }

        public static GridLength GetWidth(DependencyObject obj)
        {
            return (GridLength)obj.GetValue(WidthProperty);
        }

        public static void SetWidth(DependencyObject obj, GridLength width)
        {
            obj.SetValue(WidthProperty, width);
        }

        public static double GetMinWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(MinWidthProperty);
        }

        public static void SetMinWidth(DependencyObject obj, double minWidth)
        {
            obj.SetValue(MinWidthProperty, minWidth);
        }

        public static bool IsProportionalColumn(GridViewColumn gridViewColumn)
        {
            // For example, a Width of "2*" gives true, while "100" or "Auto" gives false.
            return GetWidth(gridViewColumn).IsStar;
        }
    }
}
