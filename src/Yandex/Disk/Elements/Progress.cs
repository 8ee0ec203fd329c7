/*
 * Static state shared across pages drives the system-tray progress indicator: one
 * ProgressIndicator whose text and spinner are switched by operation, result and quick-message
 * calls. Init must run before the timers do anything, because it sets their intervals and attaches
 * their tick handlers, and each call adds another set of handlers. Quick messages save the text
 * they replace in OldIndicatorText, and a timer tick restores it only if the quick message is
 * still on screen. dt clears a finished result after 3 seconds, and the stop and reset logic
 * checks whether it is still running.
 */
#region

using System;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using Microsoft.Phone.Shell;

#endregion

namespace Yandex.Disk.Elements
{
    public static class Progress
    {
        public static ProgressIndicator Indicator = new ProgressIndicator();
        public static string OldIndicatorText = string.Empty;
        private static readonly DispatcherTimer dt = new DispatcherTimer();
        private static readonly DispatcherTimer qdt = new DispatcherTimer();
        private static readonly DispatcherTimer qdtb = new DispatcherTimer();
        private static string _quickInformText = string.Empty;

        public static void Init()
        {
            Indicator.IsVisible = true;
            Indicator.IsIndeterminate = true;
            dt.Interval = TimeSpan.FromSeconds(3);
            dt.Tick += delegate
            {
                Indicator.Text = "";
                dt.Stop();
            }; // 3 сек на текст с результатом
            qdt.Interval = TimeSpan.FromSeconds(1);
            qdt.Tick += delegate
            {
                // Restores only while this quick message is still shown and the spinner runs; if
                // other text replaced it meanwhile, that text is kept and OldIndicatorText is left
                // as it was.
                if ((Indicator.Text == _quickInformText) && Indicator.IsIndeterminate)
                {
                    Indicator.Text = OldIndicatorText;
                    OldIndicatorText = string.Empty;
                }
                qdt.Stop();
            }; // 1 сек на текст с результатом на экране 1 секунда
            qdtb.Interval = TimeSpan.FromSeconds(2);
            qdtb.Tick += delegate
            {
                // Unlike the qdt tick, the spinner state is not checked, since QuickInformBack
                // always stops the spinner first.
                if (Indicator.Text == _quickInformText)
                {
                    Indicator.Text = OldIndicatorText;
                    OldIndicatorText = string.Empty;
                }
                qdtb.Stop();
            }; // 2 сек на текст с результатом на фоне прогресса
        }

        public static void Reset()
        {
            // A result message inside its 3-second dt window is left for dt's tick to clear.
            if (!dt.IsEnabled) Indicator.Text = string.Empty;
            qdt.Stop();
            StopProgress(false);
        }

        /// <summary>
        /// Saves the current text so the qdt tick can put it back after 1 second; a quick message
        /// still shown is not saved, so the text before it comes back.
        /// </summary>
        public static void QuickInform(string text)
        {
            if (Indicator.Text != _quickInformText)
                OldIndicatorText = Indicator.Text;
            _quickInformText = text;
            Indicator.Text = _quickInformText;
            qdt.Start();
        }

        public static void QuickInformBack(string text, string oldtext = null) // при null - "старым" будет текущий
        {
            // Forcing the stop means the 2-second message shows without a spinner, e.g. title
            // "doc.txt", QuickInformBack("No connection") shows the error, then "doc.txt" returns.
            StopProgress(true);
            // Unlike QuickInform, a null oldtext saves the current text even when it is itself a
            // quick message.
            if (oldtext == null)
                OldIndicatorText = Indicator.Text;
            else
            {
                OldIndicatorText = oldtext;
            }
            _quickInformText = text;
            Indicator.Text = _quickInformText;
            qdtb.Start();
        }


        public static void SetOperationText(string text)
        {
            if (WebDav.WebDavData.CanWork)
            {
                // While the spinner runs and CountOp is above zero, the operation text is only
                // flashed for 1 second and the earlier text comes back.
                if (Indicator.IsIndeterminate && WebDav.AlriRia.CountOp > 0)
                {
                    QuickInform(text);
                }
                else
                {
                    Indicator.Text = text;
                    Indicator.IsIndeterminate = true;
                    // Stopping dt keeps a pending result clear from wiping this new operation
                    // text.
                    dt.Stop();
                }
            }
        }


        public static void SetOpResultText(string text)
        {
            // Outcomes are flashed while more operations are pending; otherwise the result stays
            // with the spinner off and dt blanks it after 3 seconds.
            if (WebDav.WebDavData.CanWork && WebDav.AlriRia.CountOp > 0 && !WebDav.WebDavData.Abort)
            {
                QuickInform(text);
            }
            else
            {
                Indicator.Text = text;
                Indicator.IsIndeterminate = false;
                dt.Start();
            }
        }

        public static void ClearProgress()
        {
            // Only after an abort with AlriRia free: an empty result turns the spinner off and
            // starts dt.
            if (WebDav.WebDavData.CanWork && WebDav.AlriRia.IsFree && WebDav.WebDavData.Abort)
                SetOpResultText("");
        }

        public static void StartProgress() // нельзя использовать, меняя текст операции
        {
            if (!Indicator.IsIndeterminate) Indicator.IsIndeterminate = true;
        }

        public static void StopProgress(bool anyway = false)
        {
            // && binds tighter than ||, so this stops when the spinner runs with empty text, while
            // dt's result window is active, or when forced.
            if (Indicator.IsIndeterminate && (Indicator.Text == "") || dt.IsEnabled || anyway)
            {
                Indicator.IsIndeterminate = false; // только если наше уведомление закончило работать
            }
        }
    }
}
