/*
 * Code-behind that only loads the control's XAML layout through InitializeComponent and adds no
 * logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mivivel.Windows.Client.Views
{
    /// <summary>
    /// Interaktionslogik für TimerUserControl.xaml
    /// </summary>
    public partial class TimerUserControl : UserControl
    {
        public TimerUserControl()
        {
            InitializeComponent();
        }
    }
}
