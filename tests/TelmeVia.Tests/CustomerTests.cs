/*
 * Drives the app through AppHost as a signed-in user and checks the customer screens against the
 * server data in TestApp.Server.Data: the directory menu's counts, the customer list's search,
 * paging and refresh, adding and editing customers and their contacts, sale chances in the
 * follow-ups, calls placed from a customer, and subordinates' customers. Each test starts its own
 * host with TestApp.StartAs and sends text actions through Do. Toasts and calls are read back with
 * LastEvent. Failing wraps actions whose server request the test expects to fail, and the failure
 * toast is asserted right after.
 */
using System.Linq;
using TelmeVia.Host;
using TelmeVia.Utilities.Enum;
using Xunit;

namespace TelmeVia.Tests
{
    public class CustomerTests
    {
        /// <summary>
        /// Starts a host as the given user, then opens the directory and its 我的客户 entry; the out
        /// screen is the first page of that user's customer list.
        /// </summary>
        static AppHost OpenMine(string user, out string screen)
        {
            var host = TestApp.StartAs(user, out _);
            screen = host.Do("tap 企业通讯录", "tap 我的客户");
            return host;
        }

        [Fact]
        public void CustomerMenuShowsMyAndSubordinatesCounts()
        {
            var host = TestApp.StartAs("zhangwei", out _);
            var screen = host.Do("tap 企业通讯录");
            // The expected counts take zhangwei's own customers to be owner 1's, and his
            // subordinates' to be those of owners 2 and 3.
            var mine = TestApp.Server.Data.Customers.Count(c => c.OwnerId == 1);
            var theirs = TestApp.Server.Data.Customers.Count(c => c.OwnerId == 2 || c.OwnerId == 3);
            Assert.Contains($"我的客户\n", screen);
            Assert.Contains($"({mine})", screen);
            Assert.Contains($"({theirs})", screen);
        }

        [Fact]
        public void MyCustomersSearchRefreshPageAndCall()
        {
            var host = OpenMine("zhangwei", out var screen);
            Assert.Contains("<list 12 rows>", screen);
            var total = TestApp.Server.Data.Customers.Count(c => c.OwnerId == 1);
            // Typing a keyword without pressing enter leaves the query as it was, so 'more' still
            // pages the unfiltered list. One 'more' already reaches all of owner 1's customers, so
            // the next 'more' leaves the row count unchanged.
            Assert.Contains($"<list {total} rows>", host.Do("type 请输入关键字进行搜索 宁波", "more"));
            Assert.Contains($"<list {total} rows>", host.Do("more"));
            Assert.Contains("<list 12 rows>", host.Do("type 请输入关键字进行搜索 ", "refresh"));
            screen = host.Do("type 请输入关键字进行搜索 宁波", "enter 请输入关键字进行搜索");
            Assert.Contains("<list 2 rows>", screen);
            Assert.Contains("宁波海天机械", screen);
            // A keyword containing '&' that matches nothing must give the empty-list text.
            screen = host.Do("type 请输入关键字进行搜索 华南&x", "enter 请输入关键字进行搜索");
            Assert.Contains("无数据", screen);

            host.Do("type 请输入关键字进行搜索 宁波海天", "enter 请输入关键字进行搜索", "tap " + IconfontEnum.Op_Dial);
            screen = host.Do("允许");
            Assert.Contains("139****0005", screen);
            // A call from the customer list shows the number masked on screen but records it in
            // full, with FromSourceType "2"; the keypad's calls in DialTests record "3".
            Assert.Equal(("13900000005", "2"), (TestApp.Server.Data.CallRecords.Last().Destination_Number, TestApp.Server.Data.CallRecords.Last().FromSourceType));
        }

        [Fact]
        public void AddCustomerRefusesMissingFieldsThenShowsTheNewOneAndEditsIt()
        {
            var host = OpenMine("lina", out _);
            // Saving an empty form checks the fields in order: customer name, then contact name,
            // then phone or telephone. Each toast appears only once the field before it has been
            // filled.
            host.Do("tap " + IconfontEnum.Add, "tap 保存");
            Assert.Equal("客户名称不能为空", host.LastEvent("toast"));
            host.Do("type 请输入客户名称 江门新科电子", "tap 保存");
            Assert.Equal("联系人名称不能为空", host.LastEvent("toast"));
            host.Do("type 请输入联系人 彭亮", "tap 保存");
            Assert.Equal("手机号或电话请选填其一", host.LastEvent("toast"));
            // Picking industry index 1 stores IndustryId 502, which the edit form later shows as
            // 制造业.
            var screen = host.Do("type 请输入手机号 13512345678", "pick 请选择行业 1", "tap 保存");
            Assert.Equal("添加成功", host.LastEvent("toast"));
            Assert.Contains("江门新科电子", screen);
            Assert.Equal(502, TestApp.Server.Data.Customers.Last().IndustryId);

            screen = host.Do("tap 江门新科电子", "tap " + IconfontEnum.Edit);
            Assert.Contains("<entry 请输入客户名称: 江门新科电子>", screen);
            Assert.Contains("<picker 请选择行业: 制造业>", screen);
            screen = host.Do("type 请输入客户名称 江门新科电子集团", "tap 保存");
            Assert.Equal("修改成功", host.LastEvent("toast"));
            Assert.Contains("江门新科电子集团", screen);
            // After the edit is saved, the 跟踪 tab is expected to list it.
            Assert.Contains("修改客户资料", host.Do("tap 跟踪"));
        }

