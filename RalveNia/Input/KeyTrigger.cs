/*
 * A behavior trigger that runs its attached actions on KeyDown when the key matches Key and the
 * held modifiers equal Modifiers exactly.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace RalveNia.Input
{
    /// <summary>
    /// Fires its actions when Key is pressed on the element with exactly Modifiers held.
    /// </summary>
    public class KeyTrigger : TriggerBase<UIElement>
    {
        public Key Key { get; set; }

        public ModifierKeys Modifiers { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.KeyDown += OnKeyDown;
        }

        protected override void OnDetaching()
        {
            // The handler is unhooked before base detaching, while AssociatedObject is still set.
            AssociatedObject.KeyDown -= OnKeyDown;
            base.OnDetaching();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // The comparison is exact: with Modifiers set to Control, pressing Ctrl+Shift plus the
            // key does not fire.
            if (e.Key == Key && Keyboard.Modifiers == Modifiers)
            {
                InvokeActions(e);
            }
        }
    }
}
