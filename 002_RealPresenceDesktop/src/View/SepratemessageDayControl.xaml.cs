using System.Windows.Controls;

namespace RealPresenceDesktop.View
{

    public partial class SeprateMessageDayControl : UserControl
    {

        /// <summary>
        /// seprateMessage using message Day,use its TextBlock store message
        /// </summary>
        public SeprateMessageDayControl()
        {
            // The markup centres its only TextBlock both horizontally and vertically.
            InitializeComponent();
        }

    }
}
