/*
 * Wraps the app's server endpoints as static async calls that each return the server's typed
 * response model. Most methods build a relative path that carries the caller's token in the query
 * string. They serialize an anonymous object or a model with ToJson as the body, or send a null
 * body, and post it through HttpHelper.HttpPostAsync. GetLatestVersion uses
 * HttpHelper.HttpGetAsync instead. AddLog and UpdateAvatar skip HttpHelper and build their own
 * RestSharp client on SettingsHelper.UrlBase. No state is kept between calls; SettingsHelper
 * values such as Code, CallCenterApi and UrlBase are read fresh on each call.
 */
using TelmeVia.Utilities;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using TelmeVia.Helpers;
using Polly;
using TelmeVia.Model;
using RestSharp;
using Xamarin.Essentials;

namespace TelmeVia.Services
{
    public static class ApiService
    {
        /// <summary>
        /// Unlike almost every other call, no token goes in the path, and the body carries
        /// SettingsHelper.Code together with the credentials and the login type.
        /// </summary>
        public static async Task<BaseResponseModel<PersonalData>> Login(string companyUser, string userName, string password, string loginType)
        {
            string path = "api/UserInfo/Login";
            // The anonymous object's member names, such as pwd and companyUser, become the body's
            // field names when ToJson serializes it, so renaming a member changes what the server
            // receives.
            var data = new { userName = userName, pwd= password, companyUser = companyUser,code=SettingsHelper.Code,loginType= loginType }.ToJson();
           return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<PersonalData>>(path, data);
        }

        /// <summary>
        /// userId is accepted but is not sent. The key goes in the query string, only paging
        /// values go in the body.
        /// </summary>
        public static async Task<BaseListResponseModel<LinkMan>> GetLinkMen(long userId, string key, string token,int pageSize,int pageIndex)
        {
            // The token is appended unescaped while the search key goes through
            // WebUtility.UrlEncode.
            string path = "api/CustomerContacts/GetCustomerConPageList?token=" + token + "&searchKey=" + WebUtility.UrlEncode(key);
           
            var data = new { pageIndex = pageIndex, pageSize = pageSize}.ToJson();

            return await Helpers.HttpHelper.HttpPostAsync<BaseListResponseModel<LinkMan>>(path,data);
         }

        /// <summary>
        /// userId goes in the body here, next to the fixed flags isMine=0 and isApp=1, while paging
        /// works as in the contact list call.
        /// </summary>
        public static async Task<BaseListResponseModel<CustomerData>> GetCustomers(long userId, string key, string token,int pageSize,int pageIndex)
        {
            string path = "api/Customer/GetCustomerPageList?token=" + token + "&searchKey=" + WebUtility.UrlEncode(key);
            var data = new { pageIndex = pageIndex, pageSize = pageSize,isMine=0 ,userId= userId ,isApp=1}.ToJson();
            return await Helpers.HttpHelper.HttpPostAsync<BaseListResponseModel<CustomerData>>(path, data);
        }

        /// <summary>
        /// Both values ride in the query string and the body is null, so the request is a POST with
        /// no content.
        /// </summary>
        public static async Task<BaseResponseModel<CustomerDetail>> GetCustomerDetail(long customerId, string token)
        {
            string path = "api/Customer/GetCustomerDetail?token=" + token + "&CustomerId=" + customerId;
            return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<CustomerDetail>>(path, null);
        }

        public static async Task<BaseResponseModel<string>> UpdatePassWord(string oldPassword, string newPassword, string newVerifyPassword, string token)
        {
            string path = "api/UserInfo/UpdatePassWord?token="+ token;
            // The JSON field for the old password is named originalPassword, and the new password
            // is sent twice (newPassword and newVerifyPassword) as given.
            var data = new { newPassword= newPassword , originalPassword= oldPassword ,newVerifyPassword= newVerifyPassword }.ToJson();

            return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<string>>(path, data);
        }
        /// <summary>
        /// Only UserId is read from personalData; the rest of the object is ignored.
        /// </summary>
        public static async Task<BaseResponseModel<string>> UpdateDeviceId(PersonalData personalData, string DeviceId, string token)
        {
            string path = "api/UserInfo/UpdateDeviceId?token=" + token;
            var data = new { deviceId = DeviceId, userId = personalData.UserId }.ToJson();

            return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<string>>(path, data);
        }


