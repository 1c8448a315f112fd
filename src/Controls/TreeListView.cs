using System.Windows;
using System.Windows.Controls;

namespace Soltemex.DroidBuilder.Controls
{
    /// <summary>
    /// A TreeView whose rows are laid out in GridView columns.
    /// </summary>
    public class TreeListView : TreeView
    {
        private readonly GridViewColumnCollection _columns = new GridViewColumnCollection();

        /// <summary>
        /// Get the columns of every row.
        /// </summary>
        public GridViewColumnCollection Columns
        {
            get { return _columns; }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListViewItem;
        }
    }

    /// <summary>
    /// A row of a TreeListView that knows its depth.
    /// </summary>
    public class TreeListViewItem : TreeViewItem
    {
        private int _level = -1;

        /// <summary>
        /// Get the depth of the row, 0 for the top rows.
        /// </summary>
        public int Level
        {
            get
            {
                if (_level == -1)
                {
                    TreeListViewItem parent = ItemsControlFromItemContainer(this) as TreeListViewItem;
                    _level = (parent != null) ? parent.Level + 1 : 0;
                }
                return _level;
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListViewItem;
        }
    }
}
