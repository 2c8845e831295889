/*
 * Exercises the third tab's pages: profile and avatar, personal data and log-out, phone binding,
 * password change, call setting, version update, and the about page. Each test starts as a seeded
 * user, walks the menus with text actions, and checks toasts, screens, the app's saved settings
 * and the server store.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TelmeVia.Helpers;
using TelmeVia.Model;
using TelmeVia.Services;
using Xunit;

namespace TelmeVia.Tests
{
    public class MineTests
    {
        /// <summary>
        /// Deserialized afresh on every read, so each assertion sees the latest JSON the app stored
        /// rather than an earlier snapshot.
        /// </summary>
        static PersonalData Saved => JsonConvert.DeserializeObject<PersonalData>(SettingsHelper.PersonalData);

        [Fact]
        public void ProfileHeaderAndAvatarFromTheAlbum()
        {
            var host = TestApp.StartAs("lina", out _);
            // This profile listing is kept and reused later to find the avatar image's element
            // number.
            var screen = host.Do("tab 2");
            Assert.Contains("李娜", screen);
            Assert.Contains("星辰科技有限公司", screen);
            // The email is typed and saved first, but checked only at the end, after the avatar
            // upload has also rewritten the personal data.
            host.Do("tap 个人资料", "type 请输入邮箱 lina@xingchen.cn", "tap 保存");
            // Tapping the avatar offers a choice. Option 1 asks for storage permission, and
            // allowing it prompts for a picture file path.
            Assert.Contains("[拍照]", host.Do("tap " + TestApp.Number(screen, "[image]")));
            Assert.Contains("允许访问存储?", host.Do("1"));
            Assert.Contains("图片文件路径", host.Do("允许"));
            var photo = Path.GetTempFileName();
            // The file starts with the JPEG start-of-image bytes; the remaining bytes are filler.
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 1, 2, 3 });
            // The upload goes to the address in the settings: a port where nothing listens.
            SettingsHelper.UrlBase = "http://127.0.0.1:1/";
            // The finally block restores the address even if the action throws, so later tests in
            // the shared process still reach the server.
            try
            {
                host.Do(photo);
            }
            finally
            {
                SettingsHelper.UrlBase = TestApp.Url;
            }
            Assert.Equal("网络请求失败，请稍后再试", host.LastEvent("toast"));
            // A failed upload leaves the saved avatar path null.
            Assert.Null(Saved.AvatarPath);
            // The earlier listing still numbers the avatar. This time option 1 leads straight to
            // the path prompt, without asking for permission again.
            Assert.Contains("图片文件路径", host.Do("tap " + TestApp.Number(screen, "[image]"), "1"));
            host.Do(photo);
            var url = Saved.AvatarPath;
            Assert.StartsWith(TestApp.Url + "Avatar/", url);
            // The server keeps uploads keyed by the file name at the end of the URL, and the
            // stored bytes must equal the file's bytes.
            Assert.Equal(File.ReadAllBytes(photo), TestApp.Server.Avatars[url.Split('/').Last()]);
            Assert.Equal("lina@xingchen.cn", Saved.Email);
        }

        [Fact]
        public void PersonalDataIsSavedAndLogOutReturnsToLogIn()
        {
            var host = TestApp.StartAs("wangqiang", out _);
            // Typing nothing after the placeholder clears the nickname field, and the save refuses
            // the empty nickname.
            host.Do("tab 2", "tap 个人资料", "type 请输入昵称 ", "tap 保存");
            Assert.Equal("昵称不能为空", host.LastEvent("toast"));
            // A wait of 1.1 seconds separates the two save taps, as other tests do between
            // repeated taps on the same button.
            var screen = host.Do("wait 1.1", "type 请输入昵称 强哥", "tap 保存");
            Assert.Equal("修改成功", host.LastEvent("toast"));
            Assert.Contains("强哥", screen);
            Assert.Equal("强哥", Saved.NickName);

            // The token is kept before logging out so the server can be asked afterwards whether
            // it still maps to a user.
            var token = SettingsHelper.Token;
            screen = host.Do("tap 个人资料", "tap 退出登录");
            Assert.Contains("用账号登录", screen);
            Assert.Equal("", SettingsHelper.Token);
            // Log-out ends the session on the server, not only in the app's settings.
            Assert.Null(TestApp.Server.UserOf(token));
        }

        [Fact]
        public void PhoneNumberIsBoundBySmsCode()
        {
            var host = TestApp.StartAs("lina", out _);
            // The short number is refused with a toast, and the same page then accepts an
            // eleven-digit number.
            host.Do("tab 2", "tap 账号设置", "tap 号码绑定", "type 请输入手机号 1351234", "tap 获取验证码");
            Assert.Equal("请填写正确的手机号码", host.LastEvent("toast"));
            host.Do("type 请输入手机号 13512340000", "tap 获取验证码");
            // As in the log-in test, the code is cut from the last SMS text recorded for this
            // number.
            var code = TestApp.Server.SentSms.Last(s => s.Phone == "13512340000").Text.Split("验证码为")[1].Substring(0, 6);
            var screen = host.Do("type 请输入验证码 " + code, "tap 确认保存");
            Assert.Equal("绑定成功", host.LastEvent("toast"));
            Assert.Contains("== 账号设置 ==", screen);
            Assert.Contains("13512340000", screen);
            // Binding updates the user's record in the server store.
            Assert.Equal("13512340000", TestApp.Server.Data.Users.First(u => u.UserName == "lina").MobilePhone);
        }

        [Theory]
        [InlineData("wrong123", "abcd1234", "abcd1234", "原密码错误")]
        [InlineData("abc12345", "abcdefgh", "abcdefgh", "密码中必须包含字母、数字，至少8个字符")]
        [InlineData("abc12345", "abcd1234", "abcd12345", "新密码与确认密码不匹配,修改失败")]
        public void PasswordChangeIsRefused(string old, string password, string again, string toast)
        {
            var host = TestApp.StartAs("zhangwei", out _);
            // Each case breaks a different rule: a wrong old password, a new password without
            // digits, or a confirmation that differs.
            host.Do("tab 2", "tap 账号设置", "tap 修改密码", "type 请输入旧密码 " + old, "type 请输入新密码 " + password, "type 请再次输入新密码 " + again, "tap 确认保存");
            Assert.Equal(toast, host.LastEvent("toast"));
            // The server keeps the original password after every refusal.
            Assert.Equal("abc12345", TestApp.Server.Data.Users.First(u => u.UserName == "zhangwei").Password);
        }

        [Fact]
        public async Task PasswordChangeWithAStaleTokenReturnsToLogIn()
        {
            var host = TestApp.StartAs("zhangwei", out _);
            host.Do("tab 2", "tap 账号设置", "tap 修改密码", "type 请输入旧密码 abc12345", "type 请输入新密码 abcd1234", "type 请再次输入新密码 abcd1234");
            // The fields are filled first and the token is made stale just before the save tap, so
            // the stale session is met by the password request itself.
            await ApiService.Login("xingchen", "zhangwei", "abc12345", "1");
            var screen = host.Do("tap 确认保存");
            Assert.Equal("登录状态失效，请重新登录", host.LastEvent("toast"));
            Assert.Contains("用账号登录", screen);
            Assert.Equal("", SettingsHelper.Token);
        }

        [Fact]
        public void PasswordChangeEndsTheSession()
        {
            // The user record is read before starting, so its current password can be typed and
            // the change seen on the same object.
            var user = TestApp.Server.Data.Users.First(u => u.UserName == "wangqiang");
            var host = TestApp.StartAs("wangqiang", out _);
            var screen = host.Do("tab 2", "tap 账号设置", "tap 修改密码", "type 请输入旧密码 " + user.Password, "type 请输入新密码 newpass99", "type 请再次输入新密码 newpass99", "tap 确认保存");
            Assert.Equal("密码修改成功", host.LastEvent("toast"));
            Assert.Equal("newpass99", user.Password);
            // A successful change also ends the session, so the log-in page appears.
            Assert.Contains("用账号登录", screen);
        }

        [Fact]
        public void CallSettingChoosesPersonalPhone()
        {
            var host = TestApp.StartAs("zhangwei", out _);
            var screen = host.Do("tab 2", "tap 通话设置");
            // The selected radio glyph sits at element 5 before the tap and at 7 after it, so the
            // selection moved to the second choice.
            Assert.Contains("5. <e607>", screen);
            screen = host.Do("tap " + Utilities.Enum.IconfontEnum.Radio);
            Assert.Contains("7. <e607>", screen);
            Assert.Contains("== 我的 ==", host.Do("tap 确认保存"));
            Assert.Equal("保存成功", host.LastEvent("toast"));
            // The second choice is stored as "2", the value other tests pass to StartAs.
            Assert.Equal("2", SettingsHelper.CallSetting);
        }

        [Fact]
        public void VersionUpdateFromTheMenuOpensTheApk()
        {
            var host = TestApp.StartAs("zhangwei", out _);
            Assert.Contains("存在新版本是否更新?", host.Do("tab 2", "tap 版本更新"));
            host.Do("确定");
            Assert.Equal(TestApp.Url + "APK/SalePlus.apk", host.LastEvent("open"));
        }

        [Fact]
        public void AboutShowsTheVersionCallsTheHotlineAndOpensTheTerms()
        {
            // StartAs is given call setting "2" for this test.
            var host = TestApp.StartAs("zhangwei", out _, callSetting: "2");
            var screen = host.Do("tab 2", "tap 关于我们");
            Assert.Contains("Version 1.0.0", screen);
            // Tapping the hotline asks for confirmation. Confirming and allowing the permission
            // then record a call event with the number.
            Assert.Contains("确定要拨打", host.Do("tap 4001234567"));
            host.Do("确定", "允许");
            Assert.Equal("4001234567", host.LastEvent("call"));
            Assert.Contains("== 服务协议", host.Do("tap 服务协议 & 隐私政策"));
            // Two back actions leave the terms page and the about page before the online service
            // entry is tapped; that entry shows a web element.
            Assert.Contains("<web ", host.Do("back", "back", "tap 在线客服"));
        }
    }
}