        public static async Task<BaseResponseModel<string>> UpdatePersonData(PersonalData personalData, string token)
        {
            string path = "api/UserInfo/Update?token=" + token;
            // Six fields go in the body, and the user's UserId is sent under the name id.
            var data = new { nickName=personalData.NickName , email= personalData.Email , mobilePhone= personalData.MobilePhone , userName= personalData.UserName  ,companyId=personalData.CompanyId, id =personalData.UserId }.ToJson();

            return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<string>>(path, data);
        }

        /// <summary>
        /// The returned PersonalData is a new response object; the passed-in personalData is only
        /// read for its UserId.
        /// </summary>
        public static async Task<BaseResponseModel<PersonalData>> GetUserInfo(PersonalData personalData, string token)
        {
            string path = "api/UserInfo/GetEntity?token=" + token + "&Id=" + personalData.UserId;
            return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<PersonalData>>(path, null);
        }

        public static async Task<BaseResponseModel<string>> LoginOut(string token)
        {
            string path = "api/UserInfo/LoginOut?token=" + token;

            return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<string>>(path, null);
        }

        /// <summary>
        /// The path starts with SettingsHelper.CallCenterApi instead of a relative api/ path, so
        /// this request goes to the call-center service whatever base HttpHelper applies to other
        /// paths.
        /// </summary>
        public static async Task<BaseResponseModel<string>> InvokeCallCenter(long? CustomerId, string ToPhone, string CallType, string token)
        {
            string path = SettingsHelper.CallCenterApi+ "api/OutCall/SeatCallOutPhone?token=" + token;
            // CustomerId is nullable; when it has no value the body still carries the CustomerId
            // field, serialized as null by ToJson.
            var data = new { CustomerId = CustomerId, ToPhone = ToPhone, CallType = CallType }.ToJson();

            return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<string>>(path, data);
        }
        public static async Task<BaseListResponseModel<FSCdrInfo>> GetFSCdrInfos(long userId, string key, string token, int pageSize, int pageIndex)
        {
            // The search key is escaped, so spaces, '&' or '#' in it reach the server as typed.
            string path = SettingsHelper.CallCenterApi + "api/SeatCdrInfo/GetPageListForApp?token=" + token + "&searchKey=" + WebUtility.UrlEncode(key);
            // isNotConnectCall is fixed to the string "1" here; callers can't change it.
            var data = new { pageIndex=pageIndex,pageSize= pageSize,isNotConnectCall ="1" }.ToJson();
            return await Helpers.HttpHelper.HttpPostAsync<BaseListResponseModel<FSCdrInfo>>(path, data);
        }

        /// <summary>
        /// key is dereferenced for SearchKey and every filter, so a null SearchModel throws
        /// NullReferenceException before any request is made.
        /// </summary>
        public static async Task<BaseListResponseModel<CustomerResourceData>> GetCustomerRess(long userId,  int? isDailed, SearchModel key, string token, int pageSize, int pageIndex, long? TaskId)
        {
            string path = "api/CustomerResources/GetCustomerResPageList?token=" + token + "&searchKey=" + WebUtility.UrlEncode(key.SearchKey);
            // Each optional date is sent as "yyyy-MM-dd" or null, which drops the time of day; an
            // AssignStartTime at 09:30 is sent as just its day. An AppTags list with zero items is
            // sent as null, exactly as if no list was given. isMine is a bool here, not the 0 sent
            // by GetCustomers.
            var data = new { pageIndex = pageIndex, pageSize = pageSize,tags= key.AppTags!=null&& key.AppTags.Count>0? key.AppTags :null, isDailed= isDailed , provinceId=key.ProvinceId, cityId= key.CityId,assignStartTime=key.AssignStartTime.HasValue? key.AssignStartTime.Value.ToString("yyyy-MM-dd"):null,
                assignEndTime = key.AssignEndTime.HasValue ? key.AssignEndTime.Value.ToString("yyyy-MM-dd") : null, 
                lastDialedTimeStart= key.LastDialedTimeStart.HasValue ? key.LastDialedTimeStart.Value.ToString("yyyy-MM-dd") : null, 
                lastDialedTimeEnd= key.LastDialedTimeEnd.HasValue ? key.LastDialedTimeEnd.Value.ToString("yyyy-MM-dd") : null,
                isMine=true,isApp=1,taskId= TaskId }.ToJson();

            return await Helpers.HttpHelper.HttpPostAsync<BaseListResponseModel<CustomerResourceData>>(path, data);
        }

