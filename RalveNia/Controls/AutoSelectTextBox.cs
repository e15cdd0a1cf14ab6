/*
 * A TextBox that selects its whole text when it gains keyboard focus or is double-clicked. A
 * preview handler catches the first mouse press on an unfocused box, so the click that would place
 * the caret cannot clear the selection made on focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RalveNia.Controls
{
    /// <summary>
    /// Custom control to behave as TextBox that selects all text when focused.
    /// </summary>
    public class AutoSelectTextBox : TextBox
    {
        /// <summary>
        /// Tells TextBox to select all the text when focused
        /// </summary>
        public AutoSelectTextBox()
        {
            MouseDoubleClick += SelectAllText;
            GotFocus += SelectAllText;
            PreviewMouseLeftButtonDown += SelectivelyIgnoreMouseButton;
        }

        /// <summary>
        /// Selects all text in the TextBox
        /// </summary>
        /// <param name="sender">The control object</param>
        /// <param name="e">Unused</param>
        private void SelectAllText(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox tb)
            {
                tb.SelectAll();
            }
        }

        /// <summary>
        /// Performs object selection on all subsequent mouse down clicks besides the first click
        /// </summary>
        /// <param name="sender">The control object</param>
        /// <param name="e">The mouse button event args</param>
        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBox tb)
            {
                // Only the press that brings focus is swallowed. Once the box has focus, clicks
                // fall through to normal caret placement and drag selection.
                if (!tb.IsKeyboardFocusWithin)
                {
                    e.Handled = true;
                    tb.Focus();
                }
            }
        }
    }
}
