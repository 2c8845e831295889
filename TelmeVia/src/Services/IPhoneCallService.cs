/*
 * Declares one method that places a phone call to the given number.
 */
namespace TelmeVia.Services
{
    public interface IPhoneCallService
    {
        void MakeQuickCall(string phoneNumber);
    }
}
