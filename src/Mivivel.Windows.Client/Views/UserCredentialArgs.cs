/*
 * Event data holding a user type and a password, both plain strings.
 */
using System;

namespace Mivivel.Windows.Client.Views
{
    public class UserCredentialArgs : EventArgs
    {
        public string UserType { get; set; }
        public string Password { get; set; }
    }
}