        [Fact]
        public void AddCustomerShowsTheServersRefusal()
        {
            var host = OpenMine("lina", out _);
            // The server refuses this name as a duplicate; its message comes back as the toast and
            // the app stays on the add form.
            var screen = host.Do("tap " + IconfontEnum.Add, "type 请输入客户名称 佛山宏图陶瓷", "type 请输入联系人 黄伟", "type 请输入手机号 13700000009", "tap 保存");
            Assert.Equal("客户名称已存在", host.LastEvent("toast"));
            Assert.Contains("== 新增客户 ==", screen);
        }

        [Fact]
        public void CustomerDetailShowsContactsFollowupsAndTracks()
        {
            var host = OpenMine("zhangwei", out _);
            // Loads the next page first; the customer tapped below is looked for on the screen
            // after it.
            host.Do("more");
            var screen = host.Do("tap 华南贸易有限公司");
            Assert.Contains("陈刚", screen);
            Assert.Contains("139****0001", screen);
            Assert.Contains("首次拜访 [初步接洽]", host.Do("tap 跟进记录"));
            Assert.Contains("新建客户", host.Do("tap 跟踪"));
            Assert.Contains("新建客户", host.Do("refresh"));
            Assert.DoesNotContain("<e643>", host.Do("show"));
        }

        [Fact]
        public void ContactsAreAddedEditedAndCalled()
        {
            var host = OpenMine("wangqiang", out _);
            host.Do("tap 温州正泰鞋业", "tap " + IconfontEnum.Add, "type 请输入姓名 钱多多", "tap 保存");
            Assert.Equal("手机号或电话请选填其一", host.LastEvent("toast"));
            var screen = host.Do("type 请输入手机号 13677778888", "tap 保存");
            Assert.Equal("添加成功", host.LastEvent("toast"));
            Assert.Contains("钱多多", screen);

            screen = host.Do("tap 钱多多");
            Assert.Contains("<entry 请输入手机号: 13677778888>", screen);
            screen = host.Do("type 请输入邮箱 qian@example.com", "tap 保存");
            Assert.Equal("修改成功", host.LastEvent("toast"));
            Assert.Contains("qian@example.com", screen);

            // The call starts from an <e610> icon picked through TestApp.Number. The record must
            // carry the id of the customer the contact belongs to, not an id of the contact.
            host.Do("tap " + TestApp.Number(screen, "<e610>", 2));
            Assert.Contains("136****8888", host.Do("允许"));
            Assert.Equal(TestApp.Server.Data.Customers.First(c => c.CustomerCompanyName == "温州正泰鞋业").Id, TestApp.Server.Data.CallRecords.Last().CustomerID);
        }

        [Fact]
        public void SaleChanceIsAddedToTheFollowups()
        {
            var host = OpenMine("wangqiang", out _);
            host.Do("tap 嘉兴丝路纺织", "tap 跟进记录", "tap " + IconfontEnum.Add, "tap 保存");
            Assert.Equal("请输入机会主题", host.LastEvent("toast"));
            host.Do("type 请输入机会主题 秋季订单", "tap 保存");
            Assert.Equal("请选择阶段类型", host.LastEvent("toast"));
            // Picking stage index 2 later shows as 方案报价. The save after the wait does not retype
            // anything, so the subject, stage and content entered before the failed save must
            // still be in the form.
            host.Failing(TestApp.Server.Data.Customers, "pick 请选择阶段类型 2", "type 请输入内容 报价三万", "tap 保存");
            Assert.Equal("网络请求失败，请稍后再试", host.LastEvent("toast"));
            var screen = host.Do("wait 1.1", "tap 保存");
            Assert.Contains("秋季订单 [方案报价]", screen);
            Assert.Contains("报价三万", screen);
        }

        [Fact]
        public void SubordinatesCountsLeadToTheirCustomers()
        {
            var host = TestApp.StartAs("zhangwei", out _);
            host.Do("tap 企业通讯录");
            // The first load of the subordinates' list fails; the refresh that follows must show
            // every user whose ManagerId is 1.
            host.Failing(TestApp.Server.Data.Customers, "tap 下属客户");
            Assert.Equal("网络请求失败，请稍后再试", host.LastEvent("toast"));
            var screen = host.Do("refresh");
            var names = TestApp.Server.Data.Users.Where(u => u.ManagerId == 1).Select(u => u.NickName).ToList();
            Assert.All(names, name => Assert.Contains(name, screen));
            // The last subordinate's customers include 温州正泰鞋业 but not zhangwei's own 华南贸易有限公司.
            screen = host.Do("tap " + names.Last());
            Assert.Contains("== 下属客户 ==", screen);
            Assert.Contains("温州正泰鞋业", screen);
            Assert.DoesNotContain("华南贸易有限公司", screen);
        }
    }
}