        public static async Task<BaseResponseModel<string>> VerifyTokenExperie(PersonalData personalData, string token)
        {
            // AppTokenUniVerify=1 is a fixed flag sent along with the token and the user's Id.
            string path = "api/VerifyTokenExpire/Verify?token=" + token+ "&AppTokenUniVerify=1&Id="+ personalData.UserId;
            return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<string>>(path, null);
        }

        /// <summary>
        /// Any number of ids can be passed; the array itself is serialized as the body with no
        /// wrapping object, so calling with no ids still sends an empty array.
        /// </summary>
        public static async Task<BaseResponseModel<string>> ConvertToCustomer(string token, params long[] ids)
        {
            string path = "api/CustomerResources/ConvertToCustomer?token=" + token;
            var data = ids.ToJson();

            return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<string>>(path, data);
        }

        /// <summary>
        /// Takes the same body shape as ConvertToCustomer: the bare id array.
        /// </summary>
        public static async Task<BaseResponseModel<string>> DeleteCustomerResource(string token, params long[] ids)
        {
            string path = "api/CustomerResources/Delete?token=" + token;
            var data = ids.ToJson();

            return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<string>>(path, data);
        }

        /// <summary>
        /// searchCircle picks the date range: "1" is today's start with no end; "2" is StartOfWeek
        /// through six days later; "3" is the first of the month through the day before the next
        /// month's first. Any other value leaves both dates null.
        /// </summary>
        public static async Task<BaseListResponseModel<CallTraffic>> GetReportCountTraffic(PersonalData personalData, string searchCircle, string token, int? IsSelf=null)
        {
            string startDate = null;
            string endDate = null;
            if (searchCircle == "1")
            {
                startDate = DateTime.Now.ToString("yyyy-MM-dd");
            }
            else if (searchCircle == "2")
            {
                startDate = DateTime.Now.StartOfWeek().ToString("yyyy-MM-dd");
                // Adding 6 days to the week's first day gives a seven-day span that includes both
                // ends.
                endDate = DateTime.Now.StartOfWeek().AddDays(6)
                          .ToString("yyyy-MM-dd");
            }
            else if (searchCircle == "3")
            {
                startDate = DateTime.Now.StartOfMonth().ToString("yyyy-MM-dd");
                // Going forward one month and back one day lands on the month's last day: 31 for a
                // 31-day month and 28 or 29 for February, with no length table needed.
                endDate = DateTime.Now.StartOfMonth().AddMonths(1).AddDays(-1)
                          .ToString("yyyy-MM-dd");
            }

            // The relative path starts with CallWeb/, like the seat-setting calls, rather than
            // using SettingsHelper.CallCenterApi.
            string path = "CallWeb/api/CdrReport/GetReportCountTraffic?token=" + token;
            // IsSelf defaults to null and is then sent as a null field.
            var data = new { StartDate= startDate ,EndDate=endDate, UserId= personalData.UserId, IsSelf= IsSelf }.ToJson();

            return await Helpers.HttpHelper.HttpPostAsync<BaseListResponseModel<CallTraffic>>(path, data);
        }

        public static async Task<BaseListResponseModel<CustomerCount>> GetCustomerCountPageList(long userId, string key, string token,int pageSize,int pageIndex)
        {
            string path = "api/Customer/GetCustomerCountPageList?token=" + token + "&searchKey=" + WebUtility.UrlEncode(key);
            var data = new { pageIndex = pageIndex, pageSize = pageSize }.ToJson();

            return await Helpers.HttpHelper.HttpPostAsync<BaseListResponseModel<CustomerCount>>(path, data);
        }


        public static async Task<BaseResponseModel<CusBaseStatistics>> GetCusBaseStatistics(string token)
        {
            string path = "api/Customer/GetCusBaseStatistics?token=" + token;

            return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<CusBaseStatistics>>(path, null);
        }


        #region 

        /// <summary>
        /// This is a GET, and only the Data field of the response is returned, so any status or
        /// message in the response is dropped. It needs no token.
        /// </summary>
        public static async Task<string> GetLatestVersion()
        {
           var result= await Helpers.HttpHelper.HttpGetAsync<BaseResponseModel<string>>("APK/version.json");
            return result.Data;
        }

        public static async Task<BaseListResponseModel<Area>> GetProvincePageList(string token)
        {
            string path = "api/Area/GetProviceList?token=" + token;

            return await Helpers.HttpHelper.HttpPostAsync<BaseListResponseModel<Area>>(path, null);
        }

