/*
 * Wraps a server reply whose payload is a list, with a success flag, an error code, a message, the
 * items and optional paging counts.
 */
using System.Collections.Generic;

namespace TelmeVia.Model
{
    public class BaseListResponseModel<T>
    {
        public bool IsSuccess { get; set; }
        public string ErrorCode { get; set; }
        public string Message { get; set; }
        public List<T> Data { get; set; }
        public int? Total { get; set; }
        public int? PageIndex { get; set; }
        public int? PageSize { get; set; }
        public int? PageCount { get; set; }
    }
}
