/*
 * Gives fixed lower and upper DateTime bounds, each built fresh on every read, with Kind
 * unspecified.
 */
using System;

namespace Mivivel.Shared.Mvvm.Models
{
    public static class MvvmStaticData
    {

        public static DateTime MinimumTime
        {
            get { return new DateTime(1970, 1, 1, 0, 0, 0); }
        }

        public static DateTime MaximumTime
        {
            get { return new DateTime(2037, 11, 30, 11, 59, 59); }
        }
    }
}
