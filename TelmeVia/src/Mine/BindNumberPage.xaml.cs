/*
 * Builds a phone-binding screen where the user enters a mobile number, requests an SMS code, and
 * confirms with that code. Tapping the code label calls BindNumberSendSmsByApp, and on success it
 * disables the label for a 60-second countdown. The confirm button calls BindNumberVerifyByApp
 * and, on success, writes the number into PersonalData and saves it as JSON in SettingsHelper and
 * in Application properties. It then sends "BindNumber" so AccountSettingPage can refresh its
 * label, and pops. Both requests check for a network first and pass exceptions to
 * CommonHelper.HandleException.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using AiForms.Effects;
using TelmeVia.CustomControl;
using TelmeVia.Effects;
using TelmeVia.Helpers;
using TelmeVia.Model;
using TelmeVia.Utilities.Enum;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelmeVia.Mine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BindNumberPage : CustomContentPage
    {
        /// <summary>
        /// This stays null until the first confirm attempt finishes. After that it holds the time
        /// that attempt ended, and the click handler uses it to ignore taps that come less than a
        /// second later.
        /// </summary>
        DateTime? lastClickTime = null;
        public BindNumberPage() : base("号码绑定")
        {
            var backTapped = new TapGestureRecognizer();
            backTapped.Tapped += async (sender, async) =>
            {
                if (Navigation.NavigationStack.Count > 0
                    && Navigation.NavigationStack.Last().GetType() == typeof(BindNumberPage))
                {
                    await Navigation.PopAsync();
                }
            };
            backView.GestureRecognizers.Add(backTapped);
            
            var rootStack = new StackLayout {BackgroundColor = Color.FromHex("#F0F0F2")};
            
            var tipLabel = new Label
            {
                Text = "该号码用于企业电话的来电接听", TextColor = Color.FromHex("#989898"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(16, 10, 8, 10)
            };
            
            var numberEntry = new Entry {Placeholder = "请输入手机号", ClearButtonVisibility = ClearButtonVisibility.WhileEditing};
            var passwordEntry = new Entry {Placeholder = "请输入验证码", HorizontalOptions = LayoutOptions.FillAndExpand, ClearButtonVisibility = ClearButtonVisibility.WhileEditing};

            var sendLabel = new Label
            {
                Text = "获取验证码",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(5, 5, 5, 5),
                TextColor = Color.FromHex("#0099FF"),
                BackgroundColor = Color.FromHex("#E1E1E1"),
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            var sendSmsTapped = new TapGestureRecognizer();
            sendSmsTapped.Tapped += async (sender, args) =>
            {
                // Only presence and an exact length of 11 characters are checked here, so a
                // 10-character entry is rejected with a toast before any request is sent.
                if (string.IsNullOrEmpty(numberEntry.Text) || numberEntry.Text.Length != 11)
                {
                    CommonHelper.ShortToast("请填写正确的手机号码");
                    return;
                }

                BaseResponseModel<string> responseData = null;
                try
                {
                    if (CommonHelper.CheckHasNetwork())
                    {
                        responseData = await Services.ApiService.BindNumberSendSmsByApp(numberEntry.Text, Token);
                    }
                    else
                    {
                        CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                        return;
                    }
                }
                catch (Exception e)
                {
                    await CommonHelper.HandleException(e);
                    return;
                }
                
                // The server message is toasted whether the request succeeded or failed; only
                // success starts the countdown.
                CommonHelper.ShortToast(responseData.Message);

                if (responseData.IsSuccess)
                {
                    // The sender is sendLabel, since this recognizer is attached only to it.
                    // During the countdown it is disabled and given a fully transparent
                    // background.
                    Label label = (Label) sender;
                    label.IsEnabled = false;
                    label.BackgroundColor = Color.FromHex("#00E1E1E1");
                    
                    var second = 60;
                    label.Text = $"{second}秒后...";
                    
                    // Trace: second starts at 60, and each one-second tick decrements it before
                    // checking. Ticks 1 to 59 show 59 down to 1 and return true to keep the timer
                    // running. Tick 60 reaches 0, restores the original text, padding, colour and
                    // enabled state, and returns false to stop the timer.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        if (--second != 0)
                        {
                            label.Text = $"{second}秒后...";
                            return true;
                        }
                        else
                        {
                            label.IsEnabled = true;
                            label.Text = "获取验证码";
                            label.Padding = new Thickness(5,5,5,5);
                            label.BackgroundColor = Color.FromHex("#E1E1E1");
                            return false;
                        }
                    });
                }
            };
            
            sendLabel.GestureRecognizers.Add(sendSmsTapped);
            
            FormatEntry(numberEntry);
            FormatEntry(passwordEntry);
            
            var confirm = new Button {Text = "确认保存", BackgroundColor = Color.FromHex("#0099FF"), HeightRequest = 40, TextColor = Color.White, Margin = new Thickness(8,20,8,0)};
            Border.SetOn(confirm, true);
            Border.SetRadius(confirm, 5);
            confirm.Clicked += async (sender, args) =>
            {
                // Throttling is measured from the end of the previous attempt. For example, a tap
                // 600 ms after a failed attempt returned is dropped, while a tap at 1200 ms goes
                // ahead.
                if (lastClickTime != null)
                {
                    var s = DateTime.Now.Subtract((DateTime) lastClickTime).TotalMilliseconds;
                    if (s < 1000)
                    {
                        return;
                    }
                }
                
                UserDialogs.Instance.ShowLoading("", MaskType.Black);

                BaseResponseModel<string> responsedata = null;
                try
                {
                    if (CommonHelper.CheckHasNetwork())
                    {
                        responsedata =
                            await Services.ApiService.BindNumberVerifyByApp(numberEntry.Text, passwordEntry.Text, Token);
                    }
                    else
                    {
                        // The loading mask was shown before the request, so every early exit must
                        // hide it and record the time itself.
                        UserDialogs.Instance.HideLoading();
                        lastClickTime = DateTime.Now;
                        CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                        return;
                    }
                }
                catch (Exception e)
                {
                    UserDialogs.Instance.HideLoading();
                    lastClickTime = DateTime.Now;
                    await CommonHelper.HandleException(e);
                    return;
                }
                
                UserDialogs.Instance.HideLoading();
                
                // The failure branches differ only in what they show. A plain ErrorCode shows the
                // server text, and an expired token prompts a new login and clears the session.
                // Messages containing "出现错误" are replaced with a generic busy notice, and any
                // other failure shows the raw message.
                if (!responsedata.IsSuccess)
                {
                    if (responsedata.ErrorCode == ResponseCodeEnum.ErrorCode)
                    {
                        CommonHelper.ShortToast(responsedata.Message);
                        lastClickTime = DateTime.Now;
                    }else if(responsedata.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                    {
                        CommonHelper.ShortToast("登录状态失效，请重新登录");
                        lastClickTime = DateTime.Now;
                        CommonHelper.ClearSessionInfo();
                    }
                    else if(responsedata.Message.Contains("出现错误"))
                    {
                        CommonHelper.ShortToast("系统正忙，请稍后再试");
                        lastClickTime = DateTime.Now;
                    }
                    else
                    {
                        CommonHelper.ShortToast(responsedata.Message);
                        lastClickTime = DateTime.Now;
                    }
                    return;
                }

                if (responsedata.IsSuccess)
                {
                    CommonHelper.ShortToast(responsedata.Message);

                    // The save must happen before MessagingCenter.Send, because
                    // AccountSettingPage's handler rebuilds its data from
                    // SettingsHelper.PersonalData, not from this page.
                    PersonalData.MobilePhone = numberEntry.Text;
                    
                    SettingsHelper.PersonalData = JsonConvert.SerializeObject(PersonalData);
                
                    Application.Current.Properties["personData"] = PersonalData;
                    
                    MessagingCenter.Send(this, "BindNumber");
                    await Navigation.PopAsync();
                }

                // Only the success path reaches this line, since every failure returns earlier, so
                // it timestamps the completed attempt after the pop.
                lastClickTime = DateTime.Now;
            };
            
            var numberStack = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(16, 0, 8, 0)
            };
            numberStack.Children.Add(numberEntry);

            var passwordStack = new StackLayout
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(0, 16, 0, 0),
                Padding = new Thickness(16, 0, 8, 0),
                Orientation = StackOrientation.Horizontal
            };
            
            passwordStack.Children.Add(passwordEntry);
            passwordStack.Children.Add(sendLabel);
            
            rootStack.Children.Add(tipLabel);
            rootStack.Children.Add(numberStack);
            rootStack.Children.Add(passwordStack);
            rootStack.Children.Add(confirm);
            
            Content = rootStack;
            
            InitializeComponent();
        }

        /// <summary>
        /// Shared styling for both entries: the platform underline is removed through
        /// NoUnderlineEffect, the border is switched on, and font size and height are fixed so the
        /// two rows match.
        /// </summary>
        private void FormatEntry(Entry entry)
        {
            entry.Effects.Add(new NoUnderlineEffect());
            entry.FontSize = 18;
            Border.SetOn(entry, true);
            entry.HeightRequest = 50;
        }
    }
}
