using System;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.Model.PipelineAction
{
    /// <summary>
    /// A stage that runs one action and, on Undo, its counterpart. A stage whose action failed or
    /// never ran does not undo; a null undo action does nothing.
    /// </summary>
    public class RelayPipelineStage : PipelineStageBase
    {
        private readonly Func<bool> _doAction;
        private readonly Action _undoAction;
        private bool _done = false;

        public RelayPipelineStage(string name, Func<bool> doAction, Action undoAction)
            : base(name)
        {
            _doAction = doAction;
            _undoAction = undoAction;
        }

        /// <summary>
        /// The name is announced before the action runs. An exception counts as failure; its text
        /// goes out on ErrorNotification.
        /// </summary>
        public override bool Do()
        {
            RaiseActionNotification(Name);

            bool result = false;
            try
            {
                result = _doAction == null || _doAction();
            }
            catch (Exception e)
            {
                LogManager.Exception(e);
                RaiseErrorNotification(string.Format("{0}: {1}", Name, e.Message));
                _done = false;
                return false;
            }

            if (!result)
            {
                RaiseErrorNotification(Name);
            }
            _done = result;
            return result;
        }

        public override void Undo()
        {
            if (!_done)
            {
                return;
            }
            _done = false;

            if (_undoAction != null)
            {
                try
                {
                    _undoAction();
                }
                catch (Exception e)
                {
                    LogManager.Exception(e);
                }
            }
        }
    }
}
