/*
 * Builds a contact form page that creates a new contact or updates an existing one, chosen by
 * whether the given contact has an Id. The constructor binds the name, mobile, phone, WxNumber,
 * email and QQ cells to the view model's Entry. It also maps a two-item gender picker onto the
 * contact's Sex flag. OnNextButtonClicked validates the entry and checks for a network. It then
 * calls ApiService.CreateLinkMan or UpdateLinkMan, and on success sends a LinkMan message and pops
 * the page.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using TelmeVia.CustomControl;
using TelmeVia.Helpers;
using TelmeVia.Model;
using TelmeVia.Services;
using TelmeVia.ViewModel;
using TelmeVia.Utilities.Enum;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelmeVia.Customer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkManEdit : CustomContentPage
    {
        /// <summary>
        /// Time the last save attempt finished; a save tap less than 1000 ms after it is ignored.
        /// </summary>
        private DateTime? lastClickTime;
        /// <summary>
        /// The contact passed to the constructor; its Id decides between create and update, and the
        /// gender picker writes Sex onto it.
        /// </summary>
        private LinkMan linkMan;
        private LinkManViewModel linkManViewModel;

        /// <summary>
        /// Adds a contact when given one with no Id, else edits the one given.
        /// </summary>
        public LinkManEdit(LinkMan linkMan) : base(linkMan.Id.HasValue ? "编辑联系人" : "新增联系人", new Label { Text = "保存" })
        {
            this.linkMan = linkMan;
            linkManViewModel = new LinkManViewModel(linkMan);
            // Entry cells bind by property name (Name, Mobile, PhoneNumber, WxNumber, Email, QQ)
            // against this entry, which the save handler reads.
            BindingContext = linkManViewModel.Entry;
            backView.GestureRecognizers.Add(Tap(OnBackClicked));
            extraView.GestureRecognizers.Add(Tap(OnNextButtonClicked));
            // Index 1 maps to Sex true and index 0 to false, so a contact whose Sex is true opens
            // with the second item selected.
            var sexPicker = new Picker { ItemsSource = new[] { "女士", "先生" }, SelectedIndex = linkMan.Sex ? 1 : 0, HorizontalOptions = LayoutOptions.FillAndExpand };
            // Gender changes go straight to the linkMan field, the object the constructor
            // received, not through linkManViewModel.Entry.
            sexPicker.SelectedIndexChanged += (sender, args) => linkMan.Sex = sexPicker.SelectedIndex == 1;
            Content = CombineControlService.GenerateForm(
                CombineControlService.GenerateEntryCell("姓名", "Name", "请输入姓名"),
                CombineControlService.GeneratePicerCell("性别", sexPicker),
                CombineControlService.GenerateEntryCell("手机", "Mobile", "请输入手机号"),
                CombineControlService.GenerateEntryCell("电话", "PhoneNumber", "请输入电话"),
                CombineControlService.GenerateEntryCell("微信", "WxNumber", "请输入微信号"),
                CombineControlService.GenerateEntryCell("邮箱", "Email", "请输入邮箱"),
                CombineControlService.GenerateEntryCell("QQ", "QQ", "请输入QQ号"));
            InitializeComponent();
        }

        private async void OnBackClicked(object sender, EventArgs e)
        {
            // Pops only while this page type is on top of the stack, so a late back tap cannot pop
            // a different page.
            if (this.Navigation.NavigationStack.Count!=0 && this.Navigation.NavigationStack.Last().GetType() == typeof(LinkManEdit))
            {
                await Navigation.PopAsync();
            }
        }
        private async void OnNextButtonClicked(object sender, EventArgs args)
        {
            if (lastClickTime.HasValue)
            {
                // Example: a tap 400 ms after the last attempt finished gives 400 < 1000 and is
                // ignored.
                if ((DateTime.Now.Subtract(lastClickTime.Value).TotalMilliseconds < 1000))
                {
                    return;
                }
            }

            LinkMan entry = linkManViewModel.Entry;

            // Validation failures return without setting lastClickTime, so the user can fix the
            // form and save again immediately.
            if (string.IsNullOrEmpty(entry.Name))
            {
                CommonHelper.ShortToast("联系人姓名不能为空");
                return;
            }
        
            // At least one of Mobile and PhoneNumber must be filled; Email, WxNumber and QQ may
            // all stay empty.
            if (string.IsNullOrEmpty(entry.Mobile) && string.IsNullOrEmpty(entry.PhoneNumber))
            {
                CommonHelper.ShortToast("手机号或电话请选填其一");
                return;
            }

            UserDialogs.Instance.ShowLoading("", MaskType.Black);

            try
            {

                BaseResponseModel<string> result;

                // With no network, no request is sent: the mask is hidden and the attempt time
                // recorded before the offline toast.
                if (CommonHelper.CheckHasNetwork())
                {
                    // A contact without an Id is new and is created; one with an Id is sent as an
                    // update.
                    if (!linkMan.Id.HasValue)
                    {
                        result = await ApiService.CreateLinkMan(entry, Token);
                    }
                    else
                    {
                        result = await ApiService.UpdateLinkMan(entry, Token);
                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    lastClickTime = DateTime.Now;
                    CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                    return;
                }

                // Failures are checked in the same order as elsewhere: the general error code,
                // then an expired token, which also clears the session, then a message holding the
                // server's error marker, shown as a busy toast, and otherwise the raw server
                // message.
                if (!result.IsSuccess)
                {
                    if (result.ErrorCode == ResponseCodeEnum.ErrorCode)
                    {
                        CommonHelper.ShortToast(result.Message);
                        UserDialogs.Instance.HideLoading();
                        lastClickTime = DateTime.Now;
                        return;
                    }
                    if (result.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                    {
                        CommonHelper.ShortToast("登录状态失效，请重新登录");
                        UserDialogs.Instance.HideLoading();
                        lastClickTime = DateTime.Now;
                        CommonHelper.ClearSessionInfo();
                        return;
                    }
                    else if (result.Message.Contains("出现错误"))
                    {
                        CommonHelper.ShortToast("系统正忙，请稍后再试");
                        UserDialogs.Instance.HideLoading();
                        lastClickTime = DateTime.Now;
                        return;
                    }

                    CommonHelper.ShortToast(result.Message);
                    UserDialogs.Instance.HideLoading();
                    lastClickTime = DateTime.Now;
                    return;
                }


                if (result.IsSuccess)
                {
                    CommonHelper.ShortToast(result.Message);

                    // Subscribers to the LinkMan message hear that the contact was saved before
                    // this page is popped.
                    MessagingCenter.Send<LinkManEdit>(this, "LinkMan");
                    await Navigation.PopAsync();
                }

                UserDialogs.Instance.HideLoading();
                lastClickTime = DateTime.Now;
            }
            catch (Exception ex)
            {
                // Any exception from the network check, the API call or the pop ends up here, so
                // the mask is hidden and the attempt time recorded before HandleException reports
                // it.
                UserDialogs.Instance.HideLoading();
                lastClickTime = DateTime.Now;
                await CommonHelper.HandleException(ex);
            }

       }
    }
}
