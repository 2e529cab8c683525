/*
 * Describes one step that can be applied and reversed: Do reports its outcome as a bool while Undo
 * returns nothing, and separate events carry action and error notifications.
 */
using System;

namespace RealPresenceDesktop.Model.PipelineAction
{
    public interface IPipelineStage
    {
        event EventHandler<PipelineActionNotificationEventArgs> ActionNotification;

        event EventHandler<PipelineActionNotificationEventArgs> ErrorNotification;

        /// <summary>
        /// 开启方法
        /// </summary>
        bool Do();

        /// <summary>
        /// 关闭方法
        /// </summary>
        void Undo();
    }
}
