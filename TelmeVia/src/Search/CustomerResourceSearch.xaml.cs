/*
 * Builds a search-filter page entirely in code: a keyword box, a date range, province and city
 * pickers, four resource-status checkboxes, and reset and search actions at the bottom. The
 * province list is fetched once, in OnAppearing, on the page's first appearance. Picking a
 * province fetches that province's cities into the second picker. Tapping search gathers every
 * filter into a SearchModel and publishes it through MessagingCenter. Which date fields are set
 * and which message name is used both depend on the isDialed flag passed to the constructor. The
 * page then pops itself off the navigation stack.
 */
using TelmeVia.CustomControl;
using TelmeVia.Effects;
using TelmeVia.Helpers;
using TelmeVia.Model;
using TelmeVia.Services;
using TelmeVia.Utilities.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelmeVia.Search
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerResourceSearch: CustomContentPage
    {
        /// <summary>
        /// Kept as a field, unlike the city picker, because OnAppearing fills its items after the
        /// constructor has finished.
        /// </summary>
        Picker provincePicker;
        /// <summary>
        /// True until the first OnAppearing run ends, whether that run succeeds or fails, so the
        /// province request is made at most once per page instance.
        /// </summary>
        bool isFirstTime;
        /// <summary>
        /// isDialed picks the date section's caption, the SearchModel date properties that get
        /// filled, and the message name sent on search.
        /// </summary>
        public CustomerResourceSearch(bool isDialed):base("搜索")
        {
            provincePicker = new Picker
            {
                HeightRequest = 40,
                Title = "省份",
                TitleColor = Color.Black,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            isFirstTime = true;

            //左部导航按钮返回
            var backTap = new TapGestureRecognizer();
            // The handler is async because PopAsync is awaited.
            backTap.Tapped += async (sender, args) =>
            {
                // Pops only while this page type is on top of the stack, so a late tap after the
                // page has already left the top cannot pop whatever page is showing now.
                if (Navigation.NavigationStack.Count != 0 && Navigation.NavigationStack.Last().GetType() == typeof(CustomerResourceSearch))
                {
                    await Navigation.PopAsync();
                }
            };
            backView.GestureRecognizers.Add(backTap);

            //header部分
            var header = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            //左部导航按钮
            var icon = new Label
            {
                //图标按钮设置字体文件，安卓和ios严格区分大小，安卓：只支持小写 ios：iconfont
                FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",
                Text = IconfontEnum.Search,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10,0,0,0),
                FontSize = Device.GetNamedSize(NamedSize.Small,typeof(Label))
            };
            //搜索框
            var searchEntry = new Entry
            {
                Placeholder = "请输入关键字",
                ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Medium,typeof(Entry)),
                HeightRequest = ViewSizeEnum.EntryHeightRequest,
            };
            // The underline and border effects are stacked with a zero border width so the entry
            // sits flat inside the header row.
            searchEntry.Effects.Add(new NoUnderlineEffect());
            AiForms.Effects.Border.SetOn(searchEntry, true);
            AiForms.Effects.Border.SetWidth(searchEntry, 0);
            // The icon goes in the Auto column and the entry in the Star column, so the entry
            // takes all width the icon leaves.
            header.Children.Add(icon, 0, 0);
            header.Children.Add(searchEntry, 1, 0);

            //布局
            var outerGrid = new Grid
            {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(9, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                },
                ColumnSpacing = 0,
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            //充满布局
            var grid = new Grid
            {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            // Eleven Auto rows alternate header bands and one-pixel dividers: 0 date caption, 1
            // divider, 2 date pickers, 3 divider, 4 location caption, 5 divider, 6 province and
            // city, 7 divider, 8 status caption, 9 divider, 10 checkboxes.
            for (int i = 0; i < 11; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            }

            //分类
            grid.Children.Add(new StackLayout
            {
                Children={
                    new Label
                    {
                        // The caption follows isDialed, matching the pair of date properties
                        // filled on search.
                        Text = isDialed?"通话时间":"分配时间",
                        VerticalOptions=LayoutOptions.FillAndExpand,
                        VerticalTextAlignment=TextAlignment.Center
                    }
                },
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10,0,0,0),
                Spacing = 0,
                BackgroundColor = Color.FromHex("#D8D8DA")
            }, 0, 3, 0, 1);
            // The four-argument Add spans columns 0 to 3 and rows 1 to 2, so the divider runs the
            // full width of the single row 1.
            grid.Children.Add(new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.FromHex("#D8D8DA")
            }, 0, 3, 1, 2);

            //时间选择
            var dateStartPicker = new NullableDatePicker
            {
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                NullableDate =null
            };
            // Both pickers start with NullableDate null; on search, emptiness is judged by
            // comparing Format with PlaceHolder rather than by this property.
            var dateEndPicker = new NullableDatePicker
            {
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                NullableDate =null,
            };
            var toLabel = new Label{
                Text = "至",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            dateStartPicker.Effects.Add(new NoUnderlineEffect());
            dateEndPicker.Effects.Add(new NoUnderlineEffect());
            dateStartPicker.Effects.Add(new NoBorderEffect());
            dateEndPicker.Effects.Add(new NoBorderEffect());
            dateStartPicker.Effects.Add(new TextAlignEffect { AlignType = "center" });
            dateEndPicker.Effects.Add(new TextAlignEffect { AlignType = "center" });
            // The start picker goes in star column 0, the separator label in the Auto column 1 and
            // the end picker in star column 2, so both pickers get equal width.
            grid.Children.Add(dateStartPicker, 0, 2);
            grid.Children.Add(toLabel, 1, 2);
            grid.Children.Add(dateEndPicker, 2, 2);
            grid.Children.Add(new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.FromHex("#D8D8DA")
            }, 0, 3, 3, 4);

            //位置
            grid.Children.Add(new StackLayout
            {
                Children={
                    new Label
                    {
                        Text = "省市区域",
                        VerticalOptions=LayoutOptions.FillAndExpand,
                        VerticalTextAlignment=TextAlignment.Center
                    }
                },
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10,0,0,0),
                Spacing = 0,
                BackgroundColor = Color.FromHex("#D8D8DA")
            }, 0, 3, 4, 5);
            grid.Children.Add(new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.FromHex("#D8D8DA")
            }, 0, 3, 5, 6);

            //位置所在的选择框
            var cityPicker = new Picker
            {
                HeightRequest = 40,
                Title = "城市",
                TitleColor = Color.Black,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The city picker gets the same effects as the province picker so the two look alike
            // in row 6.
            cityPicker.Effects.Add(new NoUnderlineEffect());
            cityPicker.Effects.Add(new TextAlignEffect { AlignType = "center" });
            provincePicker.Effects.Add(new TextAlignEffect { AlignType = "center" });
            provincePicker.Effects.Add(new NoUnderlineEffect());
            provincePicker.Effects.Add(new NoBorderEffect());
            cityPicker.Effects.Add(new NoBorderEffect());
            // Any real province selection causes a fresh city request; the city picker's content
            // always belongs to the most recently handled province.
            provincePicker.SelectedIndexChanged += async(sender,args)=>
            { 
                // Index -1 is what the reset action sets; returning here leaves the city items as
                // they were and makes no request.
                if(provincePicker.SelectedIndex == -1)
                {
                    return;
                }
                if(provincePicker.SelectedItem != null)
                {
                    // The province Id is converted to long for the city request. Each selection
                    // clears the old province's cities and makes a new request, whose result
                    // becomes the city list.
                    cityPicker.ItemsSource = null;
                    BaseListResponseModel<Area> res;
                    try
                    {
                        // Token is passed with each request; a failure in the call itself is
                        // caught below instead of escaping the async event handler.
                        res = await ApiService.GetCityPageList(Convert.ToInt64((provincePicker.SelectedItem as Area).Id),Token);
                    }
                    catch (Exception ex)
                    {
                        // On an exception the city picker stays cleared, because ItemsSource was
                        // set to null before the call.
                        await CommonHelper.HandleException(ex);
                        return;
                    }
                    // The failure branches match OnAppearing: a plain error code shows the server
                    // message, an expired token also clears the session, and any other code shows
                    // either a generic busy message or the server message.
                    if(!res.IsSuccess)
                    {
                        if (res.ErrorCode == ResponseCodeEnum.ErrorCode)
                        {
                            CommonHelper.ShortToast(res.Message);
                            return;
                        }
                        else if (res.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                        {
                            CommonHelper.ShortToast("登录状态失效，请重新登录");
                            // The session is cleared after the toast; the page itself stays open.
                            CommonHelper.ClearSessionInfo();
                            return;
                        }
                        else
                        {
                            // A server message containing this phrase is replaced with a generic
                            // busy notice instead of being shown as is.
                            if (res.Message.Contains("出现错误"))
                            {
                                CommonHelper.ShortToast("系统正忙，请稍后再试");
                                return;
                            }
                            else
                            {
                                CommonHelper.ShortToast(res.Message);
                                return;
                            }
                        }
                    }
                    // Cities are filled only on success. After a failure the picker stays empty.
                    cityPicker.ItemsSource = res.Data;
                    // Items are shown by their Name property; SelectedItem is still the whole Area
                    // object, which the search handler casts back.
                    cityPicker.ItemDisplayBinding = new Binding("Name");
                }
            };
            // Province sits in column 0 and city in column 2; column 1 is left empty in this row.
            grid.Children.Add(provincePicker, 0, 6);
            grid.Children.Add(cityPicker, 2, 6);
            grid.Children.Add(new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.FromHex("#D8D8DA")
            }, 0, 3, 7, 8);

            //资源状态
            grid.Children.Add(new StackLayout
            {
                Children={
                    //资源状态筛选框
                    new Label
                    {
                        Text = "资源状态",
                        VerticalOptions=LayoutOptions.FillAndExpand,
                        VerticalTextAlignment=TextAlignment.Center
                    }
                },
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10,0,0,0),
                Spacing = 0,
                BackgroundColor = Color.FromHex("#D8D8DA")
            }, 0, 3, 8, 9);
            grid.Children.Add(new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.FromHex("#D8D8DA")
            }, 0, 3, 9, 10);

            //四个checkbox
            var noStateLabel = new Label
            {
                Text = "未标记",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // All four status boxes start checked, and reset returns them to checked, so by
            // default every status tag is sent.
            var noStatecb = new CheckBox { IsChecked = true };
            var validLabel = new Label
            {
                Text = "有效",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            var validcb = new CheckBox { IsChecked = true };
            var invalidLabel = new Label
            {
                Text = "无效",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            var invalidcb = new CheckBox { IsChecked = true };
            var determinLabel = new Label
            {
                Text = "待定",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            var determincb = new CheckBox { IsChecked = true };
            //分类checkbox
            grid.Children.Add(new StackLayout
            {
                Children={
                    noStatecb,
                    noStateLabel,
                    determincb,
                    determinLabel,
                    validcb,
                    validLabel,
                    invalidcb,
                    invalidLabel
                },
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            }, 0, 3, 10, 11);

            var resetLabel = new Label{
                Text = "重置",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#559EE8")
            };
            var resetTap = new TapGestureRecognizer();
            // Restores the controls to their starting state; the city picker's selection is
            // cleared, but its item list from the last province stays loaded.
            resetTap.Tapped += (sender,args)=>
            {
                provincePicker.SelectedIndex = -1;
                cityPicker.SelectedIndex = -1;
                dateStartPicker.CleanDate();
                dateEndPicker.CleanDate();
                noStatecb.IsChecked = true;
                validcb.IsChecked = true;
                invalidcb.IsChecked = true;
                determincb.IsChecked = true;
            };
            resetLabel.GestureRecognizers.Add(resetTap);

            // The one-pixel box sits in the Auto middle column of the bottom row, between reset
            // and search.
            var divider = new BoxView{ WidthRequest = 1,Color = Color.FromHex("#D8D8DA") };

            var searchLabel = new Label{
                Text= "搜索",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#559EE8")
            };
            var searchTap = new TapGestureRecognizer();
            // Reads every control at tap time; nothing is cached between taps, so the sent model
            // always reflects what is on screen.
            searchTap.Tapped += async(sender,args)=>{
                long? id = null;
                long? cityid = null;
                // Both dates are read from Date first and nulled below when the picker shows its
                // placeholder.
                DateTime? dateStart = dateStartPicker.Date,dateEnd = dateEndPicker.Date;
                if(provincePicker.SelectedItem != null)
                {
                    // The selected item is cast to Area, which holds because ItemsSource is filled
                    // with the response's Area data.
                    Area area = (Area)provincePicker.SelectedItem;
                    id = Convert.ToInt64(area.Id);
                }
                if(cityPicker.SelectedItem != null)
                {
                    Area area = (Area)cityPicker.SelectedItem;
                    cityid = Convert.ToInt64(area.Id);
                }
                // A picker whose Format equals its PlaceHolder counts as having no date, so that
                // bound is sent as null. For example, with only an end date picked, dateStart
                // becomes null and dateEnd keeps its value.
                if(dateStartPicker.Format == dateStartPicker.PlaceHolder)
                {
                    dateStart = null;
                }
                if(dateEndPicker.Format == dateEndPicker.PlaceHolder)
                {
                    dateEnd = null;
                }
                SearchModel searchModel;
                // Dialed searches fill LastDialedTimeStart and LastDialedTimeEnd; the rest fill
                // AssignStartTime and AssignEndTime. Keyword and region are set the same way in
                // both.
                if(isDialed)
                {
                    searchModel = new SearchModel { SearchKey = searchEntry.Text, LastDialedTimeStart = dateStart, LastDialedTimeEnd = dateEnd, ProvinceId = id, CityId = cityid };
                }
                else
                {
                    searchModel = new SearchModel{ SearchKey = searchEntry.Text, AssignStartTime = dateStart, AssignEndTime = dateEnd, ProvinceId = id,CityId = cityid };
                }
                // Tag numbers follow the checkbox, not its screen position: unmarked 0, valid 1,
                // invalid 2, pending 3. Unchecking only the valid box gives [0, 2, 3]; unchecking
                // all four sends an empty list.
                var tags = new List<int>();
                // The row shows the boxes in the order unmarked, pending, valid, invalid, while
                // the tags are added in numeric order.
                if(noStatecb.IsChecked) { tags.Add(0); }
                if(validcb.IsChecked) { tags.Add(1); }
                if(invalidcb.IsChecked) { tags.Add(2); }
                if(determincb.IsChecked) { tags.Add(3); }
                searchModel.AppTags=tags;
                // Subscribers must listen for sender type CustomerResourceSearch with the matching
                // name, DialedSearch or Search, and a SearchModel argument.
                MessagingCenter.Send(this, isDialed?"DialedSearch":"Search",searchModel);
                // The message is sent before the pop, so subscribers receive the filter while this
                // page is still on the stack.
                await Navigation.PopAsync();
            };
            searchLabel.GestureRecognizers.Add(searchTap);

            // Outer row 0 is a 9-star row holding the filter grid across all three columns, which
            // pushes the divider and the bottom action row to the foot of the page.
            outerGrid.Children.Add(grid, 0, 3, 0, 1);
            outerGrid.Children.Add(new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.FromHex("#D8D8DA")
            }, 0, 3, 1, 2);
            // Reset and search share the two star columns equally, with the divider in the Auto
            // column between them.
            outerGrid.Children.Add(resetLabel, 0, 2);
            outerGrid.Children.Add(divider, 1, 2);
            outerGrid.Children.Add(searchLabel, 2, 2);

            // The header sits on top and the outer grid below it, with no spacing so the dividers
            // touch the bands.
            Content = new StackLayout
            {
                Children = {
                    header,
                    outerGrid
                },
                Spacing = 0
            };
            InitializeComponent();
        }
        /// <summary>
        /// The override is async void because it awaits the province request before finishing.
        /// </summary>
        protected override async void OnAppearing()
        {
            // The flag makes returning to this page skip the province request, and the loaded list
            // and any selection are kept.
            if(isFirstTime)
            { 
                BaseListResponseModel<Area> res;
                try
                {
                    res = await ApiService.GetProvincePageList(Token);
                }
                catch (Exception ex)
                {
                    // The flag is cleared on every failure path as well, so a failed load is not
                    // retried when the page reappears; the province picker then stays empty.
                    isFirstTime = false;
                    await CommonHelper.HandleException(ex);
                    return;
                }
                // These branches handle the same error codes and messages as the city request in
                // the constructor.
                if (!res.IsSuccess)
                {
                    if (res.ErrorCode == ResponseCodeEnum.ErrorCode)
                    {
                        CommonHelper.ShortToast(res.Message);
                        isFirstTime = false;
                        return;
                    }
                    else if (res.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                    {
                        CommonHelper.ShortToast("登录状态失效，请重新登录");
                        CommonHelper.ClearSessionInfo();
                        isFirstTime = false;
                        return;
                    }
                    else
                    {
                        if (res.Message.Contains("出现错误"))
                        {
                            CommonHelper.ShortToast("系统正忙，请稍后再试");
                            isFirstTime = false;
                            return;
                        }
                        else
                        {
                            CommonHelper.ShortToast(res.Message);
                            isFirstTime = false;
                            return;
                        }
                    }
                }
                // Filling the items does not select a province, so the city request waits until
                // the user picks one.
                provincePicker.ItemsSource = res.Data;
                provincePicker.ItemDisplayBinding = new Binding("Name");
                isFirstTime = false;
            }
            base.OnAppearing();
        }
    }
}
