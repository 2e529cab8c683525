/*
 * Code-behind that binds the view to the shared MusicViewModel instance and ties the view model's
 * DBFS work to visibility. It starts that work when the control becomes visible and stops it when
 * it is hidden. The noise-floor button is forwarded to calibration. A change to the
 * ENABLE_MUSIC_MODE preference can hide the control, but cannot show it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using RealPresenceDesktop.ViewModel.SideBarInCall;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.View.SideBarInCall
{
	public partial class MusicView : UserControl
	{

        public MusicView()
		{
			this.InitializeComponent();
			DataContext = MusicViewModel.Instance;
			Initialize();
		}

		private void Initialize()
		{
			this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(MusicView_IsVisibleChanged);
			Model.Preference.PreferenceItem item = RealPresenceDesktop.ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(RealPresenceDesktop.Model.Preference.PreferenceKey.ENABLE_MUSIC_MODE);
			item.PreferenceItemChanged += new EventHandler<RealPresenceDesktop.Model.Preference.PreferenceValueChangedEventArgs>(OnEnableMusicModeChanged);
		}

		void MusicView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			MusicViewModel vm = this.DataContext as MusicViewModel;
			// NewValue carries the new IsVisible value, so this branch runs on both the show and
			// the hide transition.
			if((bool)e.NewValue)
			{
				vm.StartDBFS();
			}
			else
			{
				vm.StopDBFS();
			}
		}

		private void noiseFloor_Click(object sender, RoutedEventArgs e)
		{	
			MusicViewModel vm = this.DataContext as MusicViewModel;
			vm.CalibrateNoiseFloor();
		}

		private void OnEnableMusicModeChanged(object sender, RealPresenceDesktop.Model.Preference.PreferenceValueChangedEventArgs args)
		{
			String preferenceValue=RealPresenceDesktop.ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(RealPresenceDesktop.Model.Preference.PreferenceKey.ENABLE_MUSIC_MODE);
			// bool.Parse accepts only "True" or "False" (case-insensitive, surrounding whitespace
			// allowed) and throws on anything else. A true value leaves Visibility unchanged
			// rather than making the control visible.
			if( ! bool.Parse(preferenceValue))
			{
				this.Visibility = System.Windows.Visibility.Hidden;
			}
		}
		
	}
}
