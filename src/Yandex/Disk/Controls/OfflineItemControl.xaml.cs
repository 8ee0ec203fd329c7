using Microsoft.Phone.Controls;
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

namespace Yandex.Disk.Controls
{
    public partial class OfflineItemControl : UserControl
    {
        /// <summary>
        /// Code-behind for an offline item control whose layout and bindings live in XAML; the
        /// constructor only loads that markup through InitializeComponent and adds no behavior of
        /// its own.
        /// </summary>
        public OfflineItemControl()
        {
            InitializeComponent();
        }
    }
}
