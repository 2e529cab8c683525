/*
 * Keeps one closed-caption on/off view model in step with the stored ENABLE_CLOSE_CAPTION
 * preference. The constructor subscribes to that preference item's change event and then loads its
 * value. Loads from the constructor, from CancelSetting and from outside changes all go through
 * getPreferenceValueFromDB into the EnableCloseCaption setter, which raises its notices only when
 * the value really differs. SaveAll writes the current flag back as its ToString text, "True" or
 * "False".
 */
using System;
using System.Windows.Controls;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel.Setting
{
	public class CloseCaptionSettingsViewModel : SettingPanelBaseViewModel
	{
		public delegate void SettingChangesEventHandler(object o,bool isEnabled);
        public event SettingChangesEventHandler SettingChangesEvent = null;
		private static CloseCaptionSettingsViewModel singleVM = null;
		private static object lockObj = new object();

		/// <summary>
		/// GetCloseCaptionSettingsViewModel
		/// Gets the single instance of the CloseCaptionSettingsViewModel
		/// </summary>
		public static CloseCaptionSettingsViewModel GetCloseCaptionSettingsViewModel()
		{
			// The outer test skips the lock once the instance exists. The inner test stops two
			// threads that both saw null from each building an instance.
			if (singleVM == null)
			{
				lock (lockObj)
				{
					if (singleVM == null)
					{
						singleVM = new CloseCaptionSettingsViewModel();
					}
				}
			}

			return singleVM;
		}

		private ISettingRetriever _preferenceManager = ModuleContext.Instance.UserPreferenceRetriever;

		/// <summary>
		/// Starts as true, so a stored "True" on first load raises no change notices, while a
		/// stored "False" does.
		/// </summary>
		bool _enableCloseCaption = true;

		protected CloseCaptionSettingsViewModel()
		{
			var preferenceItem = _preferenceManager.GetPreferenceItem(PreferenceKey.ENABLE_CLOSE_CAPTION);
            if (preferenceItem != null)
            {
                preferenceItem.PreferenceItemChanged += OnEnableCC_PreferenceItemChanged;
            }

			getPreferenceValueFromDB();
		}


		private void OnEnableCC_PreferenceItemChanged(object sender, PreferenceValueChangedEventArgs e)
		{
			// Any change to the stored item reloads it, so this panel follows changes made
			// from another source.
			getPreferenceValueFromDB();
		}

		/// <summary>
		/// Saves all items currently in the menu
		/// </summary>
		public override void SaveAll()
		{
			LogManager.Debug("CloseCaptionSettingsViewModel::SaveAll enter!");
			saveChanges(PreferenceKey.ENABLE_CLOSE_CAPTION, EnableCloseCaption.ToString());
			LogManager.Debug("CloseCaptionSettingsViewModel::SaveAll exit!");
		}

		/// <summary>
		/// Restores the values from the stored preferences
		/// </summary>
		public override void CancelSetting()
		{
			getPreferenceValueFromDB();
		}
		//---------------------------------------------------------------
		// Private Methods, Helpers, & Converters
		//---------------------------------------------------------------
		private void saveChanges(PreferenceKey key, string value)
		{
			var preferenceItem = _preferenceManager.GetPreferenceItem(key);
			preferenceItem.ChangeValueAndNotify(value, null);

		}

		/// <summary>
		/// Get And Show Stored Settings On UI
		/// </summary>
		private void getPreferenceValueFromDB()
		{
            var enableClosedCaption = _preferenceManager.GetPreferenceValue(PreferenceKey.ENABLE_CLOSE_CAPTION);
            // Boolean.Parse ignores case, so "false" parses, but null or text such as "0" throws.
            this.EnableCloseCaption = Boolean.Parse(enableClosedCaption);
		}

		#region View Binding

		public bool EnableCloseCaption
		{
			get { return (_enableCloseCaption); }
			set
			{
				// This equality guard keeps a reload of an unchanged value silent, so
				// CancelSetting after no edits raises no events.
				if (value != this._enableCloseCaption)
				{
					this._enableCloseCaption = value;
					OnPropertyChanged("EnableCloseCaption");
					NotifySettingChanged();
                    if(SettingChangesEvent != null)
                    {
                        SettingChangesEvent(this, _enableCloseCaption);
                    }
				}
			}
		}
		#endregion
	}
}
