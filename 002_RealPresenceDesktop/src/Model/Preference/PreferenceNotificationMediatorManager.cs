using System;
using System.Collections.Generic;

namespace RealPresenceDesktop.Model.Preference
{
    /// <summary>
    /// Hands out the mediators that watch groups of preference items, and broadcasts the gathered
    /// changes: code that changes several items with ChangeValueAndNotify calls NotifyChanges once
    /// afterwards, and each mediator with a changed item raises one event.
    /// </summary>
    public class PreferenceNotificationMediatorManager
    {
        private static readonly PreferenceNotificationMediatorManager _instance = new PreferenceNotificationMediatorManager();

        private readonly List<PreferenceNotificationMediator> _mediators = new List<PreferenceNotificationMediator>();
        private readonly object _mediatorsLock = new object();

        private PreferenceNotificationMediatorManager()
        {
        }

        public static PreferenceNotificationMediatorManager Instance
        {
            get { return _instance; }
        }

        public PreferenceNotificationMediator ObserveAmongSettings(List<PreferenceKey> keys, ISettingRetriever retriever)
        {
            PreferenceNotificationMediator mediator = new PreferenceNotificationMediator(keys, retriever);
            lock (_mediatorsLock)
            {
                _mediators.Add(mediator);
            }
            return mediator;
        }

        /// <summary>
        /// The mediator stops watching and raises nothing more. A null or unknown mediator is
        /// ignored.
        /// </summary>
        public void FinishUsingMediator(PreferenceNotificationMediator mediator)
        {
            if (mediator == null)
            {
                return;
            }

            lock (_mediatorsLock)
            {
                _mediators.Remove(mediator);
            }
            mediator.Detach();
        }

        /// <summary>
        /// Runs on the caller's thread; handlers may observe or finish mediators while it runs.
        /// </summary>
        public void NotifyChanges()
        {
            PreferenceNotificationMediator[] mediators;
            lock (_mediatorsLock)
            {
                mediators = _mediators.ToArray();
            }

            foreach (PreferenceNotificationMediator mediator in mediators)
            {
                mediator.NotifyIfChanged();
            }
        }
    }
}
