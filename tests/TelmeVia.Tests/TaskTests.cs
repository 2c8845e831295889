/*
 * Covers the task list and one task's resource pages: counts, tabs, filters, status buttons,
 * editing and both ways of calling. OpenTask logs in with a chosen call setting and opens task 701
 * by its title. Resources re-reads that task's resources from the server store on every access, so
 * expected counts follow the app's latest changes. Only narrows the undialled tab to one company
 * through the search panel, and the status, edit and call tests use it before tapping a row's
 * buttons.
 */
using System;
using System.Linq;
using TelmeVia.Host;
using TelmeVia.Server;
using TelmeVia.Utilities.Enum;
using Xunit;

namespace TelmeVia.Tests
{
    public class TaskTests
    {
        static Resource[] Resources => TestApp.Server.Data.Tasks.First(t => t.Id == 701).Resources.ToArray();

        static AppHost OpenTask(out string screen, string callSetting = "1")
        {
            // The call setting is passed on so a test can choose how the call button dials.
            var host = TestApp.StartAs("zhangwei", out _, callSetting);
            screen = host.Do("tap 我的任务", "tap 12月电话回访");
            return host;
        }

        /// <summary>
        /// Searches the not-dialled resources for one company, so its row is the only one.
        /// </summary>
        static string Only(AppHost host, string company) =>
            host.Do("tap " + IconfontEnum.Search, "type 请输入关键字 " + company, "tap 搜索");

        [Fact]
        public void MyTasksShowTheirCountsAndSearch()
        {
            var host = TestApp.StartAs("zhangwei", out _);
            var screen = host.Do("tap 我的任务");
            Assert.Contains("<list 2 rows>", screen);
            // The valid-count figure at element 13 must equal task 701's resources with tag 1.
            Assert.Contains($"有效:\n    13. {Resources.Count(r => r.Tags == 1)}", screen);
            screen = host.Do("type 请输入关键字进行搜索 回访", "enter 请输入关键字进行搜索");
            Assert.Contains("<list 1 rows>", screen);
            Assert.DoesNotContain("新客户开发", screen);
            Assert.Contains("<list 1 rows>", host.Do("refresh"));
            // Typing nothing after the placeholder clears the keyword, and a refresh then lists
            // both tasks again.
            Assert.Contains("<list 2 rows>", host.Do("type 请输入关键字进行搜索 ", "refresh"));
        }

        [Fact]
        public void ResourcesComeInTwoTabsThatPageAndRefresh()
        {
            var host = OpenTask(out var screen);
            var undialed = Resources.Count(r => r.LastDialedTime == null);
            Assert.Contains($"未拨资源({undialed})", screen);
            // The first page shows 12 rows, and more loads the rest of the undialled resources.
            Assert.Contains("<list 12 rows>", screen);
            Assert.Contains($"<list {undialed} rows>", host.Do("more"));
            // A refresh returns to the first page of 12 rows.
            Assert.Contains("<list 12 rows>", host.Do("refresh"));
            screen = host.Do("tap 已拨资源");
            Assert.Contains($"已拨资源({Resources.Length - undialed})", screen);
            // The dialled tab shows the last dial time in place of the assignment time.
            Assert.Contains("上次拨打", screen);
            Assert.DoesNotContain("分配时间", screen);
        }

        [Fact]
        public void FilterNarrowsByProvinceCityDateAndStatusThenResets()
        {
            var host = OpenTask(out _);
            host.Do("tap " + IconfontEnum.Search);
            // The province picker's first load meets a broken list and shows the failure toast;
            // the next pick loads normally.
            host.Failing(TestApp.Server.Data.Provinces, "pick 省份 0");
            Assert.Equal("网络请求失败，请稍后再试", host.LastEvent("toast"));
            // Province 1 and its first city are picked, then a date five days back in the date
            // picker at element 6.
            var screen = host.Do("pick 省份 1", "pick 城市 0", $"pick 6 {DateTime.Today.AddDays(-5):yyyy-MM-dd}");
            // The third checkbox is toggled, which the expected count below matches by leaving out
            // tag 1.
            screen = host.Do("toggle " + TestApp.Number(screen, "[x]", 2), "tap 搜索");
            // The expected count applies every filter: undialled, the picked city, tags other than
            // 1, and submitted on or after the picked date.
            var expected = Resources.Count(r => r.LastDialedTime == null && r.CityId == 330100 && r.Tags != 1 && r.SubTime >= DateTime.Today.AddDays(-5));
            Assert.Contains($"<list {expected} rows>", screen);
            Assert.DoesNotContain("广东省", screen);

            screen = host.Do("tap " + IconfontEnum.Search, "tap 重置");
            Assert.Contains("<picker 省份: >", screen);
            Assert.Contains("<date 请选择日期>", screen);
            // After the reset, searching lists every undialled resource again.
            Assert.Contains($"未拨资源({Resources.Count(r => r.LastDialedTime == null)})", host.Do("tap 搜索"));
        }

