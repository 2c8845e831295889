/*
 * Wraps a server reply carrying a single payload of type T, with a success flag, error details and
 * optional paging counts.
 */
namespace TelmeVia.Model
{
    public class BaseResponseModel<T>
    {
        public bool IsSuccess { get; set; }
        public string ErrorCode { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }

        public int? Total { get; set; }
        public int? PageIndex { get; set; }
        public int? PageSize { get; set; }
        public int? PageCount { get; set; }
    }
}
