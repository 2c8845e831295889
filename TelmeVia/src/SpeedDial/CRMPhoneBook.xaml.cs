/*
 * A contact list page searches, pages and dials contacts, building its whole layout in code: a
 * search row, a separator and a pull-to-refresh CollectionView. Four loaders call
 * ApiService.GetLinkMen: the search box's Completed event, the refresh command, the first
 * OnAppearing, and the remaining-items threshold handler. They share pageIndex, Total and the
 * captured searchKey. The first three replace the list, and the search and refresh handlers also
 * restart paging at page 1. The threshold handler appends the next page to whatever list is shown.
 * Each row's dial icon hands its contact to CallLinkMan, which dials through the call centre or
 * the device dialer depending on the stored call setting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using AiForms.Effects;
using TelmeVia.Effects;
using TelmeVia.Helpers;
using TelmeVia.Model;
using TelmeVia.Services;
using TelmeVia.ViewModel;
using TelmeVia.CustomControl;
using TelmeVia.Utilities.Enum;

namespace TelmeVia.SpeedDial
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CRMPhoneBook : CustomContentPage
	{
		/// <summary>
		/// Set in the constructor and cleared after the first OnAppearing load attempt, whether it
		/// succeeds or fails, so that initial load runs once per page instance.
		/// </summary>
		bool isFirstTime;
		/// <summary>
		/// Created up front so the search, refresh, paging and OnAppearing handlers all set
		/// ItemsSource and EmptyView on the same view.
		/// </summary>
		CollectionView collectionView;
		/// <summary>
		/// Holds the Entries collection currently shown; each full reload replaces Entries with a
		/// new collection.
		/// </summary>
		LinkManListViewModel linkManListViewModel;
		/// <summary>
		/// Lets only one threshold-driven page request run at a time; every exit path of that
		/// handler resets it to false.
		/// </summary>
		bool isAdding;

        public CRMPhoneBook() : base("CRM通讯录", null)
        {
			isFirstTime = true;
			collectionView = new CollectionView();
			linkManListViewModel = new LinkManListViewModel(null);
			var backGestureRecognizer = new TapGestureRecognizer();
			// Pops only when this page is on top of the navigation stack, so a repeated tap after
			// the pop cannot remove the page beneath.
			backGestureRecognizer.Tapped += async (sender, async) =>
			{
				if (Navigation.NavigationStack.Count != 0 && Navigation.NavigationStack.Last().GetType() == typeof(CRMPhoneBook))
				{
					await Navigation.PopAsync();
				}
			};
			backView.GestureRecognizers.Add(backGestureRecognizer);
			// Captured once when the page is built; search, refresh and paging reuse this value,
			// while OnAppearing reads PersonalData.UserId again.
			var userId = PersonalData.UserId;
			// The key the shown list was loaded with. Paging asks for more of that list, whatever
			// the search box holds by then.
			string searchKey = null;
			BoxView searchSeparator = new BoxView()
			{
				HeightRequest = ViewSizeEnum.SearchDataSepHeightRequest,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Color = Color.FromHex("#D8D8DA")
			};
			// One auto-sized column for the search icon and one star column for the entry, which
			// takes the remaining width.
			Grid grid = new Grid()
			{
				RowDefinitions =
				{
					new RowDefinition
					{
						Height = GridLength.Auto
					},
				},
				ColumnDefinitions =
				{
					new ColumnDefinition
					{
						Width = new GridLength(1,GridUnitType.Auto)
					},
					new ColumnDefinition
					{
						Width = new GridLength(1,GridUnitType.Star)
					},
				}
			};
			var searchLabel = new Label
			{
				FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",
				Text = IconfontEnum.Search,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(10, 0, 0, 0),
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
			};
			var searchEntry = new Entry
			{
				Placeholder = "请输入关键字进行搜索",
				ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
				HorizontalTextAlignment = TextAlignment.Start,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Entry)),
				HeightRequest = ViewSizeEnum.EntryHeightRequest
			};
			// Starts a fresh search: resets to page 1 and Total to 0, records the key for later
			// paging, and replaces the list with the first page. On success pageIndex becomes 2,
			// so the next scroll-driven load asks for page 2 of this key.
			searchEntry.Completed += async (sender, args) =>
			{
				UserDialogs.Instance.ShowLoading("", MaskType.Black);
				pageIndex = 1;
				Total = 0;
				searchKey = searchEntry.Text;
				BaseListResponseModel<LinkMan> baseListResponseModel;
				try
				{
					baseListResponseModel = await ApiService.GetLinkMen(userId, searchKey, Token, PageSize, pageIndex);
				}
				catch (Exception ex)
				{
					UserDialogs.Instance.HideLoading();
					await CommonHelper.HandleException(ex);
					return;
				}
				// The failure order is shared by every loader here. The generic error code shows
				// the server message, and an expired token clears the session. A message
				// containing "出现错误" gets a busy toast, and anything else shows the server message.
				// Each branch hides the loading mask before returning.
				if (!baseListResponseModel.IsSuccess)
				{
					if (baseListResponseModel.ErrorCode == ResponseCodeEnum.ErrorCode)
					{
						CommonHelper.ShortToast(baseListResponseModel.Message);
						UserDialogs.Instance.HideLoading();
						return;
					}
					if (baseListResponseModel.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
					{

						CommonHelper.ShortToast("登录状态失效，请重新登录");
						UserDialogs.Instance.HideLoading();
						CommonHelper.ClearSessionInfo();
						return;
					}
					if (baseListResponseModel.Message.Contains("出现错误"))
					{
						CommonHelper.ShortToast("系统正忙，请稍后再试");
						UserDialogs.Instance.HideLoading();
						return;
					}
					CommonHelper.ShortToast(baseListResponseModel.Message);
					UserDialogs.Instance.HideLoading();
					return;
				}
				// A missing Total counts as 0, which shows the "无数据" empty text.
				Total = baseListResponseModel.Total.GetValueOrDefault();
				if (Total == 0)
				{
					collectionView.EmptyView = "无数据";
				}
				else
				{
					collectionView.EmptyView = null;
				}
				// A new collection replaces the old one, and the threshold handler reads
				// ItemsSource, so later pages append to this new list.
				linkManListViewModel.Entries = new ObservableCollection<LinkMan>(baseListResponseModel.Data);
				collectionView.ItemsSource = linkManListViewModel.Entries;
				pageIndex++;
				UserDialogs.Instance.HideLoading();
			};
			searchEntry.Effects.Add(new NoUnderlineEffect());
			AiForms.Effects.Border.SetOn(searchEntry, true);
			AiForms.Effects.Border.SetWidth(searchEntry, 0);
			grid.Children.Add(searchLabel, 0, 0);
			grid.Children.Add(searchEntry, 1, 0);
			RefreshView refreshView = new RefreshView();
			collectionView.SelectionMode = SelectionMode.None;
			// Raises RemainingItemsThresholdReached once the user scrolls to within two items of
			// the end of the list.
			collectionView.RemainingItemsThreshold = 2;
			collectionView.RemainingItemsThresholdReached += async (sender, e) =>
			{
				// Threshold events raised again while a request is awaited are dropped rather than
				// queued.
				if (!isAdding)
				{
					isAdding = true;
					// If ItemsSource is not an IList<LinkMan> or is empty, there is no loaded list
					// to extend, so nothing is requested.
					var models = collectionView.ItemsSource as IList<LinkMan>;
					if (models == null || models.Count == 0)
					{
						isAdding = false;
						return;
					}
					// Stops once the loaded count reaches the server's Total. For example, with a
					// PageSize of 10 and Total 25, pages 1 to 3 give 25 items, 25 >= 25 holds, and
					// no fourth request is sent.
					if (models.Count >= Total)
					{
						isAdding = false;
						return;
					}
					UserDialogs.Instance.ShowLoading("", MaskType.Black);
					BaseListResponseModel<LinkMan> baseListResponseModel;
					try
					{
						baseListResponseModel = await ApiService.GetLinkMen(userId, searchKey, Token, PageSize, pageIndex);
					}
					catch (Exception ex)
					{
						UserDialogs.Instance.HideLoading();
						isAdding = false;
						await CommonHelper.HandleException(ex);
						return;
					}
					if (!baseListResponseModel.IsSuccess)
					{
						if (baseListResponseModel.ErrorCode == ResponseCodeEnum.ErrorCode)
						{
							CommonHelper.ShortToast(baseListResponseModel.Message);
							UserDialogs.Instance.HideLoading();
							isAdding = false;
							return;
						}
						if (baseListResponseModel.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
						{

							CommonHelper.ShortToast("登录状态失效，请重新登录");
							UserDialogs.Instance.HideLoading();
							isAdding = false;
							CommonHelper.ClearSessionInfo();
							return;
						}
						if (baseListResponseModel.Message.Contains("出现错误"))
						{
							CommonHelper.ShortToast("系统正忙，请稍后再试");
							UserDialogs.Instance.HideLoading();
							isAdding = false;
							return;
						}
						CommonHelper.ShortToast(baseListResponseModel.Message);
						UserDialogs.Instance.HideLoading();
						isAdding = false;
						return;
					}
					// Total is refreshed from every page, so the count check above follows the
					// server's latest figure.
					Total = baseListResponseModel.Total.GetValueOrDefault();
					if (Total == 0)
					{
						collectionView.EmptyView = "无数据";
					}
					else
					{
						collectionView.EmptyView = null;
					}
					// Items are added one by one to the shown collection, so the view grows in
					// place instead of being rebound.
					foreach (LinkMan item in baseListResponseModel.Data)
					{
						models.Add(item);
					}
					// pageIndex advances only after a successful page, so a failed page is asked
					// for again at the next threshold event.
					pageIndex++;
					isAdding = false;
					UserDialogs.Instance.HideLoading();
				}
			};
			// Each row shows name, sex and company stacked in column 0, with a dial icon in column
			// 1 spanning all three rows, followed by a one-unit separator line.
			collectionView.ItemTemplate = new DataTemplate(() =>
			{
				var num = Convert.ToDouble(SettingsHelper.ScreenSize) / PageSize;
				Label lbName = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					FontAttributes = FontAttributes.Bold,
					VerticalOptions = LayoutOptions.Center,
				};
				lbName.SetBinding(Label.TextProperty, "Name");
				Label lbSex = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					VerticalOptions = LayoutOptions.CenterAndExpand,
				};
				lbSex.SetBinding(Label.TextProperty, "SexName");
				Label lbCompany = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					VerticalOptions = LayoutOptions.CenterAndExpand
				};
				lbCompany.SetBinding(Label.TextProperty, "CustomerCompanyName");
				Label lbCall = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) * 2,
					FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",
					Text = IconfontEnum.Dial,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.EndAndExpand,
				};
				TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
				// The tapped label's BindingContext is the row's LinkMan, because the template's
				// children inherit the item as context.
				tapGestureRecognizer.Tapped += async (sender, args) =>
				{
					var linkMan = (LinkMan)((Label)sender).BindingContext;
					var ownerTelephoneNumber = string.Empty;
					var pseudoOwnerTelephoneNumber = string.Empty;
					// The mobile number takes priority over the phone number. The real number is
					// dialled and the calling screen shows only its masked counterpart.
					if (!string.IsNullOrEmpty(linkMan.Mobile))
					{
						ownerTelephoneNumber = linkMan.Mobile;
						pseudoOwnerTelephoneNumber = linkMan.PseudoMobile;
					}
					else if (!string.IsNullOrEmpty(linkMan.PhoneNumber))
					{
						ownerTelephoneNumber = linkMan.PhoneNumber;
						pseudoOwnerTelephoneNumber = linkMan.PseudoPhoneNumber;
					}
					// When neither number is set, both strings stay empty and CallLinkMan shows
					// the "未配置号码" toast without dialling.
					await CallLinkMan(linkMan, ownerTelephoneNumber, pseudoOwnerTelephoneNumber);
				};
				lbCall.GestureRecognizers.Add(tapGestureRecognizer);
				Grid itemGrid = new Grid()
				{
					RowDefinitions =
					{
						new RowDefinition
						{
							Height = new GridLength(1,GridUnitType.Star)
						},
						new RowDefinition
						{
							Height = new GridLength(1,GridUnitType.Star)
						},
						new RowDefinition
						{
							Height = new GridLength(1,GridUnitType.Star)
						},
					},
					ColumnDefinitions =
					{
						new ColumnDefinition
						{
							Width = GridLength.Auto
						},
						new ColumnDefinition
						{
							Width = new GridLength(1,GridUnitType.Star)
						},
					},
					RowSpacing = 0
				};
				itemGrid.Margin = new Thickness(10, 0, 10, 0);
				itemGrid.Children.Add(lbName, 0, 0);
				itemGrid.Children.Add(lbSex, 0, 1);
				itemGrid.Children.Add(lbCompany, 0, 2);
				// The Add overload takes left, right, top and bottom bounds, so (1, 2, 0, 3)
				// places the icon in column 1 across rows 0 to 2.
				itemGrid.Children.Add(lbCall, 1, 2, 0, 3);
				itemGrid.Padding = new Thickness(0, 5, 0, 5);
				StackLayout stackLayout = new StackLayout()
				{
					Children =
					{
						itemGrid,
						new BoxView()
						{
							HeightRequest = 1,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							Color = Color.FromHex(ColorEnum.SeparatorColor)
						}
					}
				};
				stackLayout.Spacing = 0;
				return stackLayout;
			});
			refreshView.Content = collectionView;
			// Pull-to-refresh restarts at page 1 with whatever the search box holds now, and
			// updates searchKey. It uses the RefreshView spinner instead of the loading mask, and
			// every path sets IsRefreshing to false so the spinner stops.
			refreshView.Command = new Command(async () =>
			{
				pageIndex = 1;
				Total = 0;
				searchKey = searchEntry.Text;
				BaseListResponseModel<LinkMan> baseListResponseModel;
				try
				{
					baseListResponseModel = await ApiService.GetLinkMen(userId, searchKey, Token, PageSize, pageIndex);
				}
				catch (Exception ex)
				{
					refreshView.IsRefreshing = false;
					await CommonHelper.HandleException(ex);
					return;
				}
				if (!baseListResponseModel.IsSuccess)
				{
					if (baseListResponseModel.ErrorCode == ResponseCodeEnum.ErrorCode)
					{
						CommonHelper.ShortToast(baseListResponseModel.Message);
						refreshView.IsRefreshing = false;
						return;
					}
					if (baseListResponseModel.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
					{
						CommonHelper.ShortToast("登录状态失效，请重新登录");
						refreshView.IsRefreshing = false;
						CommonHelper.ClearSessionInfo();
						return;
					}
					if (baseListResponseModel.Message.Contains("出现错误"))
					{
						CommonHelper.ShortToast("系统正忙，请稍后再试");
						refreshView.IsRefreshing = false;
						return;
					}
					CommonHelper.ShortToast(baseListResponseModel.Message);
					refreshView.IsRefreshing = false;
					return;
				}
				Total = baseListResponseModel.Total.GetValueOrDefault();
				if (Total == 0)
				{
					collectionView.EmptyView = "无数据";
				}
				else
				{
					collectionView.EmptyView = null;
				}
				linkManListViewModel.Entries = new ObservableCollection<LinkMan>(baseListResponseModel.Data);
				collectionView.ItemsSource = linkManListViewModel.Entries;
				pageIndex++;
				refreshView.IsRefreshing = false;
			});
			// The page stacks the search row, the separator and the refreshable list with no gaps
			// between them.
			Content = new StackLayout
			{
				Children =
				{
					grid,
					searchSeparator,
					refreshView
				},
				Spacing = 0
			};
			InitializeComponent();
		}

		/// <summary>
		/// Loads the first page only on the first appearance and replaces the list; later
		/// appearances keep whatever list and paging state are already shown.
		/// </summary>
		protected override async void OnAppearing()
		{
			if (isFirstTime)
			{
				UserDialogs.Instance.ShowLoading("", MaskType.Black);
				BaseListResponseModel<LinkMan> baseListResponseModel;
				try
				{
					// Loads with an empty key using the current pageIndex. searchKey in the
					// constructor stays null until a search or refresh, so paging after this load
					// sends null as the key.
					baseListResponseModel = await ApiService.GetLinkMen(PersonalData.UserId, string.Empty, Token, PageSize, pageIndex);
				}
				catch (Exception ex)
				{
					UserDialogs.Instance.HideLoading();
					isFirstTime = false;
					await CommonHelper.HandleException(ex);
					return;
				}
				if (!baseListResponseModel.IsSuccess)
				{
					if (baseListResponseModel.ErrorCode == ResponseCodeEnum.ErrorCode)
					{
						CommonHelper.ShortToast(baseListResponseModel.Message);
						UserDialogs.Instance.HideLoading();
						isFirstTime = false;
						return;
					}
					if (baseListResponseModel.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
					{
						CommonHelper.ShortToast("登录状态失效，请重新登录");
						UserDialogs.Instance.HideLoading();
						CommonHelper.ClearSessionInfo();
						isFirstTime = false;
						return;
					}
					if (baseListResponseModel.Message.Contains("出现错误"))
					{
						CommonHelper.ShortToast("系统正忙，请稍后再试");
						UserDialogs.Instance.HideLoading();
						isFirstTime = false;
						return;
					}
					CommonHelper.ShortToast(baseListResponseModel.Message);
					UserDialogs.Instance.HideLoading();
					isFirstTime = false;
					return;
				}
				// On success the list and pageIndex are set as in the search handler, so scrolling
				// continues from the next page.
				Total = baseListResponseModel.Total.GetValueOrDefault();
				if (Total == 0)
				{
					collectionView.EmptyView = "无数据";
				}
				else
				{
					collectionView.EmptyView = null;
				}
				linkManListViewModel.Entries = new ObservableCollection<LinkMan>(baseListResponseModel.Data);
				collectionView.ItemsSource = linkManListViewModel.Entries;
				pageIndex++;
				UserDialogs.Instance.HideLoading();
				isFirstTime = false;
			}
			base.OnAppearing();
		}

		/// <summary>
		/// Applies the same top-of-stack check as the back tap in the constructor before popping.
		/// </summary>
		private async void OnTapGestureRecognizerTapped(object sender, EventArgs async)
		{
			if (Navigation.NavigationStack.Count != 0 && Navigation.NavigationStack.Last().GetType() == typeof(CRMPhoneBook))
			{
				await Navigation.PopAsync();
			}
		}

		/// <summary>
		/// Calls a contact as the customer detail's contacts tab does: call setting "1" through the
		/// call centre, whose relay number is saved as a contact before the calling screen opens,
		/// and "2" on the device dialer after a confirmation.
		/// </summary>
		private async Task CallLinkMan(LinkMan linkMan, string phone, string pseudoPhone)
		{
			// A contact with no number is rejected before any permission prompt or network
			// request.
			if (string.IsNullOrEmpty(phone))
			{
				CommonHelper.ShortToast("未配置号码，无法拨打");
				return;
			}
			string callSetting = SettingsHelper.CallSetting;
			if (callSetting == "1")
			{
				// Contacts permission is required because a successful call-centre request saves
				// the returned number as a device contact.
				var permissionStatuses = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Contacts });
				if (permissionStatuses[Permission.Contacts] != PermissionStatus.Granted)
				{
					CommonHelper.ShortToast("请先授予通讯录的权限");
					return;
				}
				BaseResponseModel<string> responseData = null;
				try
				{
					// Without a network the call centre is not contacted; the toast is shown and
					// the method returns.
					if (!CommonHelper.CheckHasNetwork())
					{
						CommonHelper.ShortToast("当前网络不可用，请稍后再试");
						return;
					}
					responseData = await ApiService.InvokeCallCenter(linkMan.CustomerId, phone, CallType.Customer, Token);
				}
				catch (Exception exception)
				{
					await CommonHelper.HandleException(exception);
					return;
				}
				// responseData is set here, because every path that leaves it null has already
				// returned.
				if (responseData.IsSuccess)
				{
					await DependencyService.Get<IUserContactsService>().AddContact(PersonalData.CompanyName, responseData.Data);
					// The calling screen is modal, so a second one is kept off the modal stack.
					if (Navigation.ModalStack.Count == 0 || Navigation.ModalStack.Last().GetType() != typeof(CallingPage))
					{
						// The masked number is passed so the calling screen never shows the real
						// one; false pushes the page without animation.
						await Navigation.PushModalAsync(new CallingPage(pseudoPhone, linkMan.CustomerId, CallType.Customer), false);
					}
				}
				else if (responseData.ErrorCode == ResponseCodeEnum.ErrorCode)
				{
					// Failures are reported in the same order as the list loaders, but only by
					// toast, since no loading mask is shown for a call.
					CommonHelper.ShortToast(responseData.Message);
				}
				else if (responseData.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
				{
					CommonHelper.ShortToast("登录状态失效，请重新登录");
					CommonHelper.ClearSessionInfo();
				}
				else if (responseData.Message.Contains("出现错误"))
				{
					CommonHelper.ShortToast("系统正忙，请稍后再试");
				}
				else
				{
					CommonHelper.ShortToast(responseData.Message);
				}
			}
			else if (callSetting == "2")
			{
				// On Android the user confirms the number first, and the phone permission is
				// requested only if it is not already granted. An Unknown status ends silently,
				// while other refusals get a toast. Other platforms dial at once without a prompt.
				// A call setting other than "1" or "2" does nothing.
				if (Device.RuntimePlatform == "Android")
				{
					var config = new ConfirmConfig() { Message = $"确定要拨打:{phone}吗?", OkText = "确定", CancelText = "取消" };
					if (!await UserDialogs.Instance.ConfirmAsync(config))
					{
						return;
					}
					var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Phone);
					if (status != PermissionStatus.Granted)
					{
						status = (await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Phone }))[Permission.Phone];
					}
					if (status == PermissionStatus.Granted)
					{
						DependencyService.Get<IPhoneCallService>().MakeQuickCall(phone);
					}
					else if (status != PermissionStatus.Unknown)
					{
						CommonHelper.ShortToast("请先授予拨打电话的权限");
					}
				}
				else
				{
					DependencyService.Get<IPhoneCallService>().MakeQuickCall(phone);
				}
			}
		}

		/// <summary>
		/// Builds one row view with the same layout and dial behaviour as the template built in the
		/// constructor, and returns it as an object.
		/// </summary>
		private object SetItemTemplate()
		{
			var num = Convert.ToDouble(SettingsHelper.ScreenSize) / PageSize;
			Label lbName = new Label
			{
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center,
			};
			lbName.SetBinding(Label.TextProperty, "Name");
			Label lbSex = new Label
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};
			lbSex.SetBinding(Label.TextProperty, "SexName");
			Label lbCompany = new Label
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			lbCompany.SetBinding(Label.TextProperty, "CustomerCompanyName");
			Label lbCall = new Label
			{
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) * 2,
				FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",
				Text = IconfontEnum.Dial,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.EndAndExpand,
			};
			TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += async (sender, args) =>
			{
				var linkMan = (LinkMan)((Label)sender).BindingContext;
				var ownerTelephoneNumber = string.Empty;
				var pseudoOwnerTelephoneNumber = string.Empty;
				// The mobile number wins over the phone number here too, and the masked
				// counterpart of whichever is chosen goes to CallLinkMan.
				if (!string.IsNullOrEmpty(linkMan.Mobile))
				{
					ownerTelephoneNumber = linkMan.Mobile;
					pseudoOwnerTelephoneNumber = linkMan.PseudoMobile;
				}
				else if (!string.IsNullOrEmpty(linkMan.PhoneNumber))
				{
					ownerTelephoneNumber = linkMan.PhoneNumber;
					pseudoOwnerTelephoneNumber = linkMan.PseudoPhoneNumber;
				}
				await CallLinkMan(linkMan, ownerTelephoneNumber, pseudoOwnerTelephoneNumber);
			};
			lbCall.GestureRecognizers.Add(tapGestureRecognizer);
			Grid itemGrid = new Grid()
			{
				RowDefinitions =
					{
						new RowDefinition
						{
							Height = new GridLength(1,GridUnitType.Star)
						},
						new RowDefinition
						{
							Height = new GridLength(1,GridUnitType.Star)
						},
						new RowDefinition
						{
							Height = new GridLength(1,GridUnitType.Star)
						},
					},
				ColumnDefinitions =
					{
						new ColumnDefinition
						{
							Width = GridLength.Auto
						},
						new ColumnDefinition
						{
							Width = new GridLength(1,GridUnitType.Star)
						},
					},
				RowSpacing = 0
			};
			itemGrid.Margin = new Thickness(10, 0, 10, 0);
			itemGrid.Children.Add(lbName, 0, 0);
			itemGrid.Children.Add(lbSex, 0, 1);
			itemGrid.Children.Add(lbCompany, 0, 2);
			// The dial icon sits in column 1 and spans rows 0 to 2, as in the constructor's
			// template.
			itemGrid.Children.Add(lbCall, 1, 2, 0, 3);
			itemGrid.Padding = new Thickness(0, 5, 0, 5);
			StackLayout stackLayout = new StackLayout()
			{
				Children =
					{
						itemGrid,
						new BoxView()
						{
							HeightRequest = 1,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							Color = Color.FromHex(ColorEnum.SeparatorColor)
						}
					}
			};
			// Zero spacing keeps the separator line directly under the row grid.
			stackLayout.Spacing = 0;
			return stackLayout;
		}
	}
}
