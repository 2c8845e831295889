// Stand-in for the Acr.UserDialogs package (not served by any registry here): the members the app calls.
// A confirmation goes through Xamarin.Forms' own Page.DisplayAlert on the current main page, so whatever
// host answers alerts answers these too; the loading mask is written to the console.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black,
        None,
        Gradient
    }

    public class ConfirmConfig
    {
        public string Title { get; set; } = "";
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Cancel";
    }

    public interface IUserDialogs
    {
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        Task<bool> ConfirmAsync(ConfirmConfig config);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogs();

        bool loading;

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            loading = true;
            Console.WriteLine("[loading] " + title);
        }

        public void HideLoading()
        {
            if (loading)
            {
                loading = false;
                Console.WriteLine("[loading done]");
            }
        }

        public Task<bool> ConfirmAsync(ConfirmConfig config)
        {
            return Application.Current.MainPage.DisplayAlert(config.Title, config.Message, config.OkText, config.CancelText);
        }
    }
}
