/*
 * Shows a message with one checkbox whose text comes from the constructor, and reports the choice
 * through FinishSelectingOperation. OK passes true and Cancel passes false, each together with the
 * checkbox's current state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace Yandex.Disk.Controls
{
    public partial class CheckBoxMessageControl : UserControl
    {
        public CheckBoxMessageControl(string checkboxText)
        {
            InitializeComponent();
            checkBox.Content = checkboxText;
        }

        private void Button_ok_OnClick(object sender, RoutedEventArgs e)
        {
            if (FinishSelectingOperation != null)
                FinishSelectingOperation(true, checkBox.IsChecked.Value);
        }

        private void Button_cancel_OnClick(object sender, RoutedEventArgs e)
        {
            if (FinishSelectingOperation != null)
                FinishSelectingOperation(false, checkBox.IsChecked.Value);
        }

        /// <summary>
        /// The handler is a plain delegate field, so assigning it replaces any earlier handler.
        /// While it is unset, both buttons do nothing.
        /// </summary>
        public delegate void FinishSelectingOperationEventHandler(bool ok, bool toAll);
        public FinishSelectingOperationEventHandler FinishSelectingOperation;
    }
}
