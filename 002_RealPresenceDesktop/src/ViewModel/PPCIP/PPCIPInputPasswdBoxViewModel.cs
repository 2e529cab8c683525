/*
 * Reports the outcome of a password prompt through PPCIPPasswdInputChanged: cancelling raises it
 * with IsSubmit false and an empty password, and submitting raises it with IsSubmit true and the
 * entered text. If no handler is attached, neither method raises anything.
 */
using System;
using System.Windows;


namespace RealPresenceDesktop.ViewModel.PPCIP
{
    public class PPCIPInputPasswdBoxViewModel : ViewModelBase
    {
        //定义字段
        private UIElement _element = null;

        //定义类构造函数
        public PPCIPInputPasswdBoxViewModel(UIElement element)
        {

            // The element is only stored; no member in this class reads it.
            _element = element;
           
        }

        //定义公共的函数
        public void CancelInput()
        {
            PPCIPPasswdInputEventArgs e = new PPCIPPasswdInputEventArgs();
            e.IsSubmit = false;
            e.Password = "";

            if (PPCIPPasswdInputChanged != null)
            {
                PPCIPPasswdInputChanged(this, e);
            }

        }

        public void SubmitInputWithPassword(string password)
        {
            PPCIPPasswdInputEventArgs e = new PPCIPPasswdInputEventArgs();
            e.IsSubmit = true;
            e.Password = password;

            if (PPCIPPasswdInputChanged != null)
            {
                PPCIPPasswdInputChanged(this, e);
            }
        }

        //定义事件
        public event EventHandler<PPCIPPasswdInputEventArgs> PPCIPPasswdInputChanged;
    }

   
}
