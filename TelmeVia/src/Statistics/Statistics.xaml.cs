/*
 * Builds a call-statistics page in code: five tiles bound to the Entry of one
 * CallTrafficViewModel, a selector row with three period circles, and a switch whose state picks
 * the last argument of the request. Every load goes through ApiService.GetReportCountTraffic with
 * a period of "1", "2" or "3" and 0 when the switch is on or 1 when it is off. The last record of
 * the answer, or a zero record when the list is empty, becomes Entry. Loads are started by the
 * page appearing, pull-to-refresh, a switch toggle or a circle tap. All but the appearance share
 * lastClickTime as a 3000 ms throttle. isKeep lets the switch handler ignore the Toggled event
 * raised when it flips the switch back itself.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelmeVia.Services;
using TelmeVia.Utilities;
using TelmeVia.Helpers;
using TelmeVia.CustomControl;
using Acr.UserDialogs;
using TelmeVia.ViewModel;
using XFShapeView;
using TelmeVia.Model;
using TelmeVia.Utilities.Enum;
using Xamarin.Essentials;

namespace TelmeVia.Statistics
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Statistics : BaseContentPage
    {
        #region [private data]
        /// <summary>
        /// Value labels of the five tiles, top to bottom. Each is bound in the constructor to one
        /// field of callTrafficViewModel.Entry, so they change through binding and are never
        /// assigned text in this code.
        /// </summary>
        Label callCount;
        Label callSuccessCount;
        Label dialLength;
        Label dialAvaLength;
        Label dialRateLength;
        bool isFirstTime;
        /// <summary>
        /// The page's BindingContext. Every load path writes its Entry and no other member.
        /// </summary>
        CallTrafficViewModel callTrafficViewModel;

        /// <summary>
        /// The three period circles. The one matching circle carries the selected colours and the
        /// other two the unselected ones; every path that changes circle sets the colours of all
        /// three.
        /// </summary>
        ShapeView curDayS, curWeekS, curMonthS;
        /// <summary>
        /// Its IsRefreshing flag is also read by the switch handler, so the refresh command can set
        /// the switch without a second request.
        /// </summary>
        RefreshView refreshView;
        /// <summary>
        /// On sends 0 as the request's last argument and off sends 1. The taps and OnAppearing read
        /// its state; the refresh command forces it off.
        /// </summary>
        Switch allSwitch;
        /// <summary>
        /// Time of the last accepted action from the switch, a circle tap or a pull-to-refresh;
        /// another of these within 3000 ms is refused. Null means no throttle, and failure paths
        /// set it back to null so a retry is allowed at once.
        /// </summary>
        DateTime? lastClickTime = null;
        /// <summary>
        /// Set just before the code writes allSwitch.IsToggled itself. The Toggled event raised by
        /// that write sees it, clears it and returns, so the revert sends no request.
        /// </summary>
        bool isKeep;
        /// <summary>
        /// Period passed to the request: "1", "2" or "3" for curDayS, curWeekS and curMonthS. A tap
        /// changes it only after a successful answer, while the refresh command and OnAppearing set
        /// it to "1" before loading.
        /// </summary>
        string circle;
        #endregion

        #region [constructor]
        /// <summary>
        /// Creates the view model, builds the whole layout and wires every handler. Handlers close
        /// over the fields above, so they all see the same circle, lastClickTime and isKeep.
        /// </summary>
        public Statistics()
        {
            isFirstTime = true;
            callTrafficViewModel = new CallTrafficViewModel(null);
            // The tiles bind through this one instance from the start; every load replaces its
            // Entry, so figures show whichever load succeeds first.
            this.BindingContext = callTrafficViewModel;
            // Starts on period "1", which matches curDayS being the only circle given the selected
            // colours below.
            circle = "1";
            BackgroundColor = Color.FromHex(ColorEnum.TabChildBackColor);

            // Runs before the code-built layout exists; at the end of the constructor Content is
            // replaced by the stack holding the refresh view.
            InitializeComponent();

            // Selector row, 30 high. Columns 1, 3 and 5 (Auto) take the circles, 2 and 4 (Star)
            // the connecting lines, 6 (Auto) the switch group. The empty Star columns 0 and 7 pad
            // both sides, and the four Star columns split the spare width equally.
            var circleSelectGrid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute)}
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition{ Width= new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition{ Width = new GridLength(1,GridUnitType.Auto)},
                    new ColumnDefinition{ Width= new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition{ Width = new GridLength(1,GridUnitType.Auto)},
                    new ColumnDefinition{ Width= new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition{ Width = new GridLength(1,GridUnitType.Auto)},
                    new ColumnDefinition{ Width = new GridLength(1,GridUnitType.Auto)},
                    new ColumnDefinition{ Width= new GridLength(1,GridUnitType.Star)},
                },
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // Every circle comes from CreateCircleShape in the unselected colours; only curDayS is
            // then given the selected colours, to match circle = "1".
            curDayS = CreateCircleShape(new Label { Text = "当天", TextColor = Color.White, FontSize = 10, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center });
            curDayS.BorderColor = Color.FromHex("#B3D5F4");
            curDayS.Color = Color.FromHex("#4D99E8");

            curWeekS = CreateCircleShape(new Label { Text = "本周", TextColor = Color.White, FontSize = 10, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center });
            curMonthS = CreateCircleShape(new Label { Text = "本月", TextColor = Color.White, FontSize = 10, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center });



            // Horizontal group of the subordinate caption and allSwitch, placed in column 6 of the
            // selector row with 10 of left padding.
            var subordinateGrid = new StackLayout()
            {
                Padding = new Thickness(10, 0, 0, 0),
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var subordinateLabel = new Label
            {
                Text = "下属",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            // Scale is 1 on Android and 0.8 on every other platform.
            allSwitch = new Switch
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                OnColor = Color.FromHex("#B3D5F4"),
                Scale = Device.RuntimePlatform == "Android" ? 1 : 0.8
            };

            // Reloads the current period with the new switch value. The guards run in order: own
            // revert (isKeep), a running pull-to-refresh, then the throttle. Only after all three
            // is lastClickTime stamped, so an ignored event never delays the next action.
            allSwitch.Toggled += async (sender, args) =>
            {
                // Event raised by one of this handler's own reverts: clear the flag so the next
                // real toggle is handled, and send nothing.
                if (isKeep)
                {
                    isKeep = false;
                    return;
                }

                // While a pull-to-refresh runs, the toggle is ignored and no request starts.
                if (refreshView.IsRefreshing)
                {
                    return;
                }
                // Example: a toggle 1200 ms after a circle tap is refused; one 3500 ms later
                // passes.
                if (lastClickTime != null)
                {
                    if (DateTime.Now.Subtract((DateTime)lastClickTime).TotalMilliseconds < 3000)
                    {
                        CommonHelper.ShortToast("操作太快了，请稍等片刻吧");
                        // Undo the flip the user just made so the switch keeps showing what the
                        // figures are for. isKeep is set first, so the echo event from this write
                        // returns at the top.
                        isKeep = true;
                        allSwitch.IsToggled = !allSwitch.IsToggled;
                        return;
                    }
                }
                // Stamped before the request, so during a slow load any second action is refused
                // until 3000 ms have passed from here.
                lastClickTime = DateTime.Now;


                // args.Value is the new state. On sends 0; the else branch is the same flow with 1
                // and a different thumb colour.
                if (args.Value)
                {

                    // Masked loading dialog; every exit of this branch hides it.
                    UserDialogs.Instance.ShowLoading("", MaskType.Black);
                    BaseListResponseModel<CallTraffic> response = null;

                    try
                    {
                        // Without network no request is sent. The switch is flipped back through
                        // isKeep and lastClickTime cleared, so the figures and switch still agree
                        // and the user can retry at once.
                        if (CommonHelper.CheckHasNetwork())
                        {
                            response = await ApiService.GetReportCountTraffic(PersonalData, circle, Token, 0);
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            isFirstTime = false;
                            lastClickTime = null;
                            isKeep = true;
                            allSwitch.IsToggled = !allSwitch.IsToggled;
                            CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception from the request gets the same revert as no network, and
                        // then CommonHelper.HandleException is awaited to report it.
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        lastClickTime = null;
                        isKeep = true;
                        allSwitch.IsToggled = !allSwitch.IsToggled;
                        await CommonHelper.HandleException(e);
                        return;
                    }

                    // A failed answer reverts the switch first, then picks one message. ErrorCode
                    // shows the server text, TokenExpeiredCode shows a login toast and calls
                    // ClearSessionInfo, and a server text containing the matched phrase is
                    // replaced by a fixed busy toast. Any other failure shows the server text.
                    if (!response.IsSuccess)
                    {
                        lastClickTime = null;
                        isKeep = true;
                        allSwitch.IsToggled = !allSwitch.IsToggled;
                        if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                        {
                            CommonHelper.ShortToast(response.Message);
                            UserDialogs.Instance.HideLoading();
                            isFirstTime = false;
                            return;
                        }
                        if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                        {
                            CommonHelper.ShortToast("登录状态失效，请重新登录");
                            UserDialogs.Instance.HideLoading();
                            CommonHelper.ClearSessionInfo();
                            isFirstTime = false;
                            return;
                        }
                        if (response.Message.Contains("出现错误"))
                        {
                            CommonHelper.ShortToast("系统正忙，请稍后再试");
                            UserDialogs.Instance.HideLoading();
                            isFirstTime = false;
                            return;
                        }
                        CommonHelper.ShortToast(response.Message);
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        return;
                    }
                    // The answer is a list and only its last record is shown. An empty list gives
                    // a record with zero counts and durations, so the tiles show 0 instead of the
                    // previous figures.
                    CallTraffic callTraffic = response.Data.LastOrDefault();
                    if (callTraffic == null)
                    {
                        callTraffic = new CallTraffic
                        {
                            TotalCount = 0,
                            SuccessCount = 0,
                            TotalBillsec = 0,
                            CallAvgBillsec = 0

                        };
                    }
                    // Entry is written before the loader is hidden. The thumb colour is set only
                    // on this success path, so a reverted toggle keeps its earlier thumb colour.
                    callTrafficViewModel.Entry = callTraffic;
                    UserDialogs.Instance.HideLoading();
                    allSwitch.ThumbColor = Color.FromHex("#4D99E8");
                }
                else
                {
                    // Switch turned off: same guards and flow as the on branch, with 1 as the last
                    // argument.
                    UserDialogs.Instance.ShowLoading("", MaskType.Black);

                    BaseListResponseModel<CallTraffic> response = null;

                    try
                    {
                        if (CommonHelper.CheckHasNetwork())
                        {
                            // The period comes from circle, so a toggle keeps whichever circle is
                            // selected.
                            response = await ApiService.GetReportCountTraffic(PersonalData, circle, Token, 1);
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            isFirstTime = false;
                            lastClickTime = null;
                            isKeep = true;
                            allSwitch.IsToggled = !allSwitch.IsToggled;
                            CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        lastClickTime = null;
                        isKeep = true;
                        allSwitch.IsToggled = !allSwitch.IsToggled;
                        await CommonHelper.HandleException(e);
                        return;
                    }

                    if (!response.IsSuccess)
                    {
                        // Same order as the on branch: clear the throttle, revert the switch
                        // through isKeep, then choose the message.
                        lastClickTime = null;
                        isKeep = true;
                        allSwitch.IsToggled = !allSwitch.IsToggled;
                        if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                        {
                            CommonHelper.ShortToast(response.Message);
                            UserDialogs.Instance.HideLoading();
                            isFirstTime = false;
                            return;
                        }
                        if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                        {
                            CommonHelper.ShortToast("登录状态失效，请重新登录");
                            UserDialogs.Instance.HideLoading();
                            CommonHelper.ClearSessionInfo();
                            isFirstTime = false;
                            return;
                        }
                        if (response.Message.Contains("出现错误"))
                        {
                            CommonHelper.ShortToast("系统正忙，请稍后再试");
                            UserDialogs.Instance.HideLoading();
                            isFirstTime = false;
                            return;
                        }
                        CommonHelper.ShortToast(response.Message);
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        return;
                    }
                    // Last record, or the zero record for an empty list, as in the on branch.
                    CallTraffic callTraffic = response.Data.LastOrDefault();
                    if (callTraffic == null)
                    {
                        callTraffic = new CallTraffic
                        {
                            TotalCount = 0,
                            SuccessCount = 0,
                            TotalBillsec = 0,
                            CallAvgBillsec = 0

                        };
                    }
                    callTrafficViewModel.Entry = callTraffic;
                    UserDialogs.Instance.HideLoading();
                    // Off thumb colour; the refresh command sets the same colour when it forces
                    // the switch off.
                    allSwitch.ThumbColor = Color.FromHex("#E0DCDC");

                }
            };

            subordinateGrid.Children.Add(subordinateLabel);
            subordinateGrid.Children.Add(allSwitch);

            // Circles and the two connecting lines go into row 0 at the columns laid out above;
            // columns 0 and 7 stay empty.
            circleSelectGrid.Children.Add(curDayS, 1, 0);
            // A 1-high line centred vertically that fills its Star column between two circles.
            circleSelectGrid.Children.Add(new BoxView { HeightRequest = 1, Color = Color.FromHex("#A6A6A6"), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand }, 2, 0);
            circleSelectGrid.Children.Add(curWeekS, 3, 0);
            circleSelectGrid.Children.Add(new BoxView { HeightRequest = 1, Color = Color.FromHex("#A6A6A6"), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand }, 4, 0);
            circleSelectGrid.Children.Add(curMonthS, 5, 0);
            circleSelectGrid.Children.Add(subordinateGrid, 6, 0);

            // Six equal Star rows: tiles in rows 0 to 4 and the selector row in 5, with 20 of top
            // padding and 10 between rows.
            var mainGrid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = new GridLength(1,GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(1,GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(1,GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(1,GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(1,GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(1,GridUnitType.Star)}
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition()
                },
                Padding = new Thickness(0, 20, 0, 0),
                RowSpacing = 10
            };


            // Display size in device-independent units, pixels divided by density. Example: 1080 ×
            // 2340 pixels at density 3 gives 360 × 780.
            var screenW = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
            var screenH = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density;
            double padding = 15;
            // Each tile is a tenth of the screen height tall, and wv insets its sides by a tenth
            // of the width. With 360 × 780, hv = 78 and wv = 36.
            var hv = screenH / 10;
            var wv = (screenW / 10);

            callCount = new Label();
            // Paths are relative to BindingContext, so each label follows whatever record Entry
            // holds.
            callCount.SetBinding(Label.TextProperty, "Entry.TotalCount");
            // Points span x from padding + wv to screenW − padding − wv and y from 0 to hv, with
            // top and bottom edges of equal length. With screenW 360 that is x 51 to 294, a width
            // of 243, inside a shape 360 wide.
            var dialCountS = CreateTrapezoidShape(hv, screenW,
                                 a: new Point(padding + wv, 0),
                                 b: new Point(screenW - padding - wv, 0),
                                 c: new Point(screenW - padding - wv, hv),
                                 d: new Point(padding + wv, hv),
                                 tap: null,
                                 backgroundColor: Color.FromHex("#4CA2DB"),
                                 desccontent: new Label { Text = "呼叫次数", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center },
                                 dataContent: callCount);

            // Same geometry as the first tile; only the colour, the caption and the bound field
            // differ.
            callSuccessCount = new Label();
            callSuccessCount.SetBinding(Label.TextProperty, "Entry.SuccessCount");
            var callSuccessCountS = CreateTrapezoidShape(hv, screenW,
                                 a: new Point(padding + wv, 0),
                                 b: new Point(screenW - padding - wv, 0),
                                 c: new Point(screenW - padding - wv, hv),
                                 d: new Point(padding + wv, hv),
                                 tap: null,
                                 backgroundColor: Color.FromHex("#52C6EB"),
                                 desccontent: new Label { Text = "呼叫接通数", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center },
                                 dataContent: callSuccessCount);

            dialLength = new Label();
            // TotalBillsec is shown through Converter.Sec2MinConverter, while the average tile
            // below binds CallAvgBillsec with no converter.
            dialLength.SetBinding(Label.TextProperty,
                                             new Binding("Entry.TotalBillsec",
                                                          converter: new Converter.Sec2MinConverter()));
            var totalMinS = CreateTrapezoidShape(hv, screenW,
                                 a: new Point(padding + wv, 0),
                                 b: new Point(screenW - padding - wv, 0),
                                 c: new Point(screenW - padding - wv, hv),
                                 d: new Point(padding + wv, hv),
                                 tap: null,
                                 backgroundColor: Color.FromHex("#7AE0E4"),
                                 desccontent: new Label { Text = "呼叫总时长(分钟)", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center },
                                 dataContent: dialLength);

            dialAvaLength = new Label();
            dialAvaLength.SetBinding(Label.TextProperty, "Entry.CallAvgBillsec");
            var totalSecS = CreateTrapezoidShape(hv, screenW,
                                 a: new Point(padding + wv, 0),
                                 b: new Point(screenW - padding - wv, 0),
                                 c: new Point(screenW - padding - wv, hv),
                                 d: new Point(padding + wv, hv),
                                 tap: null,
                                 backgroundColor: Color.FromHex("#A7E6B7"),
                                 desccontent: new Label { Text = "呼叫平均时长(秒)", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center },
                                 dataContent: dialAvaLength);

            dialRateLength = new Label();
            // CallSuccessRate is shown through Converter.DecimalConverter.
            dialRateLength.SetBinding(Label.TextProperty,
                                          new Binding("Entry.CallSuccessRate",
                                                       converter: new Converter.DecimalConverter()));
            var successionS = CreateTrapezoidShape(hv, screenW,
                                 a: new Point(padding + wv, 0),
                                 b: new Point(screenW - padding - wv, 0),
                                 c: new Point(screenW - padding - wv, hv),
                                 d: new Point(padding + wv, hv),
                                 tap: null,
                                 backgroundColor: Color.FromHex("#FBDA4F"),
                                 desccontent: new Label { Text = "呼叫接通率(%)", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center },
                                 dataContent: dialRateLength);

            // Tiles fill rows 0 to 4 in the order they were built, and the selector row takes the
            // last row.
            mainGrid.Children.Add(dialCountS, 0, 0);
            mainGrid.Children.Add(callSuccessCountS, 0, 1);
            mainGrid.Children.Add(totalMinS, 0, 2);
            mainGrid.Children.Add(totalSecS, 0, 3);
            mainGrid.Children.Add(successionS, 0, 4);
            mainGrid.Children.Add(circleSelectGrid, 0, 5);

            // Tap on curDayS runs the throttle first, then does nothing if circle is already "1",
            // then loads "1" with the switch's current value. Because the throttle comes first,
            // tapping the selected circle within 3000 ms of an action still shows the throttle
            // toast.
            var switchDayTap = new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {

                    if (lastClickTime != null)
                    {
                        if (DateTime.Now.Subtract((DateTime)lastClickTime).TotalMilliseconds < 3000)
                        {
                            CommonHelper.ShortToast("操作太快了，请稍等片刻吧");
                            return;
                        }
                    }

                    // Tapping the selected circle sends nothing and does not stamp lastClickTime.
                    if (this.circle == "1")
                    {
                        return;
                    }

                    lastClickTime = DateTime.Now;

                    // circle changes only with a successful answer, so after an error the stored
                    // period still matches the highlighted circle and the figures on screen.
                    UserDialogs.Instance.ShowLoading("", MaskType.Black);




                    BaseListResponseModel<CallTraffic> response = null;

                    try
                    {
                        if (CommonHelper.CheckHasNetwork())
                        {
                            // The period is a literal rather than circle, because circle is
                            // updated only after success. The switch state picks 0 or 1.
                            response = await ApiService.GetReportCountTraffic(PersonalData, "1", Token, allSwitch.IsToggled ? 0 : 1);
                        }
                        else
                        {
                            // No switch revert here, since the tap has changed nothing yet; only
                            // the loader and the throttle are reset.
                            UserDialogs.Instance.HideLoading();
                            isFirstTime = false;
                            lastClickTime = null;
                            CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        lastClickTime = null;
                        await CommonHelper.HandleException(e);
                        return;
                    }

                    if (!response.IsSuccess)
                    {
                        // Clearing the throttle lets the user tap again at once after a failed
                        // answer; the messages follow the same order as in the switch handler.
                        lastClickTime = null;
                        if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                        {
                            CommonHelper.ShortToast(response.Message);
                            UserDialogs.Instance.HideLoading();
                            isFirstTime = false;
                            return;
                        }
                        if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                        {
                            CommonHelper.ShortToast("登录状态失效，请重新登录");
                            UserDialogs.Instance.HideLoading();
                            CommonHelper.ClearSessionInfo();
                            isFirstTime = false;
                            return;
                        }
                        if (response.Message.Contains("出现错误"))
                        {
                            CommonHelper.ShortToast("系统正忙，请稍后再试");
                            UserDialogs.Instance.HideLoading();
                            isFirstTime = false;
                            return;
                        }
                        CommonHelper.ShortToast(response.Message);
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;

                        return;
                    }
                    // Last record, or a zero record when the list is empty.
                    CallTraffic callTraffic = response.Data.LastOrDefault();
                    if (callTraffic == null)
                    {
                        callTraffic = new CallTraffic
                        {
                            TotalCount = 0,
                            SuccessCount = 0,
                            TotalBillsec = 0,
                            CallAvgBillsec = 0

                        };
                    }
                    // Entry, circle and the circle colours are all written only here, after
                    // success, so they change together.
                    callTrafficViewModel.Entry = callTraffic;
                    this.circle = "1";
                    UserDialogs.Instance.HideLoading();

                    // Selected colours for curDayS, unselected for the other two.
                    curDayS.BorderColor = Color.FromHex("#B3D5F4");
                    curDayS.Color = Color.FromHex("#4D99E8");

                    curWeekS.BorderColor = Color.FromHex("#E0DCDC");
                    curWeekS.Color = Color.FromHex("#AAAAAA");

                    curMonthS.BorderColor = Color.FromHex("#E0DCDC");
                    curMonthS.Color = Color.FromHex("#AAAAAA");

                })
            };

            curDayS.GestureRecognizers.Add(switchDayTap);


            // Mirror of the day tap for period "2" and curWeekS; the three tap handlers differ
            // only in the period literal and which circle gets the selected colours.
            var switchWeekTap = new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {

                    if (lastClickTime != null)
                    {
                        if (DateTime.Now.Subtract((DateTime)lastClickTime).TotalMilliseconds < 3000)
                        {
                            CommonHelper.ShortToast("操作太快了，请稍等片刻吧");
                            return;
                        }
                    }

                    // Tapping the already selected week circle sends nothing.
                    if (this.circle == "2")
                    {
                        return;
                    }

                    lastClickTime = DateTime.Now;

                    UserDialogs.Instance.ShowLoading("", MaskType.Black);

                    BaseListResponseModel<CallTraffic> response = null;

                    try
                    {
                        if (CommonHelper.CheckHasNetwork())
                        {
                            // Period "2" as a literal; circle still holds the previous value until
                            // success.
                            response = await ApiService.GetReportCountTraffic(PersonalData, "2", Token, allSwitch.IsToggled ? 0 : 1);
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            isFirstTime = false;
                            // Throttle cleared so a retry is allowed at once after no network.
                            lastClickTime = null;
                            CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        lastClickTime = null;
                        await CommonHelper.HandleException(e);
                        return;
                    }

                    if (!response.IsSuccess)
                    {
                        // A failed answer leaves circle and the colours on the previous period.
                        lastClickTime = null;
                        if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                        {
                            CommonHelper.ShortToast(response.Message);
                            UserDialogs.Instance.HideLoading();
                            isFirstTime = false;
                            return;
                        }
                        if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                        {
                            CommonHelper.ShortToast("登录状态失效，请重新登录");
                            UserDialogs.Instance.HideLoading();
                            CommonHelper.ClearSessionInfo();
                            isFirstTime = false;
                            return;
                        }
                        if (response.Message.Contains("出现错误"))
                        {
                            CommonHelper.ShortToast("系统正忙，请稍后再试");
                            UserDialogs.Instance.HideLoading();
                            isFirstTime = false;
                            return;
                        }
                        CommonHelper.ShortToast(response.Message);
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;

                        return;
                    }
                    CallTraffic callTraffic = response.Data.LastOrDefault();
                    if (callTraffic == null)
                    {
                        callTraffic = new CallTraffic
                        {
                            TotalCount = 0,
                            SuccessCount = 0,
                            TotalBillsec = 0,
                            CallAvgBillsec = 0

                        };
                    }
                    // Period and Entry change together after success.
                    callTrafficViewModel.Entry = callTraffic;
                    this.circle = "2";
                    UserDialogs.Instance.HideLoading();

                    // curWeekS becomes the only circle with the selected colours.
                    curDayS.BorderColor = Color.FromHex("#E0DCDC");
                    curDayS.Color = Color.FromHex("#AAAAAA");

                    curWeekS.BorderColor = Color.FromHex("#B3D5F4");
                    curWeekS.Color = Color.FromHex("#4D99E8");

                    curMonthS.BorderColor = Color.FromHex("#E0DCDC");
                    curMonthS.Color = Color.FromHex("#AAAAAA");

                })
            };
            curWeekS.GestureRecognizers.Add(switchWeekTap);


            // Mirror of the day tap for period "3" and curMonthS.
            var switchMonthTap = new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {

                    if (lastClickTime != null)
                    {
                        if (DateTime.Now.Subtract((DateTime)lastClickTime).TotalMilliseconds < 3000)
                        {
                            CommonHelper.ShortToast("操作太快了，请稍等片刻吧");
                            return;
                        }

                    }

                    if (this.circle == "3")
                    {
                        return;
                    }

                    lastClickTime = DateTime.Now;

                    UserDialogs.Instance.ShowLoading("", MaskType.Black);




                    BaseListResponseModel<CallTraffic> response = null;

                    try
                    {
                        if (CommonHelper.CheckHasNetwork())
                        {
                            // Period "3" with the switch's current value.
                            response = await ApiService.GetReportCountTraffic(PersonalData, "3", Token, allSwitch.IsToggled ? 0 : 1);
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            isFirstTime = false;
                            lastClickTime = null;
                            CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        lastClickTime = null;
                        await CommonHelper.HandleException(e);
                        return;
                    }

                    if (!response.IsSuccess)
                    {
                        // Throttle cleared on a failed answer; circle keeps the previous period.
                        lastClickTime = null;
                        if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                        {
                            CommonHelper.ShortToast(response.Message);
                            UserDialogs.Instance.HideLoading();
                            isFirstTime = false;
                            return;
                        }
                        if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                        {
                            CommonHelper.ShortToast("登录状态失效，请重新登录");
                            UserDialogs.Instance.HideLoading();
                            CommonHelper.ClearSessionInfo();
                            isFirstTime = false;
                            return;
                        }
                        if (response.Message.Contains("出现错误"))
                        {
                            CommonHelper.ShortToast("系统正忙，请稍后再试");
                            UserDialogs.Instance.HideLoading();
                            isFirstTime = false;
                            return;
                        }
                        CommonHelper.ShortToast(response.Message);
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;

                        return;
                    }
                    CallTraffic callTraffic = response.Data.LastOrDefault();
                    if (callTraffic == null)
                    {
                        callTraffic = new CallTraffic
                        {
                            TotalCount = 0,
                            SuccessCount = 0,
                            TotalBillsec = 0,
                            CallAvgBillsec = 0

                        };
                    }
                    // Month selected only after the data arrived.
                    callTrafficViewModel.Entry = callTraffic;
                    this.circle = "3";
                    UserDialogs.Instance.HideLoading();

                    curDayS.BorderColor = Color.FromHex("#E0DCDC");
                    curDayS.Color = Color.FromHex("#AAAAAA");

                    curWeekS.BorderColor = Color.FromHex("#E0DCDC");
                    curWeekS.Color = Color.FromHex("#AAAAAA");

                    // curMonthS becomes the only circle with the selected colours.
                    curMonthS.BorderColor = Color.FromHex("#B3D5F4");
                    curMonthS.Color = Color.FromHex("#4D99E8");


                })
            };
            curMonthS.GestureRecognizers.Add(switchMonthTap);

            // Pull-to-refresh around a ScrollView holding mainGrid. The view shows its own
            // indicator, so the refresh command clears IsRefreshing and does not use the loading
            // dialog.
            refreshView = new RefreshView
            {
                Content = new ScrollView { Content = mainGrid }
            };

            // Resets to period "1" with the switch off, then loads. Unlike the taps, the reset
            // happens before the request, so it stays even when the load fails.
            refreshView.Command = new Command(async () =>
            {
                // IsRefreshing has to be cleared on this early return too, or the spinner started
                // by the pull would keep running.
                if (lastClickTime != null)
                {
                    if (DateTime.Now.Subtract((DateTime)lastClickTime).TotalMilliseconds < 3000)
                    {
                        CommonHelper.ShortToast("操作太快了，请稍等片刻吧");
                        refreshView.IsRefreshing = false;
                        return;
                    }
                }

                lastClickTime = DateTime.Now;


                // Set before the request because the request below reads circle.
                this.circle = "1";

                curDayS.BorderColor = Color.FromHex("#B3D5F4");
                curDayS.Color = Color.FromHex("#4D99E8");

                curWeekS.BorderColor = Color.FromHex("#E0DCDC");
                curWeekS.Color = Color.FromHex("#AAAAAA");

                curMonthS.BorderColor = Color.FromHex("#E0DCDC");
                curMonthS.Color = Color.FromHex("#AAAAAA");

                // With IsRefreshing already true, the Toggled handler returns early. Neither
                // isKeep nor a second request comes into play, so the thumb colour is set here.
                allSwitch.IsToggled = false;
                allSwitch.ThumbColor = Color.FromHex("#E0DCDC");

                BaseListResponseModel<CallTraffic> response = null;

                try
                {
                    if (CommonHelper.CheckHasNetwork())
                    {
                        // Always 1, matching the switch just forced off.
                        response = await ApiService.GetReportCountTraffic(PersonalData, circle, Token, 1);
                    }
                    else
                    {
                        // Every exit of this command sets IsRefreshing to false to stop the
                        // spinner.
                        refreshView.IsRefreshing = false;
                        isFirstTime = false;
                        lastClickTime = null;
                        CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                        return;
                    }
                }
                catch (Exception e)
                {
                    refreshView.IsRefreshing = false;
                    isFirstTime = false;
                    lastClickTime = null;
                    await CommonHelper.HandleException(e);
                    return;
                }

                if (!response.IsSuccess)
                {
                    // Throttle cleared on failure; the period and switch reset above remain.
                    lastClickTime = null;
                    if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                    {
                        CommonHelper.ShortToast(response.Message);
                        isFirstTime = false;
                        refreshView.IsRefreshing = false;
                        return;
                    }
                    if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                    {
                        CommonHelper.ShortToast("登录状态失效，请重新登录");
                        CommonHelper.ClearSessionInfo();
                        isFirstTime = false;
                        refreshView.IsRefreshing = false;
                        return;
                    }
                    if (response.Message.Contains("出现错误"))
                    {
                        CommonHelper.ShortToast("系统正忙，请稍后再试");
                        isFirstTime = false;
                        refreshView.IsRefreshing = false;
                        return;
                    }
                    CommonHelper.ShortToast(response.Message);
                    isFirstTime = false;
                    refreshView.IsRefreshing = false;
                    return;
                }
                // Last record, or a zero record when the list is empty.
                var callTraffic = response.Data.LastOrDefault();
                if (callTraffic == null)
                {
                    callTraffic = new CallTraffic
                    {
                        TotalCount = 0,
                        SuccessCount = 0,
                        TotalBillsec = 0,
                        CallAvgBillsec = 0

                    };
                }
                callTrafficViewModel.Entry = callTraffic;
                // The spinner stops only after Entry holds the new record.
                refreshView.IsRefreshing = false;
            });

            // The refresh view is the only child, and this layout replaces whatever
            // InitializeComponent set as Content.
            var mainLayout = new StackLayout();
            mainLayout.Children.Add(refreshView);


            Content = mainLayout;
        }
        #endregion

        #region [private methods]

        /// <summary>
        /// Runs every time the page appears. It resets the period to today and reloads with or
        /// without subordinates as the switch shows. It does not read or stamp lastClickTime.
        /// </summary>
        protected override async void OnAppearing()
        {
            // Set before the request because the call below reads circle; the colours follow so
            // the selection matches.
            circle = "1";
            curDayS.BorderColor = Color.FromHex("#B3D5F4");
            curDayS.Color = Color.FromHex("#4D99E8");

            curWeekS.BorderColor = Color.FromHex("#E0DCDC");
            curWeekS.Color = Color.FromHex("#AAAAAA");

            curMonthS.BorderColor = Color.FromHex("#E0DCDC");
            curMonthS.Color = Color.FromHex("#AAAAAA");

            UserDialogs.Instance.ShowLoading("", MaskType.Black);

            BaseListResponseModel<CallTraffic> response = null;

            try
            {
                if (CommonHelper.CheckHasNetwork())
                {
                    // Reads the switch as it stands, so coming back to the page keeps the last
                    // subordinate choice.
                    response = await ApiService.GetReportCountTraffic(PersonalData, circle, Token, allSwitch.IsToggled ? 0 : 1);
                }
                else
                {
                    // Without network the loader is hidden and the tiles keep their figures.
                    UserDialogs.Instance.HideLoading();
                    isFirstTime = false;
                    CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                    return;
                }
            }
            catch (Exception e)
            {
                // Exceptions are passed to CommonHelper.HandleException after the loader is
                // hidden.
                UserDialogs.Instance.HideLoading();
                isFirstTime = false;
                await CommonHelper.HandleException(e);
                return;
            }

            // On any failure here the tiles keep what they showed, empty on the first appearance,
            // until a later load succeeds.
            if (!response.IsSuccess)
            {
                if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                {
                    CommonHelper.ShortToast(response.Message);
                    UserDialogs.Instance.HideLoading();
                    isFirstTime = false;
                    return;
                }
                // An expired login also calls ClearSessionInfo after the toast.
                if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                {
                    CommonHelper.ShortToast("登录状态失效，请重新登录");
                    UserDialogs.Instance.HideLoading();
                    CommonHelper.ClearSessionInfo();
                    isFirstTime = false;
                    return;
                }
                if (response.Message.Contains("出现错误"))
                {
                    CommonHelper.ShortToast("系统正忙，请稍后再试");
                    UserDialogs.Instance.HideLoading();
                    isFirstTime = false;
                    return;
                }
                CommonHelper.ShortToast(response.Message);
                UserDialogs.Instance.HideLoading();
                isFirstTime = false;
                return;
            }
            // Last record, or a zero record so the tiles show 0 for an empty list.
            var callTraffic = response.Data.LastOrDefault();
            if (callTraffic == null)
            {
                callTraffic = new CallTraffic
                {
                    TotalCount = 0,
                    SuccessCount = 0,
                    TotalBillsec = 0,
                    CallAvgBillsec = 0

                };
            }
            // Entry is written before the loader is hidden.
            callTrafficViewModel.Entry = callTraffic;
            UserDialogs.Instance.HideLoading();

            base.OnAppearing();
        }

        /// <summary>
        /// Builds one tile: a custom ShapeView of height × width, filled with backgroundColor,
        /// whose outline is the polygon a, b, c, d. It holds a vertical stack of dataContent above
        /// a caption strip carrying desccontent. dataContent is changed in place, and tap is added
        /// to the tile's gestures.
        /// </summary>
        private ShapeView CreateTrapezoidShape(double height, double width, Point a, Point b, Point c, Point d, TapGestureRecognizer tap, Color backgroundColor, View desccontent = null, View dataContent = null)
        {
            // The caption strip takes the length of the bottom edge, c.X − d.X; with the
            // constructor's points and screenW 360 that is 294 − 51 = 243.
            var bottomWidth = c.X - d.X;
            dataContent.VerticalOptions = LayoutOptions.EndAndExpand;
            dataContent.HorizontalOptions = LayoutOptions.Center;
            // A top margin of a third of the tile height pushes the value down; with height 78 it
            // is 26.
            dataContent.Margin = new Thickness(0, height / 3, 0, 0);
            // The inner strip is height / 3 tall, a rectangle from x 1 to bottomWidth, held at the
            // bottom of the stack by EndAndExpand, with no spacing between it and the value.
            var shape = new ShapeView
            {
                CornerRadius = 5,
                HeightRequest = height,
                WidthRequest = width,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                ShapeType = ShapeType.Custom,
                Points = new ObservableCollection<Point>() { a, b, c, d },
                Content = new StackLayout
                {
                    Children ={
                        dataContent,
                        new ShapeView
                        {
                            HeightRequest = height /3,
                            WidthRequest = bottomWidth,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.EndAndExpand,
                            ShapeType = ShapeType.Custom,
                            Points = new ObservableCollection<Point>() {new Point(1, height / 3), new Point(bottomWidth, height / 3), new Point(bottomWidth, 0), new Point(1, 0)},
                            Content = desccontent

                        }
                    },
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0
                },
                Color = backgroundColor

            };

            shape.GestureRecognizers.Add(tap);
            return shape;
        }


        /// <summary>
        /// Builds a 25 × 25 circle with a 2-wide border around content, in the unselected colours.
        /// The taps, the refresh command and OnAppearing recolour it to mark the selection.
        /// </summary>
        private ShapeView CreateCircleShape(View content)
        {
            var shape = new ShapeView
            {
                HeightRequest = 25,
                WidthRequest = 25,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                ShapeType = ShapeType.Circle,
                Color = Color.FromHex("#AAAAAA"),
                BorderWidth = 2,
                BorderColor = Color.FromHex("#E0DCDC"),
                Content = content
            };

            return shape;
        }
        #endregion
    }
}