        /// <summary>
        /// ProvinceId is a non-nullable long, so a city list is always asked for a specific
        /// province id.
        /// </summary>
        public static async Task<BaseListResponseModel<Area>> GetCityPageList(long ProvinceId, string token)
        {
            string path = "api/Area/GetCitysList?token=" + token + "&ProvinceId="+ ProvinceId;

            return await Helpers.HttpHelper.HttpPostAsync<BaseListResponseModel<Area>>(path,null);
        }


        public static async Task<BaseListResponseModel<Area>> GetAreaPageList(string token)
        {
            string path = "api/Area/GetAreasList?token=" + token;

            return await Helpers.HttpHelper.HttpPostAsync<BaseListResponseModel<Area>>(path, null);
        }

        public static async Task<BaseListResponseModel<DataDictionary>> GetDataDictionary(string typeId, string token)
        {
            string path = "api/DataDictionary/GetDataDictionaryList?token=" + token + "&TypeId="+ typeId;

            return await Helpers.HttpHelper.HttpPostAsync<BaseListResponseModel<DataDictionary>>(path,null);
        }



        /// <summary>
        /// The whole CustomerFollowup is serialized as the body. The path's UpdateOrAdd name
        /// suggests the server decides between update and create, which this code cannot confirm.
        /// </summary>
        public static async Task<BaseResponseModel<string>> CreateFollowup(CustomerFollowup customerFollowup, string token)
        {
            string path = "api/CustomerFollow/UpdateOrAdd?token="+ token;
            var data = customerFollowup.ToJson();

            return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<string>>(path, data);
        }

        public static async Task<BaseResponseModel<string>> CreateSaleChance(CustomerFollowup customerFollowup, string token)
        {
            string path = "api/SaleChance/CreateSaleChance?token=" + token;
            // Reuses a follow-up as the source of a sale chance: Title, FollowupType,
            // FollowupContent and CustomerId are mapped to saleChanceTitle, sellState, chanceText
            // and customerId.
            var data = new { saleChanceTitle = customerFollowup.Title , sellState = customerFollowup .FollowupType,chanceText= customerFollowup.FollowupContent,customerId= customerFollowup.CustomerId }.ToJson();

            return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<string>>(path, data);
        }

        public static async Task<BaseResponseModel<string>> UpdateCustomerResource(CustomerResourceData customerResourceData, string token)
        {
            string path = "api/CustomerResources/Update?token=" + token;
            var data = customerResourceData.ToJson();

            return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<string>>(path, data);
        }



        /// <summary>
        /// userId is accepted but not sent; the body carries only paging values and the key goes in
        /// the query string.
        /// </summary>
        public static async Task<BaseListResponseModel<TaskData>> GetMineTaskPageList(long userId, string key, string token,int pageSize, int pageIndex)
        {
            string path = "api/CustomerResources/GetMineTaskPageList?token=" + token + "&searchKey=" + WebUtility.UrlEncode(key);

            var data = new { pageIndex = pageIndex, pageSize =pageSize}.ToJson();

            return await Helpers.HttpHelper.HttpPostAsync<BaseListResponseModel<TaskData>>(path,data);
        }

        /// <summary>
        /// This call sends no token; the phone number is appended to the query string unescaped.
        /// </summary>
        public static async Task<BaseResponseModel<string>> SendVerifySMS( string mobilePhone)
        {
            string path = "api/Login/SendVerifySMS?mobilePhone=" + mobilePhone;

            return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<string>>(path,null);
        }

        public static async Task<BaseResponseModel<string>> BindNumberSendSmsByApp(string mobilePhone, string token)
        {
            // The phone number and token go in the query string unescaped, and the body is null.
            string path = "CallWeb/api/SeatSetting/BindNumberSendSmsByApp?mobilePhone=" + mobilePhone + "&token="+token;
            

            return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<string>>(path, null);
        }

        public static async Task<BaseResponseModel<string>> BindNumberVerifyByApp(string mobilePhone,string smsCode, string token)
        {
            // This call follows BindNumberSendSmsByApp: it sends the SMS code that call produced,
            // along with the same phone number.
            string path = "CallWeb/api/SeatSetting/BindNumberVerifyByApp?mobilePhone=" + mobilePhone + "&token=" + token+"&smsCode="+ smsCode;


            return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<string>>(path, null);
        }

