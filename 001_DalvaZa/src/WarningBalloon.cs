/*
 * Declares a window whose look and behavior come entirely from its XAML; the constructor only
 * loads that markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using Telerik.Windows;
using Microsoft.Win32;

namespace DalvaZa
{
    /// <summary>
    /// Interaction logic for WarningBalloon.xaml
    /// </summary>
    /// 
    public partial class WarningBalloon : Window
    {
        public WarningBalloon()
        {
            InitializeComponent();

        }

    }
}
