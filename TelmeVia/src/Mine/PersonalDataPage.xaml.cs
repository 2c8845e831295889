/*
 * Shows the user's account, company, nickname, email and phone in a form built in code, with a
 * save button and a logout button. Save sends the edited PersonalData and the Token to the API; on
 * success it stores the data in settings and application properties, broadcasts it and pops the
 * page. Logout calls the API and clears the session on success. Both handlers share one timestamp
 * that throttles taps across the two buttons, and both sort failures the same way: no network, an
 * exception, a plain error code, an expired token or any other server message.
 */
using TelmeVia.Helpers;
using System;
using System.Linq;
using Xamarin.Forms;
using TelmeVia.Services;
using TelmeVia.Model;
using Newtonsoft.Json;
using TelmeVia.CustomControl;
using TelmeVia.Utilities.Enum;
using Acr.UserDialogs;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
namespace TelmeVia.Mine
{
	/// <summary>
	/// 个人信息
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PersonalDataPage : CustomContentPage
	{
		/// <summary>
		/// Shared by both buttons and stamped when an attempt ends, so any tap within 1000 ms of
		/// either finishing is ignored; null lets the first tap through.
		/// </summary>
		private DateTime? lastClickTime;

		public PersonalDataPage() : base("个人资料")
		{
			// The form cells below are given property names such as UserName and Email, so the
			// object set as the binding context here must supply them.
			BindingContext = new ViewModel.PersonDataViewModel(PersonalData).Entry;
			backView.GestureRecognizers.Add(Tap(NavigationBack_Tapped));
			var updateButton = new Button { Text = "保存", TextColor = Color.White, BackgroundColor = Color.FromHex("#0099FF"), Margin = new Thickness(15, 20, 15, 0) };
			updateButton.Clicked += UpDateBtnClicked;
			var loginOutButton = new Button { Text = "退出登录", TextColor = Color.White, BackgroundColor = Color.FromHex("#FF6666"), Margin = new Thickness(15, 10, 15, 0) };
			loginOutButton.Clicked += LoginOutBtn_Clicked;
			// The whole page body is assembled in code from the cells and the two buttons, and
			// this runs before InitializeComponent.
			Content = CombineControlService.GenerateForm(
				CombineControlService.GenerateEntryCell("账号", "UserName", "", false),
				CombineControlService.GenerateEntryCell("公司", "CompanyName", "", false),
				CombineControlService.GenerateEntryCell("昵称", "NickName", "请输入昵称"),
				CombineControlService.GenerateEntryCell("邮箱", "Email", "请输入邮箱"),
				CombineControlService.GenerateEntryCell("手机", "MobilePhone", "请输入手机号"),
				updateButton,
				loginOutButton);
			InitializeComponent();
		}
		private async void UpDateBtnClicked(object sender, EventArgs args)
		{
			// Example: a save starts at t=0, which stamps the time, and ends at t=300, which
			// stamps it again. A tap at t=900 is then only 600 ms after the last stamp and is
			// dropped, while a tap at t=1400 is 1100 ms after it and goes through.
			if (lastClickTime != null)
			{
				if (DateTime.Now.Subtract(lastClickTime.Value).TotalMilliseconds < 1000)
				{
					return;
				}
			}
			lastClickTime = DateTime.Now;
			UserDialogs.Instance.ShowLoading("", MaskType.None);
			// This stays null only on paths that return inside the try or catch, so it is set
			// whenever the result check below is reached.
			BaseResponseModel<string> responsedata = null;
			try
			{
				var result = CommonHelper.CheckHasNetwork();
				if (result)
				{
					responsedata = await ApiService.UpdatePersonData(PersonalData, Token);
				}
				else
				{
					// Every exit hides the loading overlay first, otherwise it would stay on
					// screen.
					UserDialogs.Instance.HideLoading();
					lastClickTime = DateTime.Now;
					CommonHelper.ShortToast("当前网络不可用，请稍后再试");
					return;
				}
				
			}
			catch (Exception exception)
			{
				UserDialogs.Instance.HideLoading();
				lastClickTime = DateTime.Now;
				// The exception is handed to the shared handler instead of being shown on this
				// page.
				await CommonHelper.HandleException(exception);
				return;
			}
            UserDialogs.Instance.HideLoading();
            if (!responsedata.IsSuccess)
			{
				// For the generic error code, the server's message is shown unchanged.
				if (responsedata.ErrorCode == ResponseCodeEnum.ErrorCode)
				{
					CommonHelper.ShortToast(responsedata.Message);
					lastClickTime = DateTime.Now;
					return;
				}
				else if (responsedata.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
				{
					// Error 99999 also clears the stored session, not just shows the notice.
					CommonHelper.ShortToast("登录状态失效，请重新登录");
					lastClickTime = DateTime.Now;
					CommonHelper.ClearSessionInfo();
				}
				else
				{
					// Server messages containing this phrase are replaced by a fixed busy notice
					// instead of being shown.
					if (responsedata.Message.Contains("出现错误"))
					{
						CommonHelper.ShortToast("系统正忙，请稍后再试");
						lastClickTime = DateTime.Now;
						return;
					}
					CommonHelper.ShortToast(responsedata.Message);
					lastClickTime = DateTime.Now;
				}
			}
			else if (responsedata.IsSuccess)
			{
				CommonHelper.ShortToast(responsedata.Message);
				// Both stored copies are updated before subscribers of "Person" are notified and
				// the page pops.
				SettingsHelper.PersonalData = JsonConvert.SerializeObject(PersonalData);
				Application.Current.Properties["personData"] = PersonalData;
				MessagingCenter.Send(this, "Person", PersonalData);
				await Navigation.PopAsync();
			}
			// This final stamp covers the paths that fall through: token expiry, a plain server
			// message and success.
			lastClickTime = DateTime.Now;
		}
		private async void NavigationBack_Tapped(object sender, EventArgs args)
		{
			// When the stack is empty, Last() would throw, so the handler returns first.
			if (Navigation.NavigationStack.Count == 0)
			{
				return;
			}
			// The page pops only if a PersonalDataPage is on top of the stack, so a tap does
			// nothing once another page has been pushed.
			if (Navigation.NavigationStack.Last().GetType() == typeof(PersonalDataPage))
			{
				await Navigation.PopAsync();
			}
		}
		private async void LoginOutBtn_Clicked(object sender, EventArgs args)
		{
			if (lastClickTime != null)
			{
				if (DateTime.Now.Subtract(lastClickTime.Value).TotalMilliseconds < 1000)
				{
					return;
				}
			}
			// Unlike the update, logout shows no loading overlay; success only clears the session
			// and leaves navigation unchanged.
			BaseResponseModel<string> responseData = null;
			try
			{
				var result = CommonHelper.CheckHasNetwork();
				if (result)
				{
					responseData = await ApiService.LoginOut(Token);
				}
				else
				{
					lastClickTime = DateTime.Now;
					CommonHelper.ShortToast("当前网络不可用，请稍后再试");
					return;
				}
			}
			catch (Exception exception)
			{
				lastClickTime = DateTime.Now;
				await CommonHelper.HandleException(exception);
				return;
			}
			// The time is stamped before the branches, so every failure path starts the 1000 ms
			// window even if a branch adds no stamp of its own.
			if (!responseData.IsSuccess)
			{
				lastClickTime = DateTime.Now;
				if (responseData.ErrorCode == ResponseCodeEnum.ErrorCode)
				{
					CommonHelper.ShortToast(responseData.Message);
					lastClickTime = DateTime.Now;
					return;
				}
				else if (responseData.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
				{
					CommonHelper.ShortToast("登录状态失效，请重新登录");
					lastClickTime = DateTime.Now;
					CommonHelper.ClearSessionInfo();
				}
				else
				{
					if (responseData.Message.Contains("出现错误"))
					{
						CommonHelper.ShortToast("系统正忙，请稍后再试");
						lastClickTime = DateTime.Now;
						return;
					}
					CommonHelper.ShortToast(responseData.Message);
					lastClickTime = DateTime.Now;
				}
			}
			else
			{
				// On success, clearing the session is the only action; the page shows no message.
				CommonHelper.ClearSessionInfo();
				lastClickTime = DateTime.Now;
			}
		}
	}
}
