/*
 * Drives the app through its log-in paths against the shared test server: SMS code, company
 * account, a saved session, and sessions ended from elsewhere. Each test starts a fresh host
 * through TestApp and feeds it text actions. It then checks the returned screen listing, the last
 * phone event of a kind, or what SettingsHelper and the server hold afterwards. Several tests make
 * the saved token stale by calling ApiService.Login again for the same user, and then expect the
 * next start or request to send the app back to log-in.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using TelmeVia.Helpers;
using TelmeVia.Host;
using TelmeVia.Services;
using Xunit;

namespace TelmeVia.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// The main page's tab bar line, used as the sign that log-in reached the main page.
        /// </summary>
        const string Tabs = "tabs: 0:联系* | 1:统计 | 2:我的";

        [Fact]
        public void SmsCodeLogInCountsDownAndReachesTheMainPage()
        {
            var host = TestApp.Start(out _);
            var screen = host.Do("type 请输入手机号 13800000003", "tap 获取验证码");
            // Requesting a code turns the button label into a countdown that starts at 60 seconds.
            Assert.Contains("60秒后...", screen);
            // Tapping the countdown is refused: the first line of the reply is the disabled marker
            // rather than a new screen.
            Assert.Equal("(disabled)", host.Do("tap 60秒后...").Split('\n')[0]);
            // The code is read back from the last text the server recorded for this number, as the
            // six characters after the marker phrase.
            var code = TestApp.Server.SentSms.Last(s => s.Phone == "13800000003").Text.Split("验证码为")[1].Substring(0, 6);
            screen = host.Do($"type 请输入验证码 {code}", "tap 登录");
            Assert.Contains(Tabs, screen);
            // The saved personal data belongs to user 3, the user the server links to this phone
            // number.
            Assert.Equal(3, JsonConvert.DeserializeObject<Model.PersonalData>(SettingsHelper.PersonalData).UserId);
        }

        [Fact]
        public void AccountLogInReachesTheThreeTabs()
        {
            var host = TestApp.Start(out var screen);
            Assert.Contains("用账号登录", screen);
            screen = host.Do("tap 用账号登录", "type 请输入公司登录名 xingchen", "type 请输入账号 zhangwei", "type 请输入密码 abc12345", "tap 登录");
            Assert.Contains(Tabs, screen);
        }

        [Theory]
        [InlineData("", "zhangwei", "abc12345", "公司登录名不能为空")]
        [InlineData("xingchen", "", "abc12345", "账号不能为空")]
        [InlineData("xingchen", "zhangwei", "", "密码不能为空")]
        [InlineData("xingchen", "zhangwei", "wrong", "公司登录名、账号或密码错误")]
        public void AccountLogInRefusesMissingOrWrongFields(string company, string account, string password, string toast)
        {
            var host = TestApp.Start(out _);
            // Empty values are typed too, so each case leaves exactly one field blank or wrong.
            // The log-in button still showing proves the page did not move on.
            var screen = host.Do("tap 用账号登录", $"type 请输入公司登录名 {company}", $"type 请输入账号 {account}", $"type 请输入密码 {password}", "tap 登录");
            Assert.Equal(toast, host.LastEvent("toast"));
            Assert.Contains("[登录]", screen);
        }

        [Fact]
        public void SmsCodeRequestNeedsElevenDigits()
        {
            var host = TestApp.Start(out _);
            // A seven-digit number gets the phone-number toast instead of a code request.
            host.Do("type 请输入手机号 1380000", "tap 获取验证码");
            Assert.Equal("请填写正确的手机号码", host.LastEvent("toast"));
        }

        [Fact]
        public async Task SavedSessionStartsOnTheMainPageAndAStaleOneReturnsToLogIn()
        {
            // StartAs saves a session and registers this phone, so the app opens on the main page.
            TestApp.StartAs("zhangwei", out var screen);
            Assert.Contains(Tabs, screen);

            // A second log-in for the same user leaves the token saved on the phone stale, so a
            // fresh start must fall back to log-in.
            await ApiService.Login("xingchen", "zhangwei", "abc12345", "1");
            var host = new AppHost();
            screen = host.Start();
            Assert.Equal("登录状态失效，请重新登录", host.LastEvent("toast"));
            Assert.Contains("用账号登录", screen);
            // The stale token is wiped from the settings, not just ignored.
            Assert.Equal("", SettingsHelper.Token);
        }

        [Fact]
        public async Task ATokenThatExpiresWhileInUseReturnsToLogIn()
        {
            var host = TestApp.StartAs("zhangwei", out _);
            await ApiService.Login("xingchen", "zhangwei", "abc12345", "1");
            // The first server request after the token went stale, opening the task list, is what
            // returns the app to log-in.
            var screen = host.Do("tap 我的任务");
            Assert.Equal("登录状态失效，请重新登录", host.LastEvent("toast"));
            Assert.Contains("用账号登录", screen);
        }

        [Fact]
        public void SavedSessionOfAUserNowOnAnotherDeviceReturnsToLogIn()
        {
            TestApp.StartAs("zhangwei", out _);
            // Changing the device id on the server record makes the saved session belong to
            // another phone. The next start shows the dialog, and confirming it leads to log-in.
            TestApp.Server.Data.Users.First(u => u.UserName == "zhangwei").DeviceId = "another-phone";
            var host = new AppHost();
            var screen = host.Start();
            Assert.Contains("您的账号已在另一台设备登录", screen);
            Assert.Contains("用账号登录", host.Do("确定"));
        }

        [Fact]
        public async Task LogInOnAnotherDeviceLogsThisOneOut()
        {
            var host = TestApp.StartAs("zhangwei", out _);
            // A second SignalR connection plays the other phone: it invokes ClearSession with
            // another device id and user id 1, after which this phone is expected to show the
            // other-device dialog.
            var other = new HubConnection(TestApp.Url);
            var hub = other.CreateHubProxy("AppHub");
            await other.Start();
            await hub.Invoke("ClearSession", "another-phone", 1L);
            other.Stop();
            // The hub message arrives asynchronously, so the test waits before redrawing the
            // screen with show.
            await Task.Delay(500);
            var screen = host.Do("show");
            Assert.Contains("您的账号已在另一台设备登录", screen);
            Assert.Contains("用账号登录", host.Do("确定"));
        }

        [Fact]
        public void ResumeOffersTheNewVersion()
        {
            var host = TestApp.StartAs("zhangwei", out _);
            // Resuming prompts for a new version; confirming it records an open event for the APK
            // path under the server URL.
            var screen = host.Do("resume");
            Assert.Contains("存在新版本是否更新?", screen);
            host.Do("确定");
            Assert.Equal(TestApp.Url + "APK/SalePlus.apk", host.LastEvent("open"));
        }
    }
}
