/*
 * Collects a user type and a password and raises Login with them when the button is clicked. The
 * constructor subscribes to two connection events. Ready shows a welcome label containing
 * KirkeNavn and empties the password box. Activity lights one of eight indicators, act0 to act7,
 * according to the reported code. Both handlers run their changes through Dispatcher.Invoke so the
 * controls are touched on the UI thread. ClearPassword lets the owner empty the box at other
 * times.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using Common.Logging;
using Mivivel.Windows.Client.Communication;
using Mivivel.Shared.VersionInfo;
using System.Windows.Media;

namespace Mivivel.Windows.Client.Views
{
  public partial class LoginView : UserControl
  {
    /// <summary>
    /// One logger shared by all instances, named after this class.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Has no default handler, so the owner must subscribe before the login button is used.
    /// </summary>
    public event EventHandler<UserCredentialArgs> Login;

    public LoginView(IXportConnection xportConnection)
    {
      InitializeComponent();
      // The selected string itself is sent as UserType. Index 1 preselects "Admin".
      cbUserTypes.ItemsSource = new[]{ "SysAdmin", "Admin", "Organist", "Gæst" };
      cbUserTypes.SelectedIndex = 1;
      // Each Ready signal refreshes the greeting and resets the password, so a new session starts
      // with an empty box.
      xportConnection.Ready += delegate
      {
        Dispatcher.Invoke(() =>
        {
          lblKirkeNavn.Content = string.Format("Velkommen til {0}", xportConnection.KirkeNavn);
          tbPassword.Password = "";
        });
      };
      // Maps the activity code to one green indicator: 0 lights act0, and 100 to 106 light act1 to
      // act7 (code minus 99; for example, 103 lights act4). Any other code leaves all colours as
      // they were.
      xportConnection.Activity += (object sender, int activity) => {

        Dispatcher.Invoke(() =>
        {
          // New brushes are built on each call; every block assigns all eight backgrounds so only
          // one indicator is green.
          SolidColorBrush grey = new SolidColorBrush(Colors.LightGray);
          SolidColorBrush green = new SolidColorBrush(Colors.DarkSeaGreen);

          // These are separate ifs, not else-ifs, but the codes are distinct, so at most one block
          // runs per event.
          if (activity == 0)
          {
            this.connectionActivityControl.act0.Background = green;
            this.connectionActivityControl.act1.Background = grey;
            this.connectionActivityControl.act2.Background = grey;
            this.connectionActivityControl.act3.Background = grey;
            this.connectionActivityControl.act4.Background = grey;
            this.connectionActivityControl.act5.Background = grey;
            this.connectionActivityControl.act6.Background = grey;
            this.connectionActivityControl.act7.Background = grey;
          }
          // 100 starts the run of consecutive codes; from here, code n lights act(n-99).
          if (activity == 100)
          {
            this.connectionActivityControl.act0.Background = grey;
            this.connectionActivityControl.act1.Background = green;
            this.connectionActivityControl.act2.Background = grey;
            this.connectionActivityControl.act3.Background = grey;
            this.connectionActivityControl.act4.Background = grey;
            this.connectionActivityControl.act5.Background = grey;
            this.connectionActivityControl.act6.Background = grey;
            this.connectionActivityControl.act7.Background = grey;
          }

          // 101 lights the third indicator, act2.
          if (activity == 101)
          {
            this.connectionActivityControl.act0.Background = grey;
            this.connectionActivityControl.act1.Background = grey;
            this.connectionActivityControl.act2.Background = green;
            this.connectionActivityControl.act3.Background = grey;
            this.connectionActivityControl.act4.Background = grey;
            this.connectionActivityControl.act5.Background = grey;
            this.connectionActivityControl.act6.Background = grey;
            this.connectionActivityControl.act7.Background = grey;
          }
          if (activity == 102)
          {
            this.connectionActivityControl.act0.Background = grey;
            this.connectionActivityControl.act1.Background = grey;
            this.connectionActivityControl.act2.Background = grey;
            this.connectionActivityControl.act3.Background = green;
            this.connectionActivityControl.act4.Background = grey;
            this.connectionActivityControl.act5.Background = grey;
            this.connectionActivityControl.act6.Background = grey;
            this.connectionActivityControl.act7.Background = grey;
          }
          // 103 lights act4.
          if (activity == 103)
          {
            this.connectionActivityControl.act0.Background = grey;
            this.connectionActivityControl.act1.Background = grey;
            this.connectionActivityControl.act2.Background = grey;
            this.connectionActivityControl.act3.Background = grey;
            this.connectionActivityControl.act4.Background = green;
            this.connectionActivityControl.act5.Background = grey;
            this.connectionActivityControl.act6.Background = grey;
            this.connectionActivityControl.act7.Background = grey;
          }
          if (activity == 104)
          {
            this.connectionActivityControl.act0.Background = grey;
            this.connectionActivityControl.act1.Background = grey;
            this.connectionActivityControl.act2.Background = grey;
            this.connectionActivityControl.act3.Background = grey;
            this.connectionActivityControl.act4.Background = grey;
            this.connectionActivityControl.act5.Background = green;
            this.connectionActivityControl.act6.Background = grey;
            this.connectionActivityControl.act7.Background = grey;
          }
          if (activity == 105)
          {
            this.connectionActivityControl.act0.Background = grey;
            this.connectionActivityControl.act1.Background = grey;
            this.connectionActivityControl.act2.Background = grey;
            this.connectionActivityControl.act3.Background = grey;
            this.connectionActivityControl.act4.Background = grey;
            this.connectionActivityControl.act5.Background = grey;
            this.connectionActivityControl.act6.Background = green;
            this.connectionActivityControl.act7.Background = grey;
          }

          // 106 is the highest handled code and lights the last indicator, act7.
          if (activity == 106)
          {
            this.connectionActivityControl.act0.Background = grey;
            this.connectionActivityControl.act1.Background = grey;
            this.connectionActivityControl.act2.Background = grey;
            this.connectionActivityControl.act3.Background = grey;
            this.connectionActivityControl.act4.Background = grey;
            this.connectionActivityControl.act5.Background = grey;
            this.connectionActivityControl.act6.Background = grey;
            this.connectionActivityControl.act7.Background = green;
          }
        });


      };

      // Shows the same version text as the connect view.
      lblVersion.Content = CrossApplicationVersion.Get();
    }

    private void LoginClicked(object sender, RoutedEventArgs e)
    {
      // The cast works because ItemsSource holds strings; the password is read as plain text from
      // the PasswordBox.
      Login(this, new UserCredentialArgs
              {
                UserType = (string)cbUserTypes.SelectedItem,
                Password = tbPassword.Password
              });
    }

    /// <summary>
    /// For the owner to call, for example after a failed login; the Ready handler also clears the
    /// box.
    /// </summary>
    public void ClearPassword()
    {
      tbPassword.Password = "";
    }
  }
}
