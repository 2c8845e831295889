/*
 * Drives the app's call paths through AppHost: the home tabs, the keypad in both call modes, bad
 * numbers and refused permissions, and calls started from the CRM and phone contact books. In the
 * default mode a call goes through the call centre: after contacts permission is given, the server
 * logs a call record and 02088886666 turns up in the phone's contacts file. With callSetting "2"
 * the keypad asks for confirmation and phone permission, then calls directly, which the tests see
 * as a "call" event.
 */
using System.IO;
using System.Linq;
using TelmeVia.Host;
using TelmeVia.Utilities.Enum;
using Xunit;

namespace TelmeVia.Tests
{
    public class DialTests
    {
        /// <summary>
        /// Taps each digit as a quoted key, then the dial icon, and returns the screen after
        /// dialling. openPad is false when the pad is already open, as after 清空.
        /// </summary>
        static string Dial(AppHost host, string number, bool openPad = true)
        {
            if (openPad)
            {
                host.Do("tap " + IconfontEnum.DialPad);
            }
            foreach (var digit in number)
            {
                host.Do($"tap \"{digit}\"");
            }
            return host.Do("tap " + IconfontEnum.Dial);
        }

        [Fact]
        public void TabsShowContactStatisticsAndMine()
        {
            var host = TestApp.StartAs("zhangwei", out var screen);
            // The tab marked with * is the selected one, so the app opens on the contacts tab.
            Assert.Contains("tabs: 0:联系* | 1:统计 | 2:我的", screen);
            Assert.Contains("呼叫接通率(%)", host.Do("tab 1"));
            Assert.Contains("个人资料", host.Do("tab 2"));
        }

        [Fact]
        public void KeypadCallGoesThroughTheCallCentre()
        {
            var host = TestApp.StartAs("zhangwei", out _);
            var screen = Dial(host, "13800138000");
            Assert.Contains("允许访问通讯录?", screen);
            screen = host.Do("允许");
            Assert.Contains("请先接通来电，随后将自动呼叫对方", screen);
            Assert.Contains("13800138000", screen);
            Assert.Contains("02088886666", File.ReadAllText(TestApp.ContactsFile));
            var record = TestApp.Server.Data.CallRecords.Last();
            // The record carries the full number, Billsec 0 and FromSourceType "3", the keypad's
            // source.
            Assert.Equal(("13800138000", 0, "3"), (record.Destination_Number, record.Billsec, record.FromSourceType));
            // Swiping the call screen right leads back to the tabbed home screen.
            Assert.Contains("tabs:", host.Do("swipe 13800138000 right"));
        }

        [Fact]
        public void KeypadCallDialsDirectlyAfterConfirmation()
        {
            var host = TestApp.StartAs("zhangwei", out _, callSetting: "2");
            Assert.Contains("确定要拨打:13800138000吗?", Dial(host, "13800138000"));
            Assert.Contains("允许访问电话?", host.Do("确定"));
            host.Do("允许");
            Assert.Equal("13800138000", host.LastEvent("call"));
        }

        [Fact]
        public void KeypadRefusesABadNumberAndARefusedPermission()
        {
            var host = TestApp.StartAs("zhangwei", out _, callSetting: "2");
            // 12345 is refused with the format toast before any confirmation is asked.
            Dial(host, "12345");
            Assert.Equal("号码格式不正确，请重新输入", host.LastEvent("toast"));

            host.Do("tap 清空");
            Dial(host, "13800138000", openPad: false);
            // Confirming and then refusing phone permission gives the permission toast, and no
            // "call" event is recorded.
            host.Do("确定", "拒绝");
            Assert.Equal("请先授予拨打电话的权限", host.LastEvent("toast"));
            Assert.Null(host.LastEvent("call"));

            // A fresh host in call-centre mode: refusing contacts permission must add no call
            // record, checked against the count taken before dialling.
            host = TestApp.StartAs("zhangwei", out _);
            var calls = TestApp.Server.Data.CallRecords.Count;
            Dial(host, "13800138000");
            host.Do("拒绝");
            Assert.Equal("请先授予通讯录的权限", host.LastEvent("toast"));
            Assert.Equal(calls, TestApp.Server.Data.CallRecords.Count);
        }

        [Fact]
        public void CrmPhoneBookPagesRefreshesAndCalls()
        {
            var host = TestApp.StartAs("zhangwei", out _);
            var screen = host.Do("tap CRM通讯录");
            Assert.Contains("<list 12 rows>", screen);
            var contacts = TestApp.Server.Data.Customers.Sum(c => c.Contacts.Count);
            // As in the customer list, typing alone does not filter, and one 'more' reaches every
            // contact of every customer in the server data.
            Assert.Contains($"<list {contacts} rows>", host.Do("type 请输入关键字进行搜索 星河", "more"));
            Assert.Contains($"<list {contacts} rows>", host.Do("more"));
            host.Failing(TestApp.Server.Data.Customers, "refresh");
            Assert.Equal("网络请求失败，请稍后再试", host.LastEvent("toast"));
            Assert.Contains("<list 12 rows>", host.Do("type 请输入关键字进行搜索 ", "refresh"));
            screen = host.Do("type 请输入关键字进行搜索 星河", "enter 请输入关键字进行搜索");
            Assert.Contains("<list 1 rows>", screen);
            Assert.Contains("宋涛", screen);
            var calls = TestApp.Server.Data.CallRecords.Count;
            // Calling from the <e6a0> icon adds exactly one record, named after the contact's
            // customer.
            host.Do("tap " + TestApp.Number(screen, "<e6a0>"));
            Assert.Contains("请先接通来电", host.Do("允许"));
            Assert.Equal(calls + 1, TestApp.Server.Data.CallRecords.Count);
            Assert.Equal("深圳星河家居", TestApp.Server.Data.CallRecords.Last().CustomerName);
        }

        [Fact]
        public void MobilePhoneBookFiltersThePhonesContacts()
        {
            var host = TestApp.StartAs("zhangwei", out _);
            // The contacts file is written after start, and the app is expected to read it when
            // the phone book opens.
            File.WriteAllText(TestApp.ContactsFile, "[{\"Name\":\"老王\",\"Phone\":\"13911112222\"},{\"Name\":\"小李\",\"Phone\":\"13833334444\"}]");
            Assert.Contains("允许访问通讯录?", host.Do("tap 手机通讯录"));
            var screen = host.Do("允许");
            Assert.Contains("老王", screen);
            Assert.Contains("13833334444", screen);
            // Here typing alone filters, matching "139" against the phone numbers, without the
            // enter that the CRM search needs.
            screen = host.Do("type 搜索 139");
            Assert.Contains("老王", screen);
            Assert.DoesNotContain("小李", screen);
        }
    }
}
