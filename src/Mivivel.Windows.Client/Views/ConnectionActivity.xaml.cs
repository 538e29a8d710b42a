/*
 * Code-behind that only builds the control's XAML-defined visual tree.
 */
using System.Windows.Controls;

namespace Mivivel.Windows.Client.Views
{
  public partial class ConnectionActivity : UserControl
  {
    public ConnectionActivity()
    {
      InitializeComponent();
    }
  }
}
