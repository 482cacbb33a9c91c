// Stand-in for the maker's check-box tree control library (SelectionTree), which no registry serves:
// a plain TreeView, so the product page's item template draws the check boxes.
using System.Windows.Controls;

namespace SelectionTree
{
    public class SelectionTreeControl : TreeView
    {
    }
}
