using System.Collections.Generic;

namespace RealPresenceDesktop.Model.PipelineAction
{
    /// <summary>
    /// Runs its sub-stages one after another and stops at the first that fails; Undo reverses the
    /// stages that ran, last first.
    /// </summary>
    public class SequentialPipelineStage : PipelineStageBase
    {
        private readonly List<IPipelineStage> _subStages = new List<IPipelineStage>();
        private readonly List<IPipelineStage> _doneStages = new List<IPipelineStage>();

        public SequentialPipelineStage(string name)
            : base(name)
        {
        }

        public void AddSubStage(IPipelineStage stage)
        {
            _subStages.Add(stage);
            ForwardNotifications(stage);
        }

        public override bool Do()
        {
            RaiseActionNotification(Name);
            _doneStages.Clear();

            foreach (IPipelineStage stage in _subStages)
            {
                // A failed stage is undone too, so a sequence or parallel sub-stage can reverse the
                // parts of it that did succeed.
                _doneStages.Add(stage);
                if (!stage.Do())
                {
                    return false;
                }
            }
            return true;
        }

        public override void Undo()
        {
            for (int i = _doneStages.Count - 1; i >= 0; i--)
            {
                _doneStages[i].Undo();
            }
            _doneStages.Clear();
        }
    }
}
