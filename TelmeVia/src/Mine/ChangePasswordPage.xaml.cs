/*
 * Builds a change-password form in code with three masked entries and a save button. The button
 * handler first checks the input locally: the old password is filled, the new password is filled
 * and complex enough, and the confirmation matches. With network available it then sends the old,
 * new and confirmation values plus Token to ApiService.UpdatePassWord behind a loading indicator
 * and maps the response to a toast. A successful change, or a token-expired response, clears the
 * session through CommonHelper.ClearSessionInfo. The lastClickTime field persists across clicks
 * and drops presses made within one second of the last request stamp.
 */
using TelmeVia.ViewModel;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TelmeVia.Helpers;
using Acr.UserDialogs;

using TelmeVia.Converter;

using TelmeVia.Services;
using TelmeVia.Model;
using TelmeVia.CustomControl;
using Newtonsoft.Json;
using TelmeVia.Effects;
using TelmeVia.Utilities.Enum;

using AiForms.Effects;

namespace TelmeVia.Mine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPage : CustomContentPage
    {
        /// <summary>
        /// Null until the first request; after that it holds the time of the latest request start
        /// or finish, which the one-second throttle in the save handler reads.
        /// </summary>
        private DateTime? lastClickTime;

        public ChangePasswordPage() : base("修改密码")
        {
            #region 顶部返回按钮

            TapGestureRecognizer customerTapGesture = new TapGestureRecognizer();
            customerTapGesture.Tapped += async (sender, async) =>
            {
                if (Navigation.NavigationStack.Count > 0)
                {
                    Page page = Navigation.NavigationStack.Last();
                    // Pops only when this page is on top of the stack; otherwise the tap does
                    // nothing.
                    if (page.GetType() == typeof(ChangePasswordPage))
                    {
                        await Navigation.PopAsync();
                        return;
                    }
                }
            };

            //绑定事件
            backView.GestureRecognizers.Add(customerTapGesture);

            #endregion

            #region 修改密码视图

            Entry oldPassword = new Entry { IsPassword = true, Placeholder = "请输入旧密码",FontSize=14,Margin=new Thickness(8,0,0,0),HeightRequest=ViewSizeEnum.EntryHeightRequest,ClearButtonVisibility=ClearButtonVisibility.Never };
            oldPassword.Effects.Add(new NoUnderlineEffect());

            Entry newPassword = new Entry { IsPassword = true, Placeholder = "请输入新密码",FontSize=14,Margin=new Thickness(8,0,0,0),HeightRequest=ViewSizeEnum.EntryHeightRequest,ClearButtonVisibility=ClearButtonVisibility.Never };
            newPassword.Effects.Add(new NoUnderlineEffect());
            Entry newVerifyPassword = new Entry { IsPassword = true, Placeholder = "请再次输入新密码",FontSize=14,Margin=new Thickness(8,0,0,0),HeightRequest=ViewSizeEnum.EntryHeightRequest,ClearButtonVisibility=ClearButtonVisibility.Never };
            newVerifyPassword.Effects.Add(new NoUnderlineEffect());

            Border.SetOn(oldPassword, true);
            Border.SetWidth(oldPassword, 0);

            Border.SetOn(newPassword, true);
            Border.SetWidth(newPassword, 0);

            Border.SetOn(newVerifyPassword, true);
            Border.SetWidth(newVerifyPassword, 0);

            #region 在数据应用后添加按钮
            Button loginButton = new Button
            {
                Text = "确认保存",
                BackgroundColor = Color.FromHex("#0099FF"),
                HeightRequest = 40,
                TextColor = Color.White,
                Margin=new Thickness(8,20,8,0)
            };

            Border.SetOn(loginButton, true);
            Border.SetRadius(loginButton, 5);
            loginButton.Clicked += async (object sender, EventArgs args) =>
            {
                 string oldPasswordText=oldPassword.Text;
                 string newPasswordText=newPassword.Text;
                 string newVerifyPasswordText=newVerifyPassword.Text;

                //快速点击控制
                if(lastClickTime!=null)
                {
                    // lastClickTime is set when a request starts and again when it ends, so
                    // failed input checks are never throttled.
                    if(DateTime.Now.Subtract(lastClickTime.Value).TotalMilliseconds<1000)
                    {
                        // For example, a click 600 ms after the last stamp ends here with no
                        // toast, while one 1000 ms or more after it goes on to the checks.
                        return;
                    }
                }


                // The checks run in this order and stop at the first failure, so only one toast is
                // shown per click.
                if(string.IsNullOrEmpty(oldPasswordText))
                {
                    CommonHelper.ShortToast("请输入旧密码");
                    return;
                }

                if(string.IsNullOrEmpty(newPasswordText))
                {
                    CommonHelper.ShortToast("请输入新密码");
                    return;
                }

                  //密码复杂度
                if(!(System.Text.RegularExpressions.Regex.IsMatch(newPasswordText, "(?=.*[0-9])(?=.*[a-zA-Z]).{8,30}")))
                {
                    // The pattern has two lookaheads, one for a digit and one for an ASCII letter,
                    // followed by eight or more characters. For example, "abc12345" matches, while
                    // "abcdefgh" has no digit and lands here.
                    CommonHelper.ShortToast("密码中必须包含字母、数字，至少8个字符");
                    return;

                }

                // Uses ordinal string equality, so case and spacing must match. A null
                // confirmation never equals the new password, which is non-empty at this point.
                if(newPasswordText!=newVerifyPasswordText)
                {
                    CommonHelper.ShortToast("新密码与确认密码不匹配,修改失败");
                    return;
                }

                // Stamped before the await, so further clicks within one second of the request
                // starting are dropped.
                lastClickTime = DateTime.Now;
                // Every exit below (no network, any response, or an exception) hides this
                // indicator before the handler returns.
                UserDialogs.Instance.ShowLoading("",MaskType.None);

                try {
                    BaseResponseModel<string> result = null;
                    if (CommonHelper.CheckHasNetwork())
                    {
                        // result is left null only on the no-network branch, and that branch
                        // returns before result is read.
                        result =await ApiService.UpdatePassWord(oldPasswordText,newPasswordText, newVerifyPasswordText, Token);
                    }
                    else
                    {

                        UserDialogs.Instance.HideLoading();
                        lastClickTime=DateTime.Now;
                        CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                        return;
                    }

                    UserDialogs.Instance.HideLoading();
                    if(!result.IsSuccess)
                    {
                        // "2000" shows the server's message, and "99999" shows a fixed re-login
                        // message and clears the session.
                        if(result.ErrorCode==ResponseCodeEnum.ErrorCode)
                        {
                            CommonHelper.ShortToast(result.Message);
                            lastClickTime=DateTime.Now;
                            return;
                        }
                        else if(result.ErrorCode==ResponseCodeEnum.TokenExpeiredCode)
                        {
                            CommonHelper.ShortToast("登录状态失效，请重新登录");
                            lastClickTime=DateTime.Now;
                            CommonHelper.ClearSessionInfo();
                            return;
                        }
                        else if (result.Message.Contains("出现错误"))
                        {
                            // A server message containing the marker text is replaced by a generic
                            // busy message instead of being shown as it is.
                            CommonHelper.ShortToast("系统正忙，请稍后再试");
                            lastClickTime=DateTime.Now;
                            return;
                        }
                        else
                        {
                            CommonHelper.ShortToast(result.Message);
                            lastClickTime=DateTime.Now;
                            return;
                        }

                        
                    }
                    else
                    {
                        // On success the server's message is shown and the session info is
                        // cleared, the same as for an expired token, and the throttle window
                        // restarts.
                        if(result.IsSuccess)
                        {
                            CommonHelper.ShortToast(result.Message);
                            CommonHelper.ClearSessionInfo();
                        }
                        lastClickTime=DateTime.Now;
                    }

                }catch (Exception e){
                    // Any exception from the request or from reading the response hides the
                    // indicator, restarts the one-second window and is passed to
                    // CommonHelper.HandleException.
                    UserDialogs.Instance.HideLoading();
                    lastClickTime=DateTime.Now;
                    await CommonHelper.HandleException(e);
                    return;
                }
                

            };
            #endregion

            // The wrapper ContentPage only assembles the layout. Its Content is moved onto this
            // page below, and splitters from CombineControlService separate the three fields and
            // the button.
            ContentPage wrapper = new ContentPage
            {
                Title=Title,
                Content = new ScrollView
                {
                    Content = new StackLayout
                    {
                        Children = {
                                        oldPassword,
                                        CombineControlService.GenerateSplitor("horizontal"),
                                        newPassword,
                                        CombineControlService.GenerateSplitor("horizontal"),
                                        newVerifyPassword ,
                                         CombineControlService.GenerateSplitor("horizontal"),
                                        loginButton
                                    },
                        Spacing = 0
                    }
                }
            };

            #endregion
            Content = wrapper.Content;

            InitializeComponent();
        }
    
    }
}
