/*
 * Builds the online support page, which shows a hosted chat site in a WebView that becomes the
 * whole page body, and makes a tap on backView leave the page.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using Xamarin.Forms;
using TelmeVia.Helpers;
using TelmeVia.Services;
using TelmeVia.CustomControl;
using System.Transactions;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
namespace TelmeVia.Mine
{    
	/// <summary>
	/// 在线客服
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OnlineSupportStaffPage : CustomContentPage
	{
		public OnlineSupportStaffPage() : base("在线客服", null)
        {   
            var navigationBack = new TapGestureRecognizer();
            // The tap does nothing on an empty stack, and pops only when this page type is on top,
            // so a tap after navigation has moved on does not pop another page.
            navigationBack.Tapped += async (object sender, EventArgs async) =>
            {
                if (Navigation.NavigationStack.Count == 0)
                {
                    return;
                }

                if (Navigation.NavigationStack.Last().GetType() == typeof(OnlineSupportStaffPage))
                { 
                    await Navigation.PopAsync();
                }
            };
            backView.GestureRecognizers.Add(navigationBack);
            var web = new WebView();
            web.Source = "https://tb.53kf.com/code/client/YOUR_53KF_CLIENT_ID/1";
            // Setting Content replaces the page body with the WebView.
            this.Content = web;
            InitializeComponent();
        }
    }
}
