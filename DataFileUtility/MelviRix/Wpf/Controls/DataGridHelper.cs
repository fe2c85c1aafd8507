using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelviRix.Wpf.Controls
{
    public static class DataGridHelper
    {
        /// <summary>
        /// The DataGridCell that holds the element (a click's source), or null outside a cell.
        /// </summary>
        public static DataGridCell GetDataGridCell(DependencyObject element)
        {
            while (element != null && !(element is DataGridCell))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return element as DataGridCell;
        }
    }
}
