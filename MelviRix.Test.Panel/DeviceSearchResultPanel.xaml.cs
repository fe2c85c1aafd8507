/*
 * Lists found devices in gridDevices: Setup binds the list, and GetSelectedItem reads the selected
 * row as a DeviceSearchViewItem, or null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace MelviRix.Test.Panel
{
    /// <summary>
    /// The devices a search found; OnSelectChanged is told the selected item (null: none).
    /// </summary>
    public partial class DeviceSearchResultPanel : UserControl
    {
        public Action<object, SelectionChangedEventArgs> OnSelectChanged { get; set; }

        public DeviceSearchResultPanel()
        {
            InitializeComponent();
        }

        public void Setup(List<DeviceSearchViewItem> items)
        {
            gridDevices.ItemsSource = items;
        }

        public DeviceSearchViewItem GetSelectedItem()
        {
            return gridDevices.SelectedItem as DeviceSearchViewItem;
        }

        /// <summary>
        /// Passes on the grid's SelectedItem rather than the items in e, so a cleared selection
        /// reaches OnSelectChanged as null; if no handler is set, nothing happens.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnSelectChanged?.Invoke(gridDevices.SelectedItem, e);
        }
    }
}
