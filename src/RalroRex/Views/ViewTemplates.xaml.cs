/*
 * Code-behind for a resource dictionary that only loads its XAML.
 */
using System.Windows;

namespace RalroRex.Views
{
    public partial class ViewTemplates : ResourceDictionary
    {
        public ViewTemplates()
        {
            InitializeComponent();
        }
    }
}