        /// <summary>
        /// Creation and update both serialize the full CustomerData; only the endpoint differs
        /// between them.
        /// </summary>
        public static async Task<BaseResponseModel<string>> CreateCustomer(CustomerData customerData, string token)
        {
            string path = "api/Customer/CreateCustomerBase?token="+ token;
            var data = customerData.ToJson();

            return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<string>>(path, data);
        }

        public static async Task<BaseResponseModel<string>> UpdateCustomer(CustomerData customerData, string token)
        {
            string path = "api/Customer/Update?token=" + token;
            var data = customerData.ToJson();

            return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<string>>(path, data);
        }

        public static async Task<BaseResponseModel<CustomerData>> GetCustomer(long id, string token)
        {
            string path = "api/Customer/GetEntity?Id=" + id + "&token="+ token;

            return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<CustomerData>>(path, null);
        }

        /// <summary>
        /// Like customers, contacts are created and updated by posting the whole LinkMan model to
        /// two different endpoints.
        /// </summary>
        public static async Task<BaseResponseModel<string>> CreateLinkMan(LinkMan linkMan, string token)
        {
            string path = "api/CustomerContacts/Add?token="+ token;
            var data = linkMan.ToJson();

            return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<string>>(path, data);
        }

        public static async Task<BaseResponseModel<string>> UpdateLinkMan(LinkMan linkMan, string token)
        {
            string path = "api/CustomerContacts/Update?token=" + token;
            var data = linkMan.ToJson();

            return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<string>>(path, data);
        }

        public static async Task<BaseResponseModel<string>> CheckUserStatus(PersonalData personalData, string token)
        {
            string path = "api/UserInfo/CheckUserStatus?token="+ token + "&Id="+personalData.UserId;

            return await Helpers.HttpHelper.HttpPostAsync<BaseResponseModel<string>>(path, null);
        }


        /// <summary>
        /// Never throws. On success it returns the ToString of whatever the server returned, and on
        /// any exception it returns null.
        /// </summary>
        public static async Task<string> AddLog(Exception exception)
        {
            try
            {
                string DeviceName = DeviceInfo.Name;
                string DeviceType = DeviceInfo.DeviceType.ToString();
                string DeviceVersion = DeviceInfo.VersionString;
                string Idiom = DeviceInfo.Idiom.ToString();
                string Model = DeviceInfo.Model;
                string Version = AppInfo.VersionString;
                // The format string labels six device and app details read through
                // Xamarin.Essentials DeviceInfo and AppInfo.
                string content = string.Format("局部异常捕捉设备名称:{0},设备类型:{1},系统版本:{2},设备类型1:{3},设备模型:{4},当前版本:{5}", DeviceName, DeviceType, DeviceVersion, Idiom, Model, Version);
                // A new RestClient is built on SettingsHelper.UrlBase for each call rather than
                // going through HttpHelper, so any behaviour HttpHelper adds doesn't apply here.
                RestClient client = new RestClient(SettingsHelper.UrlBase);
                RestRequest request = new RestRequest("api/Log/Add", Method.POST);
                // The device summary and the exception's full ToString, stack trace included, are
                // joined by a newline into a single tag field.
                request.AddJsonBody(new { tag = content+ "\n"+exception.ToString()});

                // If reading device info, sending, or calling ToString on a null result throws,
                // the catch below turns that into a null return, so callers can't tell which step
                // failed.
                var data = await client.PostAsync<object>(request);
                return data.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }



        /// <summary>
        /// Like AddLog, this builds its own RestClient on SettingsHelper.UrlBase instead of using
        /// HttpHelper. Unlike AddLog, exceptions are not caught and reach the caller.
        /// </summary>
        public static async Task<BaseResponseModel<string>> UpdateAvatar(PersonalData personalData,byte[] content, string filename, string token)
        {
            RestClient client = new RestClient(SettingsHelper.UrlBase);
            RestRequest request = new RestRequest("api/UserInfo/UpdateAvatar", Method.POST);
            // AddQueryParameter lets RestSharp handle the escaping of token and Id, unlike the
            // hand-built paths above.
            request.AddQueryParameter("token", token);
            request.AddQueryParameter("Id",personalData.UserId.ToString());
          
            // The file part is added under an empty parameter name with content type
            // application/x-gzip, whatever the bytes actually hold.
            request.AddFileBytes("", content, filename,"application/x-gzip");

            return await client.PostAsync<BaseResponseModel<string>>(request);
        }

        #endregion
    }
}
