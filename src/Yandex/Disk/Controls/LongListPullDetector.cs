/*
 * Watches a LongList for a drag at the top or bottom edge of its content and raises Compression at
 * most once per gesture. Bind subscribes to the list's manipulation, mouse-move and item
 * realization events. Mouse moves record the gesture's start and latest Y, realization events mark
 * that the list actually scrolled, and manipulation state changes decide when sendEvent runs. The
 * shared flags isMoving, viewportChanged and isSended are reset at Idle, Animating and
 * ManipulationCompleted, so each new gesture starts fresh.
 */
using Microsoft.Phone.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Yandex.Disk.Controls
{
    public class LongListPullDetector
    {
        public bool Bound { get; private set; }
        LongList listbox;

        bool viewportChanged = false;
        bool isMoving = false;
        double manipulationStart = 0;
        double manipulationEnd = 0;
        /// <summary>
        /// Once set, stops sendEvent from raising Compression again until Animating or
        /// ManipulationCompleted clears it.
        /// </summary>
        bool isSended = false;

        public void Bind(LongList listbox)
        {           
            Bound = true;
            this.listbox = listbox;
            listbox.ManipulationStateChanged += listbox_ManipulationStateChanged;
            listbox.MouseMove += listbox_MouseMove;
            listbox.ItemRealized += OnViewportChanged;
            listbox.ItemUnrealized += OnViewportChanged;
            listbox.ManipulationCompleted += listbox_ManipulationCompleted;
        }

        void listbox_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            isMoving = false;
            isSended = false;
        }

        public void Unbind()
        {           
            Bound = false;
            if (listbox != null)
            {
                listbox.ManipulationStateChanged -= listbox_ManipulationStateChanged;
                listbox.MouseMove -= listbox_MouseMove;
                listbox.ItemRealized -= OnViewportChanged;
                listbox.ItemUnrealized -= OnViewportChanged;
            }
        }

        void OnViewportChanged(object sender, ItemRealizationEventArgs e)
        {
            viewportChanged = true;
        }

        void listbox_MouseMove(object sender, MouseEventArgs e)
        {
            // The first move of a gesture stores its start Y; every later move overwrites only the
            // end Y.
            var pos = e.GetPosition(null);
            if (!isMoving)
                manipulationStart = pos.Y;
            else
                manipulationEnd = pos.Y;
            isMoving = true;
        }

        void sendEvent()
        {
            var viewport = listbox.viewport;
            if (viewport != null && !isSended)
            {
                isSended = true;
                // Start minus end: a finger moving down from 100 to 180 gives -80, a pull at the
                // top. isBottom holds when the viewport bottom plus half its height passes the
                // content bottom, e.g. bounds bottom 2000, height 800, viewport bottom 1700 gives
                // 2000 - 2100 = -100.
                double gesture_vector = manipulationStart - manipulationEnd;
                var isBottom = viewport.Bounds.Bottom - (viewport.Viewport.Height / 2.0 + viewport.Viewport.Bottom)<0;
                if (gesture_vector < 0 && viewport.Viewport.Top == viewport.Bounds.Top)
                    Compression(this, new CompressionEventArgs(CompressionType.Top));
                else
                    if (gesture_vector >= 0 && isBottom)
                        Compression(this, new CompressionEventArgs(CompressionType.Bottom));
            }
        }

        void listbox_ManipulationStateChanged(object sender, EventArgs e)
        {
            if (listbox.ManipulationState == ManipulationState.Idle && Compression != null) //вытаскивание закончено
            {
                sendEvent();
                isMoving = false;
                viewportChanged = false;

            }
            else
                if (listbox.ManipulationState == ManipulationState.Manipulating)
                {
                    // While dragging, a pull is reported only if no item has been realized or
                    // unrealized since the last reset, meaning the list has not scrolled.
                    if (!viewportChanged && Compression != null)
                    {
                        sendEvent();
                    }
                }
                else
                    if (listbox.ManipulationState == ManipulationState.Animating)
                    {
                        viewportChanged = false;
                        isSended = false;
                    }
        }

        public event OnCompression Compression;
    }
}
