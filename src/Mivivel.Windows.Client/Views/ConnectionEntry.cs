/*
 * Plain pair of a display name and an address string for one connection.
 */
namespace Mivivel.Windows.Client.Views
{
    public class ConnectionEntry
    {
        public string Name { get; set; }
        public string Addr { get; set; }
    }
}
