/*
 * Initializes the Block user control from its XAML markup; it has no further code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;

namespace LoadingControl.Control
{
    public partial class Block : UserControl
    {
        public Block()
        {
            InitializeComponent();
        }
    }
}
