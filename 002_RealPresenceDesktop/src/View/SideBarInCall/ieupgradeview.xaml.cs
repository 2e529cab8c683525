/*
 * Code-behind for a Grid that, on every size change, re-centres ieVersionUpdateGrid horizontally
 * and forces an immediate layout pass.
 */
using System.Windows.Controls;
using System.Windows;
using RealPresenceDesktop.Utilities;


namespace RealPresenceDesktop.View.SideBarInCall
{	
	public partial class IEUpgradeView : Grid
	{
		public IEUpgradeView()
		{
			this.InitializeComponent();
            this.SizeChanged += new SizeChangedEventHandler(IEUpgradeView_SizeChanged);
		}

        void IEUpgradeView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ieVersionUpdateGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            this.UpdateLayout();
        }

	}
}
