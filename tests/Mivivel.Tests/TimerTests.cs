/*
 * Exercises the eight-byte timer record shared by the view model's timer items and ProgramElement:
 * decoding it, re-encoding it byte for byte, the cleared-timer encoding, sorting timers for
 * display and exporting them as id-tagged data. Each test builds a fresh view model, whose nine
 * timer items carry ids 0 to 8.
 */
using System;
using System.Linq;
using Mivivel.Shared.Mvvm.Models;
using Mivivel.Shared.Parser;
using Xunit;

namespace Mivivel.Tests
{
    public class TimerTests
    {
        [Fact]
        public void TimerItemDecodesAndEncodesTheEightBytes()
        {
            var viewModel = new MivivelClientMvvmViewModel();
            var item = viewModel.TimerItems[0];
            // Per the assertions below, bytes 1 and 2 give the start hour and minute, bytes 3 and
            // 4 the stop time and byte 5 the day, while 11 and 126 yield December 2026; a first
            // byte of 1 makes DisplayState true.
            var data = ParserTests.Bytes(1, 10, 30, 12, 45, 24, 11, 126);

            item.Decode(data);

            Assert.True(item.DisplayState);
            Assert.Equal(new DateTime(2026, 12, 24, 10, 30, 0), item.TimerStartDateTime);
            Assert.Equal(new DateTime(2026, 12, 24), item.DisplayStartDate);
            Assert.Equal("Torsdag", item.DisplayDayName);
            Assert.Equal("12:45", item.FriendlyStopTime);
            Assert.Equal(data, item.Encode());
            var element = new ProgramElement();
            element.Decode(data);
            Assert.Equal(new[] { 2026, 12, 24 }, new[] { element.Year, element.Month, element.Day });
            Assert.Equal(data, element.Encode());
            // Assert.Throws demands the exact Exception type, so a derived exception for the
            // seven-byte input would fail the test.
            Assert.Throws<Exception>(() => item.Decode(new byte[7]));
        }

        [Fact]
        public void AllZeroTimerStaysCleared()
        {
            var item = new MivivelClientMvvmViewModel().TimerItems[3];
            item.Decode(new byte[8]);
            Assert.False(item.DisplayState);
            // A cleared record does not re-encode as zeros: the day byte becomes 1 and the last
            // two bytes 0 and 70, for ProgramElement as well.
            Assert.Equal(ParserTests.Bytes(0, 0, 0, 0, 0, 1, 0, 70), item.Encode());
            var element = new ProgramElement();
            element.Decode(new byte[8]);
            Assert.Equal(ParserTests.Bytes(0, 0, 0, 0, 0, 1, 0, 70), element.Encode());
        }

        [Fact]
        public void ActiveTimersAreOrderedByStartAndGoFirst()
        {
            var viewModel = new MivivelClientMvvmViewModel();
            viewModel.TimerItems.Single(x => x.Id == 2).Decode(ParserTests.Bytes(1, 18, 0, 19, 0, 24, 11, 126));
            viewModel.TimerItems.Single(x => x.Id == 5).Decode(ParserTests.Bytes(1, 9, 0, 11, 0, 24, 11, 126));
            // Id 8 has the earliest date (1 January, year byte 125), so it sorts first; 5 at 9:00
            // comes before 2 at 18:00, and the untouched timers follow in id order.
            viewModel.TimerItems.Single(x => x.Id == 8).Decode(ParserTests.Bytes(2, 10, 0, 11, 0, 1, 0, 125));

            viewModel.ReOrderTimersByTime();

            Assert.Equal(new[] { 8, 5, 2, 0, 1, 3, 4, 6, 7 }, viewModel.TimerItems.Select(x => x.Id));
            Assert.True(viewModel.TimerItems[0].IsEnabled);

            viewModel.ConfigurationData.UseExtendedCalendarEnabled = true;
            viewModel.ReOrderTimersByTime();
            // With the extended calendar flag set, re-sorting leaves the first timer disabled.
            Assert.False(viewModel.TimerItems[0].IsEnabled);
        }

        [Fact]
        public void TimerDataListKeepsIdsAndBytes()
        {
            var viewModel = new MivivelClientMvvmViewModel();
            viewModel.TimerItems[1].Decode(ParserTests.Bytes(1, 9, 15, 11, 0, 24, 11, 126));

            var list = viewModel.TimerItems.ToList().ToTimerDataList();

            // Ids keep the list's order, and each Data holds that item's encoded eight bytes.
            Assert.Equal(Enumerable.Range(0, 9), list.Select(x => x.Id));
            Assert.Equal(ParserTests.Bytes(1, 9, 15, 11, 0, 24, 11, 126), list[1].Data);
        }
    }
}
