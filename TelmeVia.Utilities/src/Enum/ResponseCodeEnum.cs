/*
 * Response code strings: 1000 success, 2000 error, 99999 expired token.
 */
namespace TelmeVia.Utilities.Enum
{
    /// <summary>
    /// 返回Code
    /// </summary>
    public static class ResponseCodeEnum
    {
        public const string ErrorCode = "2000";
        public const string SuccessCode = "1000";
        public const string TokenExpeiredCode = "99999";
    }
}
