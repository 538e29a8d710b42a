/*
 * Code-behind that only loads this layer's XAML layout through InitializeComponent and adds no
 * logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mivivel.Windows.Client.Views
{
    /// <summary>
    /// Interaktionslogik für TransperentLayer.xaml
    /// </summary>
    public partial class TransperentLayer : UserControl
    {
        public TransperentLayer()
        {
            InitializeComponent();
        }
    }
}
