/*
 * Declares one method that updates the app from the given URL.
 */
namespace TelmeVia.Services
{
    public interface IUpdateAppService
    {
        void UpdateApp(string url);
    }
}