        [Fact]
        public void StatusButtonsMarkAResourceAndRefuseItsOwnStatus()
        {
            var host = OpenTask(out _);
            Only(host, "宁波港城物流");
            // Setting the status the resource already has is refused with a toast.
            host.Do("tap 设待定");
            Assert.Equal("当前资源的状态已为待定", host.LastEvent("toast"));
            // Status taps are spaced 1.1 seconds apart, and a change asks for confirmation first.
            Assert.Contains("确定要将当前资源的状态设置为有效吗?", host.Do("wait 1.1", "tap 设有效"));
            Assert.Contains("有效", host.Do("确定"));
            Assert.Equal(1, Resources.First(r => r.CompanyName == "宁波港城物流").Tags);
            host.Do("wait 1.1", "tap 设无效");
            // After becoming tag 1, the resource refuses a change to invalid.
            Assert.Equal("当前资源的状态已为有效，无法更改", host.LastEvent("toast"));

            Only(host, "广州百川化工");
            host.Do("wait 1.1", "tap 设无效", "确定");
            // Another resource can become tag 2, and repeating that status is then refused.
            Assert.Equal(2, Resources.First(r => r.CompanyName == "广州百川化工").Tags);
            host.Do("wait 1.1", "tap 设无效");
            Assert.Equal("当前资源的状态已为无效", host.LastEvent("toast"));
        }

        [Fact]
        public void ResourceEditNeedsPhoneAAndCitiesFollowTheProvince()
        {
            var host = OpenTask(out _);
            Only(host, "宁波东方汽配");
            var screen = host.Do("tap 宁波东方汽配");
            // The edit page opens on the stored province and offers that province's cities.
            Assert.Contains("<picker 请选择省份: 广东省>", screen);
            Assert.Contains("(广州市 | 深圳市)", screen);
            screen = host.Do("pick 请选择省份 1");
            // Picking another province swaps the city choices.
            Assert.Contains("(杭州市 | 宁波市)", screen);
            // Phone A is required, so an empty value is refused with a toast.
            host.Do("type 请输入电话号码A ", "tap 保存");
            Assert.Equal("请填写电话号码A", host.LastEvent("toast"));
            host.Do("type 请输入电话号码A 057488886666", "type 请输入备注 下周回访", "tap 保存");
            Assert.Equal("保存成功", host.LastEvent("toast"));
            var saved = Resources.First(r => r.CompanyName == "宁波东方汽配");
            // The city stays null because the province changed and no new city was picked; 330000
            // is the id of the province picked above.
            Assert.Equal((330000L, (long?)null, "057488886666", "下周回访"), (saved.ProvinceId.Value, saved.CityId, saved.ContractPhoneA, saved.Remark));
        }

        [Fact]
        public void CallingAResourceGoesThroughTheCallCentreAndMovesItToDialled()
        {
            var host = OpenTask(out _);
            Only(host, "广州优品家具");
            host.Do("tap 打电话");
            // With call setting 1, allowing the permission shows the masked number. The resource
            // gains a dial time and the server a record with source type 1.
            var screen = host.Do("允许");
            Assert.Contains("136****0005", screen);
            Assert.NotNull(Resources.First(r => r.CompanyName == "广州优品家具").LastDialedTime);
            Assert.Equal(("13600000005", "1"), (TestApp.Server.Data.CallRecords.Last().Destination_Number, TestApp.Server.Data.CallRecords.Last().FromSourceType));
        }

        [Fact]
        public void CallingAResourceDirectlyDialsItsNumber()
        {
            // With call setting 2, the call button asks to dial the full number, and allowing it
            // records a call event on the phone.
            var host = OpenTask(out _, callSetting: "2");
            Only(host, "深圳锐达电子");
            Assert.Contains("确定要拨打:13600000002吗?", host.Do("tap 打电话"));
            host.Do("确定", "允许");
            Assert.Equal("13600000002", host.LastEvent("call"));
        }
    }
}
