/*
 * Checks the statistics tab and the call record list against figures computed from the server's
 * own call records. Figures builds the exact text block the statistics page should show, so a test
 * passes only when the app's counts, connected counts and minutes match the store for the chosen
 * period and users.
 */
using System;
using System.IO;
using System.Linq;
using Plugin.SimpleAudioPlayer;
using TelmeVia.Utilities;
using TelmeVia.Utilities.Enum;
using Xunit;

namespace TelmeVia.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// The figures the statistics page shows for the given users' calls since a day: count,
        /// connected count, rounded-up minutes.
        /// </summary>
        static string Figures(DateTime since, params long[] users)
        {
            // The upper bound is the start of tomorrow, so the period runs from since through the
            // end of today.
            var calls = TestApp.Server.Data.CallRecords.Where(r => users.Contains(r.UserId) && r.Start_Stamp >= since && r.Start_Stamp < DateTime.Today.AddDays(1)).ToList();
            // A call counts as connected when its billed seconds are above zero.
            var connected = calls.Where(r => r.Billsec > 0).ToList();
            // Minutes are the summed connected seconds divided by 60 and rounded up: calls of 61
            // and 30 seconds give 91 seconds, so 2. The numbers 3 to 7 are the listing's element
            // numbers.
            return $"3. {calls.Count}\n  4. 呼叫次数\n  5. {connected.Count}\n  6. 呼叫接通数\n  7. {Math.Ceiling(connected.Sum(r => r.Billsec) / 60.0)}\n";
        }

        [Fact]
        public void StatisticsForTodayMonthAndWithSubordinates()
        {
            var host = TestApp.StartAs("zhangwei", out _);
            var screen = host.Do("tab 1");
            Assert.Contains(Figures(DateTime.Today, 1), screen);
            // The subordinates switch is found by its element number while it is still off.
            var toggle = "toggle " + TestApp.Number(screen, "<switch off>");
            // Each period or switch change is preceded by a 3.1-second wait, since a quicker
            // change is refused with a too-fast toast, as the untimed toggle below shows.
            Assert.Contains(Figures(DateTime.Today.StartOfMonth(), 1), host.Do("wait 3.1", "tap 本月"));
            // With the switch on, users 2 and 3 are counted along with user 1.
            Assert.Contains(Figures(DateTime.Today.StartOfMonth(), 1, 2, 3), host.Do("wait 3.1", toggle));
            Assert.Contains(Figures(DateTime.Today.StartOfWeek(), 1, 2, 3), host.Do("wait 3.1", "tap 本周"));
            host.Do(toggle);
            Assert.Equal("操作太快了，请稍等片刻吧", host.LastEvent("toast"));
            // The refused toggle leaves the switch on.
            Assert.Contains("<switch on>", host.Do("show"));
            host.Do("tab 0");
            // Leaving the tab and returning shows today's figures for all three users: the period
            // is back to today and the switch stays on.
            Assert.Contains(Figures(DateTime.Today, 1, 2, 3), host.Do("tab 1"));
        }

        [Fact]
        public void AFailedPeriodTapKeepsThePeriodAndCanBeTappedAgain()
        {
            var host = TestApp.StartAs("zhangwei", out _);
            // Failing puts an unreadable record at the head of the call records, so the tab load
            // and both month taps fail, giving three failure toasts.
            host.Failing(TestApp.Server.Data.CallRecords, "tab 1", "tap 本月", "tap 本月");
            Assert.Equal(3, host.Phone.Events.Count(e => e == "toast 网络请求失败，请稍后再试"));
            // Once the records are restored, the same period can be tapped again and shows the
            // month's figures.
            Assert.Contains(Figures(DateTime.Today.StartOfMonth(), 1), host.Do("tap 本月"));
        }

        [Fact]
        public void CallRecordsSearchPlayAndCallBack()
        {
            var host = TestApp.StartAs("lina", out _);
            var screen = host.Do("tap 通话记录");
            // Before any search, the list holds every record of user 2.
            Assert.Contains($"<list {TestApp.Server.Data.CallRecords.Count(r => r.UserId == 2)} rows>", screen);
            screen = host.Do("type 请输入关键字进行搜索 佛山", "enter 请输入关键字进行搜索");
            Assert.Contains("<list 1 rows>", screen);
            // The duration of the single match is shown as minutes and seconds.
            Assert.Contains("1分0秒", screen);
            // Paging and refreshing keep the search keyword, so still one row.
            Assert.Contains("<list 1 rows>", host.Do("more"));
            Assert.Contains("<list 1 rows>", host.Do("refresh"));

            screen = host.Do("tap 听录音");
            // The player page masks the middle digits of the called number.
            Assert.Contains("被叫号码137****0001", screen);
            Assert.Contains("<slider 0/60>", screen);

            // Playback starts when the page opens and stops when the back icon leaves it.
            Assert.True(CrossSimpleAudioPlayer.Current.IsPlaying);
            host.Do("tap " + IconfontEnum.Back);
            Assert.False(CrossSimpleAudioPlayer.Current.IsPlaying);

            host.Do("tap 通话记录", "type 请输入关键字进行搜索 东莞", "enter 请输入关键字进行搜索", "tap 听录音");
            // A record without a recording gets a toast instead of the player.
            Assert.Equal("该通话无录音", host.LastEvent("toast"));

            host.Do("tap 打电话");
            Assert.Contains("137****0002", host.Do("允许"));
            // Calling back appends a record to the server's list with the full called number and a
            // customer id.
            Assert.Equal(("13700000002", 1016L), (TestApp.Server.Data.CallRecords.Last().Destination_Number, TestApp.Server.Data.CallRecords.Last().CustomerID.Value));
        }
    }
}
