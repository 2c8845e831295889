namespace TelmeVia.Services
{
    /// <summary>
    /// Platform service that shows a long or short toast message.
    /// </summary>
    public interface IToastService
    {
        /// <summary>
        /// 长的
        /// </summary>
        void LongToast(string message);
        /// <summary>
        /// 短的
        /// </summary>
        void ShortToast(string message);
    }
}
