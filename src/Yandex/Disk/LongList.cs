/*
 * Extends LongListSelector to track which data items have realized containers, so it can report
 * the first visible item and its index, scroll to an index, and relay pull-at-edge gestures. The
 * constructor keeps the items dictionary in step with ItemRealized and ItemUnrealized. current
 * checks that dictionary against the ViewportControl found in the visual tree. The first
 * Compression subscriber makes the list create and bind a LongListPullDetector, and the detector
 * is unbound and dropped when the last subscriber leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Yandex.Disk.WP.Data;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Models.ExplorerAdapters;
using Yandex.Disk.WP.Persistence;
using Yandex.Disk.WP.Models;
using Microsoft.Phone.Controls;
using Yandex.Disk.WP.Client;
using Yandex.Disk.WP;
using Yandex.Disk.WP.Network;
using Yandex.Disk.WP.Elements;
using Microsoft.Xna.Framework.GamerServices;
using Yandex.Disk.WP.Portable.Elements;
using Yandex.Disk.Elements;
using System.Windows.Controls.Primitives;
using Yandex.Disk.Controls;
using Yandex.Disk.Data;

namespace Yandex.Disk
{
    public class LongList: LongListSelector
    {
        /// <summary>
        /// Maps each realized data item to its container, keyed by DataContext, so equal items
        /// share one entry and the latest realization wins.
        /// </summary>
        readonly Dictionary<object, ContentPresenter> items;
        public LongList()
            :base()
        {
            items = new Dictionary<object, ContentPresenter>();
            ItemRealized += (sender, e) =>
                {
                    if (e.ItemKind == LongListSelectorItemKind.Item)
                    {
                        var item = e.Container.DataContext as object;
                        items[item] = e.Container as ContentPresenter;
                    }
                };
            ItemUnrealized += (sender, e) =>
            {
                if (e.ItemKind == LongListSelectorItemKind.Item)
                {
                    var item = e.Container.DataContext as object;
                    items.Remove(item);
                }
            };
        }

        public object current
        {
            get 
            {
                return GetFirstVisibleItem(this);
            }

        }

        public bool IsScrollable { get { return IsHitTestVisible; } set { IsHitTestVisible = value; } }

        public new System.Collections.IList ItemsSource
        {
            get
            {
                return base.ItemsSource;
            }
            set
            {
                if (value != base.ItemsSource)
                    base.ItemsSource = value;
            }
        }

        public int currentIndex
        {
            get 
            {
                 // Returns -1 when there is no source; otherwise IndexOf gives the position of the
                 // first visible item.
                 if (ItemsSource == null) return -1;
                    return ItemsSource.IndexOf(current);
            }
        }

        ViewportControl _viewport;
        public ViewportControl viewport
        {
            get 
            {
                // Looked up once in the visual tree and then cached; if the search finds nothing,
                // the field stays null and the search is retried on the next read.
                if(_viewport == null)
                    _viewport = FindViewport(this);
                return _viewport;
            }
        }

        event OnCompression _compression;
        LongListPullDetector pullDetector;

        public event OnCompression Compression
        {
            add
            {
                // The first subscriber creates and binds the detector; later subscribers only join
                // the delegate.
                if (_compression == null)
                {
                    pullDetector = new LongListPullDetector();
                    pullDetector.Bind(this);
                    pullDetector.Compression += pullDetector_Compression;

                }
                _compression += value;
            }
            remove
            {
                _compression -= value;
                // After the last subscriber leaves, the detector is unbound and released.
                if (_compression == null)
                {
                    pullDetector.Unbind();
                    pullDetector.Compression -= pullDetector_Compression;
                    pullDetector = null;
                }
            }
        }

        void pullDetector_Compression(object sender, CompressionEventArgs e)
        {
            if (_compression != null) _compression(this, e);
        }

        public void ScrollTo(int offset)
        {
            if (ItemsSource != null &&
                ItemsSource.Count > offset &&
                offset != -1)
            {
                // UpdateLayout runs before the scroll to the item at offset; offset must be below
                // Count, and -1 is ignored.
                UpdateLayout();
                ScrollTo(ItemsSource[offset]);
            }
        }


        object GetFirstVisibleItem(LongListSelector lls)
        {
            object result = null;
            try
            {

                // Keeps containers whose bottom edge, Canvas top plus height, lies below the
                // viewport top, then takes the highest one. E.g. tops 0 and 120, height 120,
                // viewport top 150: 120 fails, 240 passes, so the second item is chosen.
                var q = items.Where(x => Canvas.GetTop(x.Value) + ((FrameworkElement)x.Value).ActualHeight > viewport.Viewport.Top);
                result = q.OrderBy(x => Canvas.GetTop(x.Value)).First().Key;
            }
            catch (Exception)
            {
            }
            // With no realized items First throws, and the catch turns that into null.
            return result;
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first ViewportControl found, or
        /// null if there is none.
        /// </summary>
        private static ViewportControl FindViewport(DependencyObject parent)
        {
            var count = VisualTreeHelper.GetChildrenCount(parent);
            for (var index = 0; index < count; index++)
            {
                var child = VisualTreeHelper.GetChild(parent, index);

                if (child is ViewportControl) return (ViewportControl)child;

                var grandChild = FindViewport(child);
                if (grandChild != null) return grandChild;
            }

            return null;
        }

    }
}
