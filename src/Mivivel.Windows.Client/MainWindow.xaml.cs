/*
 * Builds one connection and the views that share it, then switches the window's single content
 * area between the connect, edit-connection, login and main views as their events fire. The
 * transperentLayer over the views is shown on LockGui and hidden on ReleaseGui. When a connection
 * that had reached Ready closes, Start runs again and builds everything anew.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mivivel.Shared.Parser;
using Mivivel.Windows.Client.Communication;
using Mivivel.Windows.Client.Views;

namespace Mivivel.Windows.Client
{
  public partial class MainWindow : Window
  {
    public MainWindow()
    {
      InitializeComponent();
      Start();
    }

    /// <summary>
    /// Creates the connection and its views, and shows the connect screen.
    /// </summary>
    private void Start()
    {
      IXportConnection xportConnection = new XportConnection(XportParserProvider.Create(13).CommandArray, 0);
      var connectView = new ConnectView(xportConnection);
      var editConnectionView = new EditConnectionView();
      var loginView = new LoginView(xportConnection);
      var mainView = new MainView(xportConnection);
      // Captured by the handlers below, so each Start call has its own flag and a new connection
      // starts out not ready.
      var wasReady = false;

      connectView.EditConnection += (sender, args) =>
      {
        editConnectionView.Load();
        Show(editConnectionView);
      };
      editConnectionView.BackToConnectView += (sender, args) =>
      {
        connectView.Load();
        Show(connectView);
      };
      xportConnection.Ready += (sender, args) => Dispatcher.Invoke(() =>
      {
        wasReady = true;
        Show(loginView);
      });
      loginView.Login += (sender, args) =>
      {
        // Login is called on the UI thread and its result decides the next view at once; on
        // failure only the password field is cleared and the login view stays.
        if (xportConnection.Login(args.UserType, args.Password))
        {
          mainView.ApplyAccessRules();
          Show(mainView);
        }
        else
        {
          loginView.ClearPassword();
        }
      };
      mainView.Logout += (sender, args) =>
      {
        loginView.ClearPassword();
        Show(loginView);
      };
      xportConnection.LockGui += (sender, args) => Dispatcher.Invoke(() => transperentLayer.Visibility = Visibility.Visible);
      xportConnection.ReleaseGui += (sender, args) => Dispatcher.Invoke(() => transperentLayer.Visibility = Visibility.Hidden);
      xportConnection.Closed += (sender, args) => Dispatcher.Invoke(() =>
      {
        // Ready comes once a connection: after it, start over with a new one
        if (wasReady)
          Start();
      });

      transperentLayer.Visibility = Visibility.Hidden;
      Show(connectView);
    }

    private void Show(UserControl view)
    {
      currentView.Content = view;
    }
  }
}
