/*
 * Keeps the columns of a TreeListView fitted to its viewport, treating columns that
 * ColumnExtension marks proportional as star widths. On Loaded it walks the visual tree to hook
 * every column header's SizeChanged and the first ScrollViewer's ScrollChanged, watches each
 * column's Width, and runs a first resize; Unloaded detaches these again. A width change is
 * clamped between a minimum and the room left for the other columns, and a change to a
 * proportional column rewrites the star values of the proportional columns after it. Viewport
 * width changes and measured auto-width headers also lead to ResizeColumns, which turns star
 * values into pixel widths behind a reentrancy flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Soltemex.DroidBuilder.Controls;
using System.Collections.Generic;
using System.ComponentModel;

namespace Soltemex.DroidBuilder.Extensions
{
    /// <summary>
    /// ColumnExtension attached property helper
    /// </summary>
    public class ColumnExtensionHelper
    {
        #region Fields
        // _listView
        private readonly TreeListView _listView;
        /// <summary>
        /// Set only after the first resize on Loaded and cleared on Unloaded; the width and scroll
        /// handlers do nothing while it is false.
        /// </summary>
        private bool _loaded = false;
        /// <summary>
        /// Reentrancy flag for DoResizeColumns: setting column widths raises width-change events
        /// that call DoResizeColumns again, and those nested calls return at once.
        /// </summary>
        private bool _resizing = false;

        // Checking the column header sizechanged
        private GridViewColumn _autoSizedColumn;
        /// <summary>
        /// First ScrollViewer found in the list view's visual tree; its ViewportWidth is the width
        /// the columns are fitted to, and it stays null until a walk on Loaded finds one.
        /// </summary>
        private ScrollViewer _scrollViewer;

        #endregion // fields


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="listView">Listview</param>
        public ColumnExtensionHelper(TreeListView listView)
        {
            // Only stores the list view and hooks Loaded and Unloaded; the visual tree is not
            // walked until Loaded fires.
            _listView = listView;

            _listView.Loaded -= new RoutedEventHandler(OnListViewLoaded);
            _listView.Loaded += new RoutedEventHandler(OnListViewLoaded);

            _listView.Unloaded -= new RoutedEventHandler(OnListViewUnloaded);
            _listView.Unloaded += new RoutedEventHandler(OnListViewUnloaded);
        }

        /// <summary>
        /// Load ColumnExtension helper
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnListViewLoaded(object sender, RoutedEventArgs e)
        {
            // Hooks headers and the scroll viewer before the first resize, so GetActualWidth can
            // already use the viewport width.
            RegisterEvents(_listView);

            // Each column's Width is watched through its dependency property descriptor, so both
            // user drags and code that sets Width reach OnGridViewColumnWidthChanged.
            foreach (GridViewColumn column in _listView.Columns)
                DependencyPropertyDescriptor.FromProperty(GridViewColumn.WidthProperty, typeof(GridViewColumn)).AddValueChanged(column, OnGridViewColumnWidthChanged);
            
            DoResizeColumns();

            // Set last: width changes made by the first resize above arrive while _loaded is still
            // false and are ignored, so they do not rewrite star values.
            _loaded = true;
        }

        /// <summary>
        /// Unload ColumnExtension helper
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnListViewUnloaded(object sender, RoutedEventArgs e)
        {
            // An Unloaded without a matching Loaded has nothing attached to remove.
            if (!_loaded)
                return;

            UnregisterEvents(_listView);

            foreach (GridViewColumn column in _listView.Columns)
                DependencyPropertyDescriptor.FromProperty(GridViewColumn.WidthProperty, typeof(GridViewColumn)).RemoveValueChanged(column, OnGridViewColumnWidthChanged);

            _loaded = false;
        }

        /// <summary>
        /// GridViewColumn Width changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGridViewColumnWidthChanged(object sender, System.EventArgs e)
        {
            if (!_loaded)
                return;

            GridViewColumn changeColumn = sender as GridViewColumn;
            // double.Equals treats NaN as equal to NaN, unlike ==, so this detects a column
            // switched to auto width; it is handled once its header reports a measured size in
            // GridColumnHeaderSizeChanged.
            if (changeColumn.Width.Equals(double.NaN))
            {
                _autoSizedColumn = changeColumn;
                return;
            }

            double minWidth = ColumnExtension.GetMinWidth(changeColumn);
            double maxWidth = GetMaxWidth(changeColumn);
            // When the room left is smaller than the minimum, the minimum wins, so after the two
            // checks below the width is never under MinWidth even if the row then overflows the
            // viewport.
            if (maxWidth < minWidth)
                maxWidth = minWidth;

            if (changeColumn.Width < minWidth)
                changeColumn.Width = minWidth;
            if (changeColumn.Width > maxWidth)
                changeColumn.Width = maxWidth;

            // For a proportional column the new pixel width is turned into a star value, and the
            // stars of the proportional columns to its right are rescaled so the star total stays
            // the same.
            if (ColumnExtension.IsProportionalColumn(changeColumn))
            {
                double sumWidth = 0d;
                double sumFixedWidth = 0d;
                foreach (GridViewColumn column in _listView.Columns)
                {
                    if (ColumnExtension.IsProportionalColumn(column))
                        sumWidth += ColumnExtension.GetWidth(column).Value;
                    else
                        sumFixedWidth += column.ActualWidth;
                }

                double actualWidth = GetActualWidth();
                double actualProportionalWidth = actualWidth - sumFixedWidth;
                // No room for proportional columns leaves their star values and widths unchanged,
                // and no resize follows.
                if (actualProportionalWidth <= 0)
                    return;
                // Pixels per star, then the changed column's pixel width in stars; for example 400
                // px over 4 stars gives 100, and a column at 150 px becomes 1.5 stars.
                double oneStarWidth = actualProportionalWidth / sumWidth;
                double newStarWidth = changeColumn.ActualWidth / oneStarWidth;

                double restWidth = 0d;
                double restSumWidth = 0d;
                List<GridViewColumn> changedColumns = new List<GridViewColumn>();
                // Walks from the last column back to the changed one: changedColumns gathers the
                // proportional columns right of it and then the changed column itself, restWidth
                // sums all their stars, and restSumWidth sums only those to its right, because the
                // break comes before that addition.
                for (int i = _listView.Columns.Count - 1; i >= 0; i--)
                {
                    GridViewColumn column = _listView.Columns[i];
                    if (ColumnExtension.IsProportionalColumn(column))
                    {
                        changedColumns.Add(column);
                        restWidth += ColumnExtension.GetWidth(column).Value;
                    }
                    if (column == changeColumn)
                        break;
                    if (ColumnExtension.IsProportionalColumn(column))
                        restSumWidth += ColumnExtension.GetWidth(column).Value;
                }

                // Stars left for the columns to its right. Example with stars A 1, B 1, C 2 and B
                // changed to 1.5: restWidth 3, remainingWidth 1.5, B becomes 1.5 and C (2/2)*1.5 =
                // 1.5, so the total stays 4.
                double remainingWidth = restWidth - newStarWidth;
                // The last entry is the changed column, since the walk stops on it right after
                // adding it.
                ColumnExtension.SetWidth(changedColumns[changedColumns.Count - 1], new GridLength(newStarWidth, GridUnitType.Star));

                // Excludes the changed column; when it is the last column this loop runs zero
                // times, so a restSumWidth of zero is not divided by.
                for (int i = 0; i < changedColumns.Count - 1; i++)
                {
                    var tempColumn = changedColumns[i];
                    double w = ColumnExtension.GetWidth(tempColumn).Value;
                    ColumnExtension.SetWidth(tempColumn, new GridLength((w / restSumWidth) * remainingWidth, GridUnitType.Star));
                }
            }

            // Turns the new star values into pixel widths; when this handler runs inside
            // ResizeColumns the call returns at once.
            DoResizeColumns();
        }

        /// <summary>
        /// Determine if any columns are proportional
        /// </summary>
        /// <returns></returns>
        private bool HasProportionalColumn()
        {
            foreach (GridViewColumn column in _listView.Columns)
            {
                if (ColumnExtension.IsProportionalColumn(column))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Get a column's maximum width
        /// </summary>
        /// <param name="gridViewColumn"></param>
        /// <returns></returns>
        private double GetMaxWidth(GridViewColumn gridViewColumn)
        {
            double actualWidth = GetActualWidth();
            // Without a known width there is no upper bound.
            if (double.IsInfinity(actualWidth) || actualWidth <= 0)
                return double.PositiveInfinity;

            // The maximum is what the viewport leaves after the columns before this one keep their
            // current widths and those after it shrink to their minimum; for example 500 px with
            // 100 px before and two later minima of 50 gives 300.
            bool bFound = false;
            double otherMinWidth = 0d;
            foreach (GridViewColumn column in _listView.Columns)
            {
                if (gridViewColumn == column)
                    bFound = true;
                else
                {
                    if (bFound)
                        otherMinWidth += ColumnExtension.GetMinWidth(column);
                    else
                        otherMinWidth += column.ActualWidth;
                }
            }

            return actualWidth - otherMinWidth;
        }

        /// <summary>
        /// Get actual width.
        /// </summary>
        /// <returns></returns>
        private double GetActualWidth()
        {
            // Prefers the scroll viewer's viewport width, which leaves out a vertical scroll bar,
            // and falls back to the list view's own width when no scroll viewer has been found.
            double actualWidth = double.PositiveInfinity;

            if (null != _scrollViewer)
            {
                actualWidth = _scrollViewer.ViewportWidth;
            }

            if (double.IsInfinity(actualWidth))
            {
                actualWidth = _listView.ActualWidth;
            }

            return actualWidth;
        }
        /// <summary>
        /// GridViewColumnHeader SizeChanged event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridColumnHeaderSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Acts only while a column switched to auto width is waiting for its header to be
            // measured.
            if (null == _autoSizedColumn)
                return;

            GridViewColumnHeader header = sender as GridViewColumnHeader;

            if (header.Column == _autoSizedColumn)
            {
                // A NaN header width means the header sizes to its content, so its measured
                // ActualWidth is copied into the column as a fixed width, which raises the width
                // handler again for clamping.
                if (header.Width.Equals(double.NaN))
                {
                    header.Column.Width = header.ActualWidth;
                    DoResizeColumns();
                }

                // Cleared once that column's header reports, whether or not a width was copied.
                _autoSizedColumn = null;
            }
        }

        /// <summary>
        /// ScrollViewerScrollChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only viewport width changes, such as window resizing or a vertical scroll bar
            // appearing, lead to a resize; plain scrolling does not.
            if (_loaded && 0 != e.ViewportWidthChange)
            {
                DoResizeColumns();
            }
        }

        /// <summary>
        /// Register column header resize and scrollviewer event
        /// </summary>
        /// <param name="start"></param>
        private void RegisterEvents(DependencyObject start)
        {
            // Depth-first walk of the whole visual tree below start; each header's handler is
            // removed before it is added, so a repeated Loaded does not attach it twice.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(start); i++)
            {
                Visual child = VisualTreeHelper.GetChild(start, i) as Visual;
                if (child is GridViewColumnHeader)
                {
                    GridViewColumnHeader header = child as GridViewColumnHeader;
                    header.SizeChanged -= new SizeChangedEventHandler(GridColumnHeaderSizeChanged);
                    header.SizeChanged += new SizeChangedEventHandler(GridColumnHeaderSizeChanged);
                }
                else if (null == _scrollViewer && child is ScrollViewer)
                {
                    // Only the first ScrollViewer met in the walk is kept; later ones are skipped
                    // by the null check.
                    _scrollViewer = child as ScrollViewer;
                    _scrollViewer.ScrollChanged -= new ScrollChangedEventHandler(ScrollViewerScrollChanged);
                    _scrollViewer.ScrollChanged += new ScrollChangedEventHandler(ScrollViewerScrollChanged);
                    // Proportional columns are fitted to the viewport, so the horizontal scroll
                    // bar is hidden when any exist.
                    if (HasProportionalColumn())
                    {
                        _scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    }
                }

                // The walk also continues below headers and the scroll viewer, so nested headers
                // are reached.
                RegisterEvents(child);
            }
        }

        /// <summary>
        /// Register unloading progress
        /// </summary>
        /// <param name="start"></param>
        private void UnregisterEvents(DependencyObject start)
        {
            // Walks the tree the same way as RegisterEvents, detaching the header handlers and the
            // stored scroll viewer's handler.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(start); i++)
            {
                Visual child = VisualTreeHelper.GetChild(start, i) as Visual;
                if (child is GridViewColumnHeader)
                {
                    GridViewColumnHeader header = child as GridViewColumnHeader;
                    header.SizeChanged -= new SizeChangedEventHandler(GridColumnHeaderSizeChanged);
                }
                else if (null != _scrollViewer && child == _scrollViewer)
                {
                    // Forgotten, so that the next load finds it and attaches the handler again.
                    _scrollViewer.ScrollChanged -= new ScrollChangedEventHandler(ScrollViewerScrollChanged);
                    _scrollViewer = null;
                }

                UnregisterEvents(child);
            }
        }

        /// <summary>
        /// Resize all the columns
        /// </summary>
        private void DoResizeColumns()
        {
            // Returns while a resize is in progress; the finally clears the flag even if
            // ResizeColumns throws, so later resizes are not blocked.
            if (_resizing)
                return;

            _resizing = true;
            try
            {
                ResizeColumns();
            }
            finally
            {
                _resizing = false;
            }
        }

        /// <summary>
        /// Resize all the columns
        /// </summary>
        protected virtual void ResizeColumns()
        {
            // No need to resize without an available width
            double actualWidth = GetActualWidth();
            if (double.IsInfinity(actualWidth) || actualWidth <= 0)
                return;

            // Calc total width
            double sumWidth = 0d;
            double sumFixedWidth = 0d;
            // Star totals of proportional columns and pixel totals of the others; for a
            // proportional column the Value from ColumnExtension.GetWidth is its star count.
            foreach (GridViewColumn column in _listView.Columns)
            {
                if (ColumnExtension.IsProportionalColumn(column))
                    sumWidth += ColumnExtension.GetWidth(column).Value;
                else
                    sumFixedWidth += column.ActualWidth;
            }

            // If no space is available for proportional columns, return
            double actualProportionalWidth = actualWidth - sumFixedWidth;
            if (actualProportionalWidth <= 0)
                return;

            // One star is equal to 1/sumWidth units of total width
            double oneStarWidth = actualProportionalWidth / sumWidth;

            // Resize all proportional columns
            foreach (GridViewColumn column in _listView.Columns)
            {
                // Columns are sized left to right and the pixels per star are recomputed from what
                // is left after each one, so clamping an earlier column shifts the difference to
                // later ones. Example: 400 px for A 1 and B 3 gives 100 per star; if A's minimum
                // is 120 it gets 120, leaving 280 for B's 3 stars.
                if (ColumnExtension.IsProportionalColumn(column))
                {
                    double minWidth = ColumnExtension.GetMinWidth(column);
                    double columnWidth = ColumnExtension.GetWidth(column).Value;
                    double newWidth = columnWidth * oneStarWidth;

                    // A column is capped at the pixels still left, otherwise raised to its
                    // minimum.
                    if (newWidth > actualProportionalWidth)
                        newWidth = actualProportionalWidth;
                    else if (minWidth > newWidth)
                        newWidth = minWidth;

                    // Once earlier clamps have used more than the space, the remaining width and
                    // the per-star value turn negative; a negative result falls back to the
                    // column's minimum.
                    if (newWidth < 0)
                        newWidth = minWidth;

                    column.Width = newWidth;

                    sumWidth -= columnWidth;
                    actualProportionalWidth -= newWidth;
                    oneStarWidth = actualProportionalWidth / sumWidth;
                }
            }
        }

        /// <summary>
        /// Find in visualtree
        /// </summary>
        /// <param name="start"></param>
        /// <param name="gridViewColumn"></param>
        /// <returns></returns>
        private GridViewColumnHeader FindColumnHeader(DependencyObject start, System.Windows.Controls.GridViewColumn gridViewColumn)
        {
            // Depth-first search returning the first header bound to gridViewColumn, or null when
            // none is in the tree below start.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(start); i++)
            {
                Visual child = VisualTreeHelper.GetChild(start, i) as Visual;

                if (child is GridViewColumnHeader)
                {
                    GridViewColumnHeader header = child as GridViewColumnHeader;
                    if (null != header && header.Column == gridViewColumn)
                        return header;
                }

                GridViewColumnHeader foundHeader = FindColumnHeader(child, gridViewColumn);
                if (null != foundHeader)
                    return foundHeader;
            }

            return null;
        }
    }

}
