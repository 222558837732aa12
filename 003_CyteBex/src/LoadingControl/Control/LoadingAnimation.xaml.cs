/*
 * Initializes the LoadingAnimation user control from its XAML markup alone.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace LoadingControl.Control
{
    public partial class LoadingAnimation : UserControl
    {
        public LoadingAnimation()
        {
            InitializeComponent();
        }
    }
}
