/*
 * Builds a form page that collects a title, a stage and content for a customer follow-up and
 * submits it to the server as a sale chance. The constructor binds the entry cells to the view
 * model's Entry and wires the header's back and save views. OnAppearing fills the stage picker
 * from a data dictionary once. OnNextButtonClicked validates the entry, sends it through
 * ApiService.CreateSaleChance, and on success broadcasts a FollowupEdit message and pops the page.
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
    public partial class FollowupEdit : CustomContentPage
    {
        /// <summary>
        /// Stays true until the stage dictionary loads, so a failed load is retried the next time
        /// the page appears.
        /// </summary>
        private bool isFirstTime;
        /// <summary>
        /// Time the last save attempt finished; a save tap less than 1000 ms after it is ignored.
        /// </summary>
        private DateTime? lastClickTime;
        private FollowupViewModel followupViewModel;
        private Picker picker;

        /// <summary>
        /// Adds a sale chance (a follow-up with its stage) to the customer the follow-up names.
        /// </summary>
        public FollowupEdit(CustomerFollowup customerFollowup) : base("新增销售机会", new Label { Text = "保存" })
        {
            followupViewModel = new FollowupViewModel(customerFollowup);
            // The cell binding paths Title and FollowupContent resolve against this entry, which
            // OnNextButtonClicked later reads and submits.
            BindingContext = followupViewModel.Entry;
            isFirstTime = true;
            picker = new Picker { Title = "请选择阶段类型", HorizontalOptions = LayoutOptions.FillAndExpand };
            backView.GestureRecognizers.Add(Tap(OnBackClicked));
            extraView.GestureRecognizers.Add(Tap(OnNextButtonClicked));
            Content = CombineControlService.GenerateForm(
                CombineControlService.GenerateEntryCell("机会主题", "Title", "请输入机会主题"),
                CombineControlService.GeneratePicerCell("阶段", picker),
                CombineControlService.GenerateEntryCell("内容", "FollowupContent", "请输入内容"));
            InitializeComponent();
        }
        protected override async void OnAppearing()
        {
            if (isFirstTime)
            {
                BaseListResponseModel<DataDictionary> typeDict;
                try
                {
                    // Loads the Phase entries for the stage picker; each item shows its DataName,
                    // and the Id of the chosen item becomes the follow-up type.
                    typeDict = await ApiService.GetDataDictionary(DataTypeEnum.Phase, Token);
                }
                catch (Exception ex)
                {
                    await CommonHelper.HandleException(ex);
                    // Returning here leaves isFirstTime true and also skips base.OnAppearing for
                    // this appearance.
                    return;
                }
                picker.ItemsSource = typeDict.Data;
                picker.ItemDisplayBinding = new Binding("DataName");

                isFirstTime = false;
            }
            base.OnAppearing();
        }
        private async void OnBackClicked(object sender, EventArgs e)
        {
            // Pops only while this page type is on top of the navigation stack, so a late back tap
            // does not pop some other page.
            if (Navigation.NavigationStack.Count != 0 && this.Navigation.NavigationStack.Last().GetType() == typeof(FollowupEdit))
            {
                await Navigation.PopAsync();
            }
        }
        private async void OnNextButtonClicked(object sender, EventArgs args)
        {
            if (lastClickTime.HasValue)
            {
                // Example: if the last attempt ended at 10.0 s and this tap comes at 10.6 s, 600 <
                // 1000 and the tap is dropped.
                if ((DateTime.Now.Subtract(lastClickTime.Value).TotalMilliseconds < 1000))
                {
                    return;
                }
            }

            CustomerFollowup entry = followupViewModel.Entry;

            // Validation failures return without setting lastClickTime, so the user can correct
            // the form and save again at once.
            if (string.IsNullOrEmpty(entry.Title))
            {
                CommonHelper.ShortToast("请输入机会主题");
                return;
            }
            
            if (picker.SelectedItem!=null)
            {
                 var dict = (DataDictionary)picker.SelectedItem;
               // The dictionary Id of the selected stage is converted to an int and stored as the
               // follow-up type.
               entry.FollowupType = Convert.ToInt32(dict.Id);
            }
            else
            {
                CommonHelper.ShortToast("请选择阶段类型");
                return;
            }
            // Every path below hides this loading mask, either after an error toast or after the
            // page has been popped.
            UserDialogs.Instance.ShowLoading("", MaskType.Black);

            BaseResponseModel<string> result;
            try
            {
                result = await ApiService.CreateSaleChance(entry, Token);
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                lastClickTime = DateTime.Now;
                await CommonHelper.HandleException(ex);
                return;
            }

            // Failures are checked in order: a general error code shows the server message, an
            // expired token also clears the session, a message containing the server's error
            // marker is replaced by a generic busy toast, and any other failure shows the server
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

                // Subscribers to the FollowupEdit message hear that a sale chance was added before
                // this page is removed.
                MessagingCenter.Send<FollowupEdit>(this, "FollowupEdit");
                await Navigation.PopAsync();
            }

            UserDialogs.Instance.HideLoading();
            lastClickTime = DateTime.Now;
        }
    }
}
