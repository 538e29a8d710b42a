/*
 * Plain holder for an identifier and two text strings, with no logic.
 */
namespace Mivivel.Shared.Mvvm.Models
{
    public class ListViewItemEntry
    {
        public string Id { get; set; }
        public string TopTextValue { get; set; }
        public string BottomTextValue { get; set; }
    }
}
