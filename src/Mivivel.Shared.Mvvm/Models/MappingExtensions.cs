/*
 * Turns timer items into TimerData records, one per item in list order, each holding the item's Id
 * and its Encode() result.
 */
using System.Collections.Generic;
using System.Linq;
using Mivivel.Shared.Parser;

namespace Mivivel.Shared.Mvvm.Models
{
    public static class MappingExtensions
    {
        #region timeritem
        static TimerData ToTimerData(this TimerItem item)
        {
            return new TimerData { Id = item.Id, Data = item.Encode() };
        }

        /// <summary>
        /// An empty list gives an empty result, and a null list makes Select throw.
        /// </summary>
        public static List<TimerData> ToTimerDataList(this List<TimerItem> items)
        {
            return items.Select(item => item.ToTimerData()).ToList();
        }
        #endregion
    }
}
