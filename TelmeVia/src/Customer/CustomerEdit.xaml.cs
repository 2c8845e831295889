/*
 * Builds a page that creates a new customer or edits an existing one. The constructor binds a
 * CustomerViewModel entry and lays out six text cells and three pickers. OnAppearing then runs
 * once per page instance: it fills two pickers from the dictionary API and the third from a fixed
 * list. For an existing customer it also fetches the record, rebinds the form and preselects each
 * picker by its stored id. Save_OnClicked copies the picked ids into the bound entry, checks
 * required fields, calls the create or update API, announces the result through MessagingCenter
 * and pops the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using TelmeVia.Helpers;
using TelmeVia.Services;
using TelmeVia.Model;
using TelmeVia.ViewModel;
using TelmeVia.CustomControl;
using TelmeVia.Utilities.Enum;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelmeVia.Customer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerEdit : CustomContentPage
    {
        /// <summary>
        /// End time of the last save attempt that reached the network step. Save_OnClicked ignores
        /// taps that come less than 1000 ms after it; null means no attempt has finished yet.
        /// </summary>
        private DateTime? lastClickTime;

        /// <summary>
        /// The customer passed in, replaced by the server copy once an existing customer is loaded.
        /// Whether Id has a value decides between the add and edit paths here and in the base
        /// title.
        /// </summary>
        private CustomerData CustomerData;
        /// <summary>
        /// Holds the entry object the form binds to; Save_OnClicked reads and changes that same
        /// Entry.
        /// </summary>
        private CustomerViewModel customerViewModel;
        /// <summary>
        /// Guards the loading in OnAppearing so it runs only on the first appearance. It is cleared
        /// on every exit path, failures included, so a failed load is not retried when the page
        /// reappears.
        /// </summary>
        private bool isFirstTime;
        /// <summary>
        /// Picker filled from the CustomerInforSource dictionary; its selection is written to
        /// ResourceFromId.
        /// </summary>
        private Picker picker;
        
        /// <summary>
        /// Picker filled from the IndustryType dictionary; its selection is written to IndustryId.
        /// </summary>
        private Picker IndustryPicker;
        /// <summary>
        /// Picker filled from the fixed tagsData list in OnAppearing; its selection is written to
        /// Tags.
        /// </summary>
        private Picker tagsPicker;

        /// <summary>
        /// Adds a customer when given a new CustomerData (no Id), else edits the one given.
        /// </summary>
        public CustomerEdit(CustomerData customerData) : base(customerData.Id.HasValue ? "编辑客户" : "新增客户", new Label { Text = "保存" })
        {
            CustomerData = customerData;
            customerViewModel = new CustomerViewModel(customerData);
            // The binding context is set before the form is built, so the entry cells created
            // below bind to this entry. Each cell's second argument names the property it edits,
            // such as CustomerCompanyName, which Save_OnClicked later checks.
            BindingContext = customerViewModel.Entry;
            isFirstTime = true;
            picker = new Picker { Title = "请选择客户来源", HorizontalOptions = LayoutOptions.FillAndExpand };
            IndustryPicker = new Picker { Title = "请选择行业", HorizontalOptions = LayoutOptions.FillAndExpand };
            tagsPicker = new Picker { Title = "请选择客户状态", HorizontalOptions = LayoutOptions.FillAndExpand };
            // backView and extraView come from the CustomContentPage header: the back view pops
            // the page and the extra view, labelled by the Label passed to the base constructor,
            // saves.
            backView.GestureRecognizers.Add(Tap(BackClicked));
            extraView.GestureRecognizers.Add(Tap(Save_OnClicked));
            Content = CombineControlService.GenerateForm(
                CombineControlService.GenerateEntryCell("客户名称", "CustomerCompanyName", "请输入客户名称"),
                CombineControlService.GenerateEntryCell("联系人", "LinkManName", "请输入联系人"),
                CombineControlService.GenerateEntryCell("手机", "ConMobile", "请输入手机号"),
                CombineControlService.GenerateEntryCell("电话", "ConPhoneNumber", "请输入电话"),
                CombineControlService.GenerateEntryCell("微信", "ConWxNumber", "请输入微信号"),
                CombineControlService.GenerateEntryCell("地址", "Address", "请输入地址"),
                GeneratePicerCell("客户来源", picker),
                GeneratePicerCell("行业", IndustryPicker),
                GeneratePicerCell("客户状态", tagsPicker));
            InitializeComponent();
        }
        
        
    

        protected override async void OnAppearing()
        {
            if (isFirstTime)
            {
                  // Unlike the other two pickers, customer status is not fetched: these four ids
                  // (1–4) are what Save_OnClicked stores in Tags and what the edit path matches
                  // against.
                  var tagsData = new List<DataDictionary>()
                {
                    new DataDictionary(){Id=1,DataName="潜在"},
                    new DataDictionary(){Id=2,DataName="签约"},
                    new DataDictionary(){Id=3,DataName="重复购买"},
                    new DataDictionary(){Id=4,DataName="失效"},
                };
                  
                // The edit path shows a loading mask and has to hide it on every exit. The add
                // path shows no mask, so its early returns only clear isFirstTime.
                if (CustomerData.Id.HasValue)
                {
                    UserDialogs.Instance.ShowLoading("", MaskType.Black);
                    if (!CommonHelper.CheckHasNetwork())
                    {
                        CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        return;
                    }
                    try

                    {
                        // Each dictionary is loaded one after the other, and a failed response
                        // stops the whole load. The pickers must have ItemsSource set before the
                        // selection step below casts and searches it.
                        var pickerData = await  ApiService.GetDataDictionary(DataTypeEnum.CustomerInforSource,Token);
                       
                        if (pickerData.IsSuccess)
                        {
                            var pickerValues  = pickerData.Data;
                            picker.ItemsSource = pickerValues;
                            picker.ItemDisplayBinding = new Binding("DataName");
                            
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            isFirstTime = false;
                            CommonHelper.ShortToast(pickerData.Message);
                            return;
                        }

                        var industryData = await  ApiService.GetDataDictionary(DataTypeEnum.IndustryType,Token);
                        if (industryData.IsSuccess)
                        {
                            var IndustryPickerValues  = industryData.Data;
                            IndustryPicker.ItemsSource = IndustryPickerValues;
                            IndustryPicker.ItemDisplayBinding = new Binding("DataName");
                            
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            isFirstTime = false;
                            CommonHelper.ShortToast(industryData.Message);
                            return;
                        }
                        tagsPicker.ItemsSource= tagsData;
                        tagsPicker.ItemDisplayBinding = new Binding("DataName");
                    }
                    catch (Exception e)
                    {
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        await CommonHelper.HandleException(e);
                        return;
                    }

                    // The customer is fetched only after both dictionaries have loaded, so the
                    // preselection step always has a populated ItemsSource. Network is checked
                    // again because the earlier calls took time.
                    BaseResponseModel<CustomerData> response = null;
                    try
                    {
                        if (CommonHelper.CheckHasNetwork())
                        {
                            response = await ApiService.GetCustomer(CustomerData.Id.Value,Token);
                        }
                        else
                        {
                            
                            UserDialogs.Instance.HideLoading();
                            isFirstTime = false;
                            CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        await CommonHelper.HandleException(e);
                        return;
                    }

                    // Failures are sorted as follows. ErrorCode shows the server message.
                    // TokenExpeiredCode shows a re-login toast, clears the session and returns at
                    // once. A message containing the error phrase gets a generic busy toast.
                    // Anything else shows the server message.
                    if (!response.IsSuccess)
                    {
                        if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                        {
                            CommonHelper.ShortToast(response.Message);
                        }
                        else if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                        {
                            CommonHelper.ShortToast("登录状态失效，请重新登录");
                            UserDialogs.Instance.HideLoading();
                            CommonHelper.ClearSessionInfo();
                            isFirstTime = false;
                            return;
                            
                        }//系统错误
                        else if (response.Message.Contains("出现错误"))
                        {
                            CommonHelper.ShortToast("系统正忙，请稍后再试");
                        }
                         else 
                        {
                            CommonHelper.ShortToast(response.Message);
                        }
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        return;
                    }

                    // The fetched record replaces the local copy and the entry, and the
                    // BindingContext is reassigned so the text cells show the server values rather
                    // than the ones passed in.
                    CustomerData = response.Data;
                    customerViewModel.Entry = CustomerData;
                    BindingContext = customerViewModel.Entry;
                   
                    // When the stored id is null, -1 is compared instead, so FirstOrDefault
                    // returns null (no selection) unless an item has Id -1. For example,
                    // IndustryId 7 selects the industry item with Id 7; if none matches, the
                    // picker stays empty.
                    picker.SelectedItem = picker.ItemsSource.Cast<DataDictionary>().Where(x => x.Id ==  (customerViewModel.Entry.ResourceFromId.HasValue?customerViewModel.Entry.ResourceFromId.Value:-1)).FirstOrDefault();
                    
                    IndustryPicker.SelectedItem = IndustryPicker.ItemsSource.Cast<DataDictionary>()
                        .Where(x => x.Id ==  (customerViewModel.Entry.IndustryId.HasValue?customerViewModel.Entry.IndustryId.Value:-1)).FirstOrDefault();
                    // Tags is matched against the fixed list, so only a stored value from 1 to 4
                    // produces a selection.
                    tagsPicker.SelectedItem =tagsPicker.ItemsSource.Cast<DataDictionary>()
                        .Where(x => x.Id ==  (customerViewModel.Entry.Tags.HasValue?customerViewModel.Entry.Tags.Value:-1)).FirstOrDefault();
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    // Adding a customer only needs the two dictionaries and the fixed status list;
                    // no record is fetched and nothing is preselected.
                    if (!CommonHelper.CheckHasNetwork())
                    {
                        CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                        isFirstTime = false;
                        return;
                    }

                    try

                    {
                        var pickerData = await  ApiService.GetDataDictionary(DataTypeEnum.CustomerInforSource,Token);
                       
                        if (pickerData.IsSuccess)
                        {
                            var pickerValues  = pickerData.Data;
                            picker.ItemsSource = pickerValues;
                            picker.ItemDisplayBinding = new Binding("DataName");
                            
                        }
                        else
                        {
                            isFirstTime = false;
                            CommonHelper.ShortToast(pickerData.Message);
                            return;
                        }

                        var industryData = await  ApiService.GetDataDictionary(DataTypeEnum.IndustryType,Token);
                        if (industryData.IsSuccess)
                        {
                            var IndustryPickerValues  = industryData.Data;
                            IndustryPicker.ItemsSource = IndustryPickerValues;
                            IndustryPicker.ItemDisplayBinding = new Binding("DataName");
                            
                        }
                        else
                        {
                            isFirstTime = false;
                            CommonHelper.ShortToast(industryData.Message);
                            return;
                        }
                        tagsPicker.ItemsSource= tagsData;
                        tagsPicker.ItemDisplayBinding = new Binding("DataName");
                    }
                    catch (Exception e)
                    {
                        isFirstTime = false;
                        await CommonHelper.HandleException(e);
                        return;
                    }

                }

                // Reached only when loading succeeded; every failure path above has already
                // cleared the flag itself.
                isFirstTime = false;
            }
            base.OnAppearing();
        }

        /// <summary>
        /// Returns a horizontal row with the label on the left and the given picker beside it. On
        /// Android only, the row gets 16 left and 8 right margin, and every picker gets a height
        /// request of 40.
        /// </summary>
        private StackLayout GeneratePicerCell(string labelName, Picker picker)
        {
            StackLayout stackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,

            };

            if (Device.RuntimePlatform == "Android")
            {
                stackLayout.Margin = new Thickness(16, 0, 8, 0);
            }
            Label label = new Label()
            {
                Text = labelName,
                VerticalOptions = LayoutOptions.Center,
                
            };
            picker.HeightRequest = 40;
            stackLayout.Children.Add(label);
            stackLayout.Children.Add(picker);

            return stackLayout;

        }

        /// <summary>
        /// Debounce: a tap within 1000 ms of the last recorded attempt is dropped. For example, an
        /// attempt that ends at t and a tap at t+600 ms gives 600 &lt; 1000, so it returns; a tap
        /// at t+1200 ms goes on. Validation failures return before lastClickTime is set, so they
        /// start no new window.
        /// </summary>
        private async void Save_OnClicked(object sender, EventArgs args)
        {
            if (lastClickTime != null)
            {
                if (DateTime.Now.Subtract((DateTime)lastClickTime).TotalMilliseconds < 1000)
                    return;
            }

            
            // The picked ids are copied into the entry before validation. An unselected picker
            // leaves the existing id value on the entry unchanged.
            var tempCustomerData = customerViewModel.Entry;
                 
            if (picker.SelectedItem != null)
            {
                   var   pvalue = (DataDictionary) picker.SelectedItem;
                   tempCustomerData.ResourceFromId =
                     Convert.ToInt32(pvalue.Id);
            }

            if (IndustryPicker.SelectedItem != null)
            {
                   var   pvalue = (DataDictionary) IndustryPicker.SelectedItem;
                   tempCustomerData.IndustryId =
                     Convert.ToInt32(pvalue.Id);
            }
            if (tagsPicker.SelectedItem != null)
            {
                var pvalue = (DataDictionary)tagsPicker.SelectedItem;
                tempCustomerData.Tags =
                   Convert.ToInt32(pvalue.Id);
            }

            

            // Company name and contact name are both required, and at least one of mobile or phone
            // must be filled; each failed check shows a toast and stops without any network call.
            if (string.IsNullOrEmpty(tempCustomerData.CustomerCompanyName))
            {
                CommonHelper.ShortToast("客户名称不能为空");
                return;
            }

            if (string.IsNullOrEmpty(tempCustomerData.LinkManName))
            {
                CommonHelper.ShortToast("联系人名称不能为空");
                return;
            }
          

            if (string.IsNullOrEmpty(tempCustomerData.ConMobile) &&
                string.IsNullOrEmpty(tempCustomerData.ConPhoneNumber))
            {
                CommonHelper.ShortToast("手机号或电话请选填其一");
                return;
            }

            UserDialogs.Instance.ShowLoading("", MaskType.Black);
            try
            {
                if (CommonHelper.CheckHasNetwork())
                {
                    BaseResponseModel<string> data;

                    // Only a new customer (no Id) has CustomerName, CustomerPhone and CustomerTel
                    // copied from the contact name, mobile and phone before CreateCustomer;
                    // updates send the entry as it is.
                    if (!tempCustomerData.Id.HasValue)
                    {
                        tempCustomerData.CustomerName = tempCustomerData.LinkManName;
                        tempCustomerData.CustomerPhone = tempCustomerData.ConMobile;
                        tempCustomerData.CustomerTel=tempCustomerData.ConPhoneNumber;
                         data = await ApiService.CreateCustomer(tempCustomerData,Token);
                    }
                    else
                    {
                        
                         data = await ApiService.UpdateCustomer(tempCustomerData,Token);
                    }

                    // Error handling follows the same rules as loading in OnAppearing. Each exit
                    // hides the mask and records lastClickTime, so the debounce window starts from
                    // the failure.
                    if (!data.IsSuccess)
                    {
                        if (data.ErrorCode == ResponseCodeEnum.ErrorCode)
                        {
                            CommonHelper.ShortToast(data.Message);
                        }
                        else if (data.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                        {
                            CommonHelper.ShortToast("登录状态失效，请重新登录");
                            UserDialogs.Instance.HideLoading(); 
                            lastClickTime = DateTime.Now;
                            CommonHelper.ClearSessionInfo();
                            return;
                            
                        }//系统错误
                        else if (data.Message.Contains("出现错误"))
                        {
                            CommonHelper.ShortToast("系统正忙，请稍后再试");
                        }
                        else 
                        {
                            CommonHelper.ShortToast(data.Message);
                        }
                        UserDialogs.Instance.HideLoading();
                        lastClickTime = DateTime.Now;
                        return;
                    }

                    // On success the server message is shown. A new customer sends "CustomerAdd"
                    // with no payload, while an edit sends "CustomerEdit" carrying the company
                    // name, so listeners can refresh. The page is then popped.
                    if (data.IsSuccess)
                    {
                        CommonHelper.ShortToast(data.Message);
                        if (!tempCustomerData.Id.HasValue)
                        {
                            MessagingCenter.Send<CustomerEdit>( this,"CustomerAdd");
                        }
                        else
                        {
                            MessagingCenter.Send<CustomerEdit,string>(this, "CustomerEdit",tempCustomerData.CustomerCompanyName);
                        }

                        await this.Navigation.PopAsync();
                    }
                }
                else
                {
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

            // Reached after a successful save and pop; the mask is hidden and the debounce time
            // recorded here rather than inside the success branch.
            UserDialogs.Instance.HideLoading();
            lastClickTime = DateTime.Now;
        }

        /// <summary>
        /// Pops only when the top of the navigation stack is a CustomerEdit, and does nothing on an
        /// empty stack, so a repeated back tap cannot pop the page underneath.
        /// </summary>
        private async void BackClicked(object sender, EventArgs async)
        {
            if (Navigation.NavigationStack.Count == 0)
            {
                return;
            }

            var CurPage = Navigation.NavigationStack.Last();
            if (CurPage.GetType() == typeof(CustomerEdit))
                await Navigation.PopAsync();


        }
    }
}
