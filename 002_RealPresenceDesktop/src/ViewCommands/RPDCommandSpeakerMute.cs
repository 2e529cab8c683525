/*
 * Toggles the speaker mute state held by the MediaController singleton. The command is always
 * enabled and ignores its parameter.
 */
using System;
using System.Windows.Input;
using RealPresenceDesktop.Model.MediaControl;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewCommands
{
    public class RPDCommandSpeakerMute : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            bool isMute = MediaController.Instance().SpeakerMute;
            MediaController.Instance().SpeakerMute = !isMute;
            // Logs the new state, which is the inverse of the value read.
            LogManager.Debug("RPDCommandSpeakerMute::Execute - Mute({0})", (!isMute).ToString());
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
