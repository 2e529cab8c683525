/*
 * Shows a CustomMessageBox as a modal dialog on the UI thread and returns the button the user
 * chose. Calls from other threads are re-run on the application dispatcher.
 */
using System;
using System.Windows;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// Shows a CustomMessageBox and waits for the answer.
    /// </summary>
    public static class CustomMessageBoxHelper
    {
        public static MessageBoxResult Show(string message, string caption, MessageBoxButton buttons)
        {
            // Without a running application there is no dispatcher or window, so None is returned
            // and nothing is shown.
            if (Application.Current == null)
            {
                return MessageBoxResult.None;
            }
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                // Invoke blocks the calling thread until the nested call on the UI thread returns
                // its result.
                return (MessageBoxResult)Application.Current.Dispatcher.Invoke(
                    new Func<MessageBoxResult>(() => Show(message, caption, buttons)));
            }

            CustomMessageBox messageBox = new CustomMessageBox();
            messageBox.Title = caption;
            messageBox.tbTitle.Text = caption;
            messageBox.tbMessage.Text = message;
            messageBox.Buttons = buttons;

            // Owned by the main window while it is shown, so the box stays in front of it.
            WPFWindow owner = ViewUtils.WPFWindow();
            if (owner != null && owner.IsVisible)
            {
                messageBox.Owner = owner;
            }
            else
            {
                // Without a visible owner, the box centres on screen and stays topmost so it is
                // not hidden behind other windows.
                messageBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                messageBox.Topmost = true;
            }
            messageBox.ShowDialog();
            // Result is read only after ShowDialog returns, once the dialog has closed.
            return messageBox.Result;
        }
    }
}
