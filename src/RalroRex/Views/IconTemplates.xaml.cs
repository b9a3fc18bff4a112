/*
 * Code-behind for a resource dictionary that only loads its XAML.
 */
using System.Windows;

namespace RalroRex.Views
{
    public partial class IconTemplates : ResourceDictionary
    {
        public IconTemplates()
        {
            InitializeComponent();
        }
    }
}
