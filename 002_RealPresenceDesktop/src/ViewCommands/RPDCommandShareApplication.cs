/*
 * Brings the windows of the applications marked for sharing to the front. The parameter is the
 * list of ApplicationInfo entries. The command is enabled only when that list is an
 * ObservableCollection<ApplicationInfo>, at least one entry has IsSend set, and the first call
 * session is connected.
 */
using System;
using System.Collections.ObjectModel;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Model.MediaControl;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel.SideBarInCall;
using System.Windows.Input;
using RealPresenceDesktop.Properties;

namespace RealPresenceDesktop.ViewCommands
{
    public class RPDCommandShareApplication : ICommand
    {
        public bool CanExecute(object parameter)
        {
            bool ret = false;
            ObservableCollection<ApplicationInfo> appInfoList = parameter as ObservableCollection<ApplicationInfo>;
            // A missing or differently typed parameter disables the command.
            if (appInfoList == null)
                return false;

            foreach (ApplicationInfo appInfo in appInfoList)
            {
                if (appInfo.IsSend)
                    ret = true;
            }
            // The session checks come last, so the whole list is scanned even when no call exists.
            return ModuleContext.Instance.CallManager.callSessions.Count != 0 && ModuleContext.Instance.CallManager.callSessions[0].callStatus == CallStatus.connected && ret;
        }

        public void Execute(object parameter)
        {
            ObservableCollection<ApplicationInfo> appInfoList = parameter as ObservableCollection<ApplicationInfo>;
            // There is no null check here: the parameter is expected to be the list that passed
            // CanExecute, and a null list throws on the foreach.
            foreach (ApplicationInfo appInfo in appInfoList)
            {
                if (appInfo.IsSend)
                    SharedApplicationViewModel.BringApplicationToFront(appInfo.HWND);
            }
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
