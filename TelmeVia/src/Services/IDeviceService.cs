/*
 * Declares one method that returns the device's identifier as a string.
 */
namespace TelmeVia.Services
{
    public interface IDeviceService
    {
        string GetDeviceId();
    }
}
