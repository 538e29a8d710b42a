/*
 * Lets the user pick a saved server address and open a connection to it. Load splits a
 * comma-separated list of name=address pairs from the settings into entries and shows their names
 * in the combo box. ConnectClicked looks up the chosen entry by index and splits its address at
 * ':' into host and port. It disables the inputs and calls Connect; the inputs are re-enabled only
 * when a SocketException is caught. When the connection raises InitalProcessingFailed, the same
 * click handler runs again on the UI thread with the current selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Net.Sockets;
using Common.Logging;
using Mivivel.Windows.Client.Communication;
using Mivivel.Windows.Client.Properties;
using Mivivel.Shared.VersionInfo;

namespace Mivivel.Windows.Client.Views
{
  public partial class ConnectView : UserControl
  {
    /// <summary>
    /// One logger shared by all instances, named after this class.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Starts with an empty handler, so raising it needs no null check.
    /// </summary>
    public event EventHandler EditConnection = (sender, args) => { };

    /// <summary>
    /// Linje for hver forbindelse for at bruge ip-adresse
    /// </summary>
    private readonly List<ConnectionEntry> connectionEntries = new List<ConnectionEntry>();

    /// <summary>
    /// Stays null when the parameterless constructor is used.
    /// </summary>
    private readonly IXportConnection xportConnection;

    /// <summary>
    /// Only builds the visual tree: no entries are loaded and no handlers are attached.
    /// </summary>
    public ConnectView()
    {
      InitializeComponent();
    }

    public ConnectView(IXportConnection xportConnection)
    {
      this.xportConnection = xportConnection;
      InitializeComponent();
      // Runs after InitializeComponent because it fills cbIpAddress.
      Load();
      xportConnection.InitalProcessingFailed += (sender, args) =>
      {
        // Dispatcher.Invoke runs the retry on the UI thread, which owns the controls that
        // ConnectClicked reads and disables.
        Dispatcher.Invoke(() =>
        {
          ConnectClicked(this, new RoutedEventArgs());
        });
      };
      lblVersion.Content = CrossApplicationVersion.Get();
    }

    public void Load()
    {
      // Clearing first makes repeated calls replace the list rather than add to it.
      connectionEntries.Clear();
      var entries = Settings.Default.IpAddressList.Split(',');
      foreach (var entry in entries)
      {
        var splits = entry.Split('=');
        if (splits.Length != 2)
          continue;

        var name = entry.Split('=')[0];
        var addr = entry.Split('=')[1];

        connectionEntries.Add(new ConnectionEntry
        {
          Name = name,
          Addr = addr
        });
      }
      // The combo box lists names in the same order as connectionEntries, so SelectedIndex can
      // index the list directly.
      cbIpAddress.ItemsSource = connectionEntries.Select(x => x.Name);
      cbIpAddress.SelectedIndex = 0;
    }

    /// <summary>
    /// Enables or disables all three inputs together.
    /// </summary>
    private void Set(bool value)
    {
      cbIpAddress.IsEnabled = value;
      btnConnect.IsEnabled = value;
      btnEditConnection.IsEnabled = value;
    }

    private void ConnectClicked(object sender, RoutedEventArgs e)
    {
      if (cbIpAddress.SelectedItem == null)
        return;
      var selectedAddr = connectionEntries[cbIpAddress.SelectedIndex].Addr;
      var ipAddr = selectedAddr.Split(':')[0];
      var port = selectedAddr.Split(':').Skip(1).FirstOrDefault();
      ushort portNumber;
      // TryParse also rejects ports above 65535 and text that is not a number.
      if (!ushort.TryParse(port, out portNumber))
      {
        MessageBox.Show("Adressen skal skrives som ip-adresse:port", "Ugyldig adresse");
        return;
      }
      // The inputs stay disabled after a successful Connect; only the catch below turns them back
      // on.
      Set(false);
      try
      {
        xportConnection.Connect(ipAddr, portNumber);
        Log.InfoFormat("Connecting to {0}:{1}", ipAddr, port);
      }
      catch (SocketException socketException)
      {
        // ReSharper disable once SwitchStatementMissingSomeCases
        switch (socketException.ErrorCode)
        {
          // Refused connections get their own message. Every other socket error shows the
          // exception text, and both cases re-enable the inputs.
          case (int)SocketError.ConnectionRefused:  // No connection could be made because the target machine actively refused it 
            MessageBox.Show("Det lader ikke til der er nogen server bag ved denne ip-adressse", "Ingen server fundet");
            Set(true);
            break;
          default:
            MessageBox.Show(socketException.Message, "Ingen server fundet");
            Set(true);
            break;
        }
      }
    }

    private void EditConnectionClicked(object sender, RoutedEventArgs e)
    {
      EditConnection(this, new EventArgs());
    }

    private void CloseApplicationClicked(object sender, RoutedEventArgs e)
    {
      Log.Debug("CLosing Application");
      // Ends the whole process at once with exit code 0.
      Environment.Exit(0);
    }
  }
}
