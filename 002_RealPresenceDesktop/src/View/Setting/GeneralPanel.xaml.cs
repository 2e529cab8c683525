/*
 * Code-behind for a settings panel whose constructor only loads its XAML.
 */
namespace RealPresenceDesktop.View.Setting {

    public partial class GeneralPanel {

        public GeneralPanel() {
            InitializeComponent();
        }
    }
}
