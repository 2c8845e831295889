/*
 * Lets the user edit one customer resource and send the changes to the server. The constructor
 * builds a form of entry cells named after the Entry's properties, plus four pickers that are
 * filled later. The first OnAppearing loads customer categories, industry types and provinces in
 * turn and preselects the resource's saved values; choosing a province then loads its cities.
 * Saving copies the picker selections into the same Entry object, posts it, broadcasts a message
 * keyed by isDialed and pops the page. isFirstTime guards the one-time load, and lastClickTime
 * throttles repeated saves.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Collections.Generic;

using TelmeVia.Helpers;
using TelmeVia.Model;
using TelmeVia.Services;
using TelmeVia.Utilities;
using TelmeVia.ViewModel;

using Acr.UserDialogs;
using TelmeVia.CustomControl;
using TelmeVia.Utilities.Enum;

namespace TelmeVia.Customer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerResourceEdit : CustomContentPage
    {
        /// <summary>
        /// True until the first OnAppearing finishes or gives up, so returning to this page from
        /// another does not reload the pickers. Every failure path also clears it, so a failed load
        /// is not retried on later appearances.
        /// </summary>
        bool isFirstTime;
        /// <summary>
        /// Null until a save attempt ends. It is stamped on every outcome except a missing phone A,
        /// and a new save within 1000 ms of it is ignored.
        /// </summary>
        DateTime? lastClickTime;
        /// <summary>
        /// The resource as passed in; only its saved category, industry, province and city ids are
        /// read, to preselect the pickers.
        /// </summary>
        CustomerResourceData customerResourceData;
        bool isDialed;
        CustomerResViewModel customerResViewModel;

        Picker industryCatPicker;
        Picker customerCatPicker;
        Picker provincePicker;
        Picker cityPicker;

        /// <summary>
        /// Edits one resource of a task; isDialed tells which of the task's lists it came from.
        /// </summary>
        public CustomerResourceEdit(CustomerResourceData item, bool isDialed) : base("编辑资源", new Label { Text = "保存" })
        {
            customerResourceData = item;
            this.isDialed = isDialed;
            // The Entry becomes the binding context, so the entry cells edit the very object that
            // Save_Button_Clicked later fills from the pickers and sends.
            customerResViewModel = new CustomerResViewModel(item);
            BindingContext = customerResViewModel.Entry;
            isFirstTime = true;
            customerCatPicker = new Picker { Title = "请选择客户类别", HorizontalOptions = LayoutOptions.FillAndExpand };
            industryCatPicker = new Picker { Title = "请选择行业类别", HorizontalOptions = LayoutOptions.FillAndExpand };
            provincePicker = new Picker { Title = "请选择省份", HorizontalOptions = LayoutOptions.FillAndExpand };
            cityPicker = new Picker { Title = "请选择城市", HorizontalOptions = LayoutOptions.FillAndExpand };
            // Subscribed before any picker is filled, so setting provincePicker.SelectedItem in
            // OnAppearing also triggers the city load.
            provincePicker.SelectedIndexChanged += ProvincePicker_SelectedIndexChanged;
            backView.GestureRecognizers.Add(Tap(Return));
            extraView.GestureRecognizers.Add(Tap(Save_Button_Clicked));
            Content = CombineControlService.GenerateForm(
                CombineControlService.GenerateEntryCell("公司名称", "CompanyName", "请输入公司名称"),
                CombineControlService.GenerateEntryCell("联系人", "ContractName", "请输入联系人"),
                CombineControlService.GenerateEntryCell("电话A", "ContractPhoneA", "请输入电话号码A", item.HasEditPhoneRight),
                CombineControlService.GenerateEntryCell("电话B", "ContractPhoneB", "请输入电话号码B", item.HasEditPhoneRight),
                GeneratePicerCell("客户类别", customerCatPicker),
                GeneratePicerCell("行业类别", industryCatPicker),
                GeneratePicerCell("省份", provincePicker),
                GeneratePicerCell("城市", cityPicker),
                CombineControlService.GenerateEntryCell("地址", "CustomerAddress", "请输入地址"),
                CombineControlService.GenerateEntryCell("备注", "Remark", "请输入备注"));
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            // The three requests run one after another. Any failure hides the loading dialog,
            // clears isFirstTime and returns, which leaves the remaining pickers empty and nothing
            // preselected.
            if (isFirstTime)
            {
                // With no network the pickers stay empty, and because isFirstTime is cleared here
                // they are not loaded on later appearances either.
                if (!CommonHelper.CheckHasNetwork())
                {
                    CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                    isFirstTime = false;
                    return;
                }
                //数据初始化
                UserDialogs.Instance.ShowLoading("", MaskType.Black);
                BaseListResponseModel<DataDictionary> pickerData;
                try
                {
                    pickerData = await ApiService.GetDataDictionary(DataTypeEnum.CustomerCategory, Token);
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.HideLoading();
                    isFirstTime = false;
                    await CommonHelper.HandleException(ex);
                    return;
                }

                if (pickerData.IsSuccess)
                {
                    List<DataDictionary> pickerValues = pickerData.Data;
                    customerCatPicker.ItemsSource = pickerValues;
                    customerCatPicker.ItemDisplayBinding = new Binding("DataName");
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    isFirstTime = false;
                    CommonHelper.ShortToast(pickerData.Message);
                    return;
                }

                BaseListResponseModel<DataDictionary> industryCatPickerData;
                try
                {
                    industryCatPickerData = await ApiService.GetDataDictionary(DataTypeEnum.IndustryType, Token);
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.HideLoading();
                    isFirstTime = false;
                    await CommonHelper.HandleException(ex);
                    return;
                }

                if (industryCatPickerData.IsSuccess)
                {
                    List<DataDictionary> industryCatPickerValues = industryCatPickerData.Data;
                    industryCatPicker.ItemsSource = industryCatPickerValues;
                    industryCatPicker.ItemDisplayBinding = new Binding("DataName");
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    isFirstTime = false;
                    CommonHelper.ShortToast(industryCatPickerData.Message);
                    return;
                }

                BaseListResponseModel<Area> response;
                try
                {
                    response = await ApiService.GetProvincePageList(Token);
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.HideLoading();
                    isFirstTime = false;
                    await CommonHelper.HandleException(ex);
                    return;
                }

                if (response.IsSuccess)
                {
                    provincePicker.ItemsSource = response.Data;
                    provincePicker.ItemDisplayBinding = new Binding("Name");
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    isFirstTime = false;
                    CommonHelper.ShortToast(response.Message);
                    return;
                }

                // Preselection waits until all three lists have loaded. A null id is turned into
                // -1, which matches nothing unless an item has Id -1, so FirstOrDefault yields
                // null and the picker stays unselected. For example, a null ProvinceId gives -1,
                // no match, a null selection and SelectedIndex -1, and the province handler then
                // returns without loading cities.
                customerCatPicker.SelectedItem = pickerData.Data.Where(x => x.Id == (customerResourceData.CustomerCategory.HasValue ? customerResourceData.CustomerCategory.Value : -1)).FirstOrDefault();
                industryCatPicker.SelectedItem = industryCatPickerData.Data.Where(x => x.Id == (customerResourceData.IndustyCategory.HasValue ? customerResourceData.IndustyCategory.Value : -1)).FirstOrDefault();
                // A match raises SelectedIndexChanged, which fetches the cities and picks CityId
                // asynchronously, possibly after the loading dialog below has already been hidden.
                provincePicker.SelectedItem = response.Data.Where(x => x.Id == (customerResourceData.ProvinceId.HasValue ? customerResourceData.ProvinceId.Value : -1)).FirstOrDefault();
                isFirstTime = false;
                UserDialogs.Instance.HideLoading();
            }
            base.OnAppearing();
        }

        /// <summary>
        /// Builds one form row: a vertically centred label followed by the given picker, with the
        /// picker's height fixed at 40. On Android only, the row gets side margins of 16 and 8.
        /// </summary>
        StackLayout GeneratePicerCell(string labelName, View picker)
        {
            StackLayout sl = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
            };
            if (Device.RuntimePlatform == Device.Android)
            {
                sl.Margin = new Thickness(16, 0, 8, 0);
            }
            Label label = new Label()
            {
                Text = labelName,
                VerticalOptions = LayoutOptions.Center,
            };
            picker.HeightRequest = 40;
            sl.Children.Add(label);
            sl.Children.Add(picker);
            return sl;
        }

        /// <summary>
        /// Each province change replaces the whole city list. The city is preselected from the
        /// original resource's CityId, so after the user picks a different province the saved city
        /// is usually not in the new list and the city picker ends up unselected.
        /// </summary>
        async void ProvincePicker_SelectedIndexChanged(object sender, EventArgs args)
        {
            if (!CommonHelper.CheckHasNetwork())
            {
                CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                return;
            }
            // -1 means no province is selected, for example when nothing matched the saved
            // ProvinceId, so no city request is made.
            if (provincePicker.SelectedIndex == -1) return;
            if (provincePicker.SelectedItem != null)
            {
                // Area.Id is widened to long because GetCityPageList takes the province id as a
                // long.
                long provinceId = Convert.ToInt64(((Area)provincePicker.SelectedItem).Id);
                BaseListResponseModel<Area> response;
                try
                {
                    response = await ApiService.GetCityPageList(provinceId, Token);
                }
                catch (Exception ex)
                {
                    await CommonHelper.HandleException(ex);
                    return;
                }

                if (response.IsSuccess)
                {
                    cityPicker.ItemsSource = response.Data;
                    cityPicker.ItemDisplayBinding = new Binding("Name");
                    cityPicker.SelectedItem = response.Data.Where(x => x.Id == (customerResourceData.CityId.HasValue ? customerResourceData.CityId.Value : -1)).FirstOrDefault();
                }
                else
                {
                    CommonHelper.ShortToast(response.Message);
                }
            }
        }

        async void Save_Button_Clicked(object sender, EventArgs args)
        {
            // Throttle: if the last attempt ended at t = 0.5 s, a tap at t = 1.2 s (700 ms later)
            // is dropped, while a tap at t = 1.6 s goes ahead.
            if (lastClickTime.HasValue)
            {
                DateTime now = DateTime.Now;
                TimeSpan timeSpan = now.Subtract(lastClickTime.Value);
                if (timeSpan.TotalMilliseconds < 1000) return;
            }
            CustomerResourceData entry = customerResViewModel.Entry;
            // Phone A is the only field checked. This return does not stamp lastClickTime, so the
            // user can retry at once.
            if (string.IsNullOrEmpty(entry.ContractPhoneA))
            {
                CommonHelper.ShortToast("请填写电话号码A");
                return;
            }
            // A picker with no selection leaves the entry's existing value unchanged, but for the
            // city: with a province chosen it is the chosen city or none, never another
            // province's.
            if (customerCatPicker.SelectedItem != null)
            {
                DataDictionary dataDictionary = (DataDictionary)customerCatPicker.SelectedItem;
                entry.CustomerCategory = Convert.ToInt32(dataDictionary.Id);
            }
            if (industryCatPicker.SelectedItem != null)
            {
                DataDictionary dataDictionary = (DataDictionary)industryCatPicker.SelectedItem;
                entry.IndustyCategory = Convert.ToInt32(dataDictionary.Id);
            }
            if (provincePicker.SelectedItem != null)
            {
                Area area = (Area)provincePicker.SelectedItem;
                entry.ProvinceId = Convert.ToInt64(area.Id);
                entry.CityId = null;
            }
            if (cityPicker.SelectedItem != null)
            {
                Area area = (Area)cityPicker.SelectedItem;
                entry.CityId = Convert.ToInt64(area.Id);
            }

            // The loading dialog appears before the network check, so every path after this point
            // must hide it itself.
            UserDialogs.Instance.ShowLoading("", MaskType.Black);
            BaseResponseModel<string> response;
            try
            {
                if (!CommonHelper.CheckHasNetwork())
                {
                    UserDialogs.Instance.HideLoading();
                    lastClickTime = DateTime.Now;
                    CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                    return;
                }
                response = await ApiService.UpdateCustomerResource(entry, Token);
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                lastClickTime = DateTime.Now;
                await CommonHelper.HandleException(ex);
                return;
            }

            // Every failure branch hides the dialog and stamps lastClickTime before returning. The
            // branches differ only in the toast shown and, for an expired token, in clearing the
            // session info.
            if (!response.IsSuccess)
            {
                if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                {
                    CommonHelper.ShortToast(response.Message);
                    UserDialogs.Instance.HideLoading();
                    lastClickTime = DateTime.Now;
                    return;
                }
                else if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                {
                    CommonHelper.ShortToast("登录状态失效，请重新登录");
                    UserDialogs.Instance.HideLoading();
                    lastClickTime = DateTime.Now;
                    CommonHelper.ClearSessionInfo();
                    return;
                }
                else
                {
                    // A server message containing this error phrase is replaced by a generic
                    // system-busy toast; any other message is shown as it is.
                    if (response.Message.Contains("出现错误"))
                    {
                        CommonHelper.ShortToast("系统正忙，请稍后再试");
                        UserDialogs.Instance.HideLoading();
                        lastClickTime = DateTime.Now;
                        return;
                    }
                    else
                    {
                        CommonHelper.ShortToast(response.Message);
                        UserDialogs.Instance.HideLoading();
                        lastClickTime = DateTime.Now;
                        return;
                    }
                }

            }

            // Only success reaches this point. MessagingCenter.Send runs its subscribers before
            // the page is popped, and the message name tells them whether the resource came from
            // the dialed list.
            if (response.IsSuccess)
            {
                CommonHelper.ShortToast(response.Message);
                MessagingCenter.Send<CustomerResourceEdit>(this, isDialed ? "DialedEdit" : "Edit");
                await Navigation.PopAsync();
            }
            // Also runs after a successful pop, so the dialog is hidden and the throttle stamped
            // on every path that reaches a response.
            UserDialogs.Instance.HideLoading();
            lastClickTime = DateTime.Now;
        }

        /// <summary>
        /// Pops only when a CustomerResourceEdit is on top of the stack, so a back tap arriving
        /// after a successful save has already popped this page does not pop the page beneath it.
        /// </summary>
        async void Return(object sender, EventArgs args)
        {
            if (Navigation.NavigationStack.Count > 0 && Navigation.NavigationStack.Last().GetType() == typeof(CustomerResourceEdit))
            {
                await Navigation.PopAsync();
            }
        }
    }
}
