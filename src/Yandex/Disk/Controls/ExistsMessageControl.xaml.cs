/*
 * Shows the choice for an item that already exists and reports the user's pick through the
 * FinishSelectingExistsOperation delegate. Each of the three button handlers passes its own
 * ExistsOperation together with the state of the cb_toAll check box, and does nothing when no
 * handler is attached.
 */
using Microsoft.Phone.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Yandex.Disk.WP.Data;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Models.ExplorerAdapters;
using Yandex.Disk.WP.Persistence;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Client;
using Yandex.Disk.WP.Network;
using Yandex.Disk.WP.Portable.Elements;

namespace Yandex.Disk.Controls
{
    public partial class ExistsMessageControl : UserControl
    {
        /// <summary>
        /// toAll carries the cb_toAll check box state at the moment a button is clicked.
        /// </summary>
        public delegate void FinishSelectingExistsOperationEventHandler(ExistsOperation op, bool toAll);
        public FinishSelectingExistsOperationEventHandler FinishSelectingExistsOperation;

        public ExistsMessageControl()
        {
            InitializeComponent();
        }

        private void bt_skip_click(object sender, RoutedEventArgs e)
        {
            if (FinishSelectingExistsOperation != null)
            {
                // IsChecked is a nullable bool, so .Value expects the check box never to be in its
                // indeterminate null state.
                FinishSelectingExistsOperation(ExistsOperation.Skip, cb_toAll.IsChecked.Value);
            }
        }

        private void bt_replace_click(object sender, RoutedEventArgs e)
        {
            if (FinishSelectingExistsOperation != null)
            {
                FinishSelectingExistsOperation(ExistsOperation.Replace, cb_toAll.IsChecked.Value);
            }
        }

        private void bt_cancel_click(object sender, RoutedEventArgs e)
        {
            if (FinishSelectingExistsOperation != null)
            {
                FinishSelectingExistsOperation(ExistsOperation.Cancel, cb_toAll.IsChecked.Value);
            }
        }
    }
}
