/*
 * Code-behind for a user control that only loads its XAML.
 */
using System.Windows.Controls;

namespace RalroRex.Views
{
    public partial class UserCancelView : UserControl
    {
        public UserCancelView()
        {
            InitializeComponent();
        }
    }
}
