using System.Linq;
using TelmeVia.Services;
using Xunit;

namespace TelmeVia.Tests
{
    public class LoginTests
    {
        [Fact]
        public void AccountLogInReachesTheThreeTabs()
        {
            var host = TestApp.Start(out var screen);
            Assert.Contains("用账号登录", screen);
            screen = host.Do("tap 用账号登录", "type 请输入公司登录名 xingchen", "type 请输入账号 zhangwei", "type 请输入密码 abc12345", "tap 登录");
            Assert.Contains("tabs: 0:联系* | 1:统计 | 2:我的", screen);
        }

        [Fact]
        public async System.Threading.Tasks.Task ApiLogInAnswersTheUserAndANewerLogInEndsTheOlderToken()
        {
            TestApp.Reset();
            var first = await ApiService.Login("xingchen", "lina", "abc12345", "1");
            Assert.True(first.IsSuccess);
            Assert.Equal("李娜", first.Data.NickName);
            Assert.True((await ApiService.VerifyTokenExperie(first.Data, first.Data.Token)).IsSuccess);

            var second = await ApiService.Login("xingchen", "lina", "abc12345", "1");
            Assert.Equal("99999", (await ApiService.VerifyTokenExperie(first.Data, first.Data.Token)).ErrorCode);
            Assert.True((await ApiService.VerifyTokenExperie(second.Data, second.Data.Token)).IsSuccess);
        }
    }
}
