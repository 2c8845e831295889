// Stands in for the app's backend server: every endpoint ApiService calls, doing its work on the
// Store. Answers use the app's envelope {IsSuccess, ErrorCode, Message, Data, Total, PageIndex,
// PageSize, PageCount}; the session token comes in the query.
using System.Text;
using System.Text.Json;

namespace TelmeVia.Server;

/// <summary>
/// Every field a request body of the app may carry.
/// </summary>
public class Body
{
    public string UserName { get; set; }
    public string Pwd { get; set; }
    public string CompanyUser { get; set; }
    public string LoginType { get; set; }
    public string DeviceId { get; set; }
    public long? UserId { get; set; }
    public long? Id { get; set; }
    public string NickName { get; set; }
    public string Email { get; set; }
    public string MobilePhone { get; set; }
    public string NewPassword { get; set; }
    public string OriginalPassword { get; set; }
    public string NewVerifyPassword { get; set; }
    public string Tag { get; set; }
    public int PageIndex { get; set; } = 1;
    public int PageSize { get; set; } = 12;
    public List<int> Tags { get; set; }
    public int? IsDailed { get; set; }
    public long? ProvinceId { get; set; }
    public long? CityId { get; set; }
    public DateTime? AssignStartTime { get; set; }
    public DateTime? AssignEndTime { get; set; }
    public DateTime? LastDialedTimeStart { get; set; }
    public DateTime? LastDialedTimeEnd { get; set; }
    public long? TaskId { get; set; }
    public string SaleChanceTitle { get; set; }
    public long? SellState { get; set; }
    public string ChanceText { get; set; }
    public long? CustomerId { get; set; }
    public string ToPhone { get; set; }
    public string CallType { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public int? IsSelf { get; set; }
}

public static class Api
{
    const string Ok = "1000", Error = "2000", Expired = "99999";

    static IResult Answer(bool success, string code, string message, object data = null, int? total = null, Body page = null) =>
        Results.Json(new
        {
            IsSuccess = success,
            ErrorCode = code,
            Message = message,
            Data = data,
            Total = total,
            PageIndex = page?.PageIndex,
            PageSize = page?.PageSize,
            PageCount = page == null || total == null ? (int?)null : (total.Value + page.PageSize - 1) / Math.Max(1, page.PageSize),
        }, ServerApp.Json);

    static IResult Done(string message, object data = null) => Answer(true, Ok, message, data);

    static IResult Fail(string message) => Answer(false, Error, message);

    static IResult Paged<T>(IEnumerable<T> items, Body body)
    {
        var all = items.ToList();
        var page = all.Skip((Math.Max(1, body.PageIndex) - 1) * body.PageSize).Take(body.PageSize).ToList();
        return Answer(true, Ok, "查询成功", page, all.Count, body);
    }

    static async Task<T> Read<T>(HttpContext ctx) where T : new()
    {
        using var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8);
        var text = await reader.ReadToEndAsync();
        return string.IsNullOrWhiteSpace(text) ? new T() : JsonSerializer.Deserialize<T>(text, ServerApp.Json);
    }

    static string Q(HttpContext ctx, string name) => ctx.Request.Query[name].FirstOrDefault();

    static long? QLong(HttpContext ctx, string name) => long.TryParse(Q(ctx, name), out var v) ? v : null;

    static bool Has(string text, string key) => !string.IsNullOrEmpty(text) && text.Contains(key);

    /// <summary>
    /// Maps a request that needs a signed-in user: the token in the query must be the user's
    /// current one, else the answer is ErrorCode 99999.
    /// </summary>
    static void Post<T>(WebApplication app, Store store, string path, Func<HttpContext, User, T, IResult> handler) where T : new()
    {
        app.MapPost(path, async ctx =>
        {
            var body = await Read<T>(ctx);
            IResult result;
            lock (store)
            {
                var user = store.UserOf(Q(ctx, "token"));
                result = user == null ? Answer(false, Expired, "登录状态失效，请重新登录") : handler(ctx, user, body);
            }
            await result.ExecuteAsync(ctx);
        });
    }

    static void Post(WebApplication app, Store store, string path, Func<HttpContext, User, IResult> handler) =>
        Post<Body>(app, store, path, (ctx, user, body) => handler(ctx, user));

    static object Personal(Store store, User u, string token) => new
    {
        Id = u.Id, UserId = u.Id, u.UserName, u.NickName, u.MobilePhone, u.Email, CompanyId = store.Data.Company.Id,
        store.Data.Company.CompanyName, u.AvatarPath, u.DeviceId, Token = token,
    };

    static object CustomerView(Store store, Customer c) => new
    {
        c.Id, c.CustomerCompanyName, c.LinkManName, CustomerName = c.LinkManName, c.ConMobile, c.ConPhoneNumber, c.ConWxNumber, c.Address,
        c.ResourceFromId, c.IndustryId, IndustryName = store.DictName(c.IndustryId), c.Tags,
        PseudoConMobile = Store.Mask(c.ConMobile), PseudoConPhoneNumber = Store.Mask(c.ConPhoneNumber),
        CustomerPhone = c.ConMobile, CustomerTel = c.ConPhoneNumber,
        PseudoCustomerPhone = Store.Mask(c.ConMobile), PseudoCustomerTel = Store.Mask(c.ConPhoneNumber),
        SimperName = c.CustomerCompanyName?.Length > 0 ? c.CustomerCompanyName[..1] : "",
        HasEditPhoneRight = true,
    };

    static object ContactView(Customer c, Contact l) => new
    {
        l.Id, l.Name, l.Mobile, l.PhoneNumber, l.WxNumber, l.Email, l.QQ, l.Sex, CustomerId = c.Id, c.CustomerCompanyName,
        PseudoMobile = Store.Mask(l.Mobile), PseudoPhoneNumber = Store.Mask(l.PhoneNumber), HasEditPhoneRight = true,
    };

    static object ResourceView(Store store, Resource r, User owner) => new
    {
        r.Id, r.CompanyName, r.ContractName, r.ContractPhoneA, r.ContractPhoneB, r.CustomerAddress, r.CustomerCategory, r.IndustyCategory,
        r.ProvinceId, r.CityId, r.Tags, r.Remark, r.SubTime, r.LastDialedTime,
        PseudoContractPhoneA = Store.Mask(r.ContractPhoneA), PseudoContractPhoneB = Store.Mask(r.ContractPhoneB),
        HasEditPhoneRight = true, TagsName = TagName(r.Tags), OwnUserName = owner.NickName,
        CustomerCatgName = store.DictName(r.CustomerCategory), IndustyCatgName = store.DictName(r.IndustyCategory),
        ProCityName = store.AreaName(r.ProvinceId) + store.AreaName(r.CityId),
    };

    static string TagName(int? tags) => tags switch { 1 => "有效", 2 => "无效", 3 => "待定", _ => "未标记" };

    static Customer MyCustomer(Store store, User user, long? id) =>
        store.Data.Customers.FirstOrDefault(c => c.Id == id && store.Team(user).Any(u => u.Id == c.OwnerId));

    public static void Map(WebApplication app, Store store)
    {
        var data = store.Data;

        // Log-in and session
        app.MapPost("api/Login/SendVerifySMS", (HttpContext ctx) =>
        {
            lock (store)
            {
                var phone = Q(ctx, "mobilePhone");
                if (!data.Users.Any(u => u.MobilePhone == phone))
                {
                    return Fail("该手机号未注册");
                }
                store.SendCode(phone, "登录");
                return Done("验证码已发送");
            }
        });
        app.MapPost("api/UserInfo/Login", async (HttpContext ctx) =>
        {
            var body = await Read<Body>(ctx);
            lock (store)
            {
                User user;
                if (body.LoginType == "0")
                {
                    user = data.Users.FirstOrDefault(u => u.MobilePhone == body.UserName);
                    if (user == null || !store.CheckCode(body.UserName, body.Pwd))
                    {
                        return Fail("验证码错误或已过期");
                    }
                }
                else
                {
                    user = data.Users.FirstOrDefault(u => u.UserName == body.UserName);
                    if (body.CompanyUser != data.Company.LoginName || user == null || user.Password != body.Pwd)
                    {
                        return Fail("公司登录名、账号或密码错误");
                    }
                }
                return Done("登录成功", Personal(store, user, store.StartSession(user)));
            }
        });
        Post<Body>(app, store, "api/UserInfo/UpdateDeviceId", (ctx, user, body) =>
        {
            user.DeviceId = body.DeviceId;
            return Done("更新成功");
        });
        Post(app, store, "api/VerifyTokenExpire/Verify", (ctx, user) =>
            QLong(ctx, "Id") == user.Id ? Done("登录状态有效") : Answer(false, Expired, "登录状态失效，请重新登录"));
        Post(app, store, "api/UserInfo/GetEntity", (ctx, user) => Done("查询成功", Personal(store, user, Q(ctx, "token"))));
        Post(app, store, "api/UserInfo/LoginOut", (ctx, user) =>
        {
            store.EndSession(Q(ctx, "token"));
            return Done("退出成功");
        });
        Post<Body>(app, store, "api/UserInfo/Update", (ctx, user, body) =>
        {
            if (string.IsNullOrWhiteSpace(body.NickName))
            {
                return Fail("昵称不能为空");
            }
            user.NickName = body.NickName;
            user.Email = body.Email;
            user.MobilePhone = body.MobilePhone;
            return Done("修改成功");
        });
        Post<Body>(app, store, "api/UserInfo/UpdatePassWord", (ctx, user, body) =>
        {
            if (user.Password != body.OriginalPassword)
            {
                return Fail("原密码错误");
            }
            if (string.IsNullOrEmpty(body.NewPassword) || body.NewPassword != body.NewVerifyPassword)
            {
                return Fail("两次输入的新密码不一致");
            }
            user.Password = body.NewPassword;
            return Done("密码修改成功");
        });
        app.MapPost("api/UserInfo/UpdateAvatar", async (HttpContext ctx) =>
        {
            var form = await ctx.Request.ReadFormAsync();
            lock (store)
            {
                var user = store.UserOf(Q(ctx, "token"));
                if (user == null)
                {
                    return Answer(false, Expired, "登录状态失效，请重新登录");
                }
                if (form.Files.Count == 0)
                {
                    return Fail("请选择图片");
                }
                var file = form.Files[0];
                var name = $"{user.Id}-{store.NewId()}{Path.GetExtension(file.FileName)}";
                using var bytes = new MemoryStream();
                file.CopyTo(bytes);
                store.Avatars[name] = bytes.ToArray();
                user.AvatarPath = $"{ctx.Request.Scheme}://{ctx.Request.Host}/Avatar/{name}";
                return Done("头像修改成功", user.AvatarPath);
            }
        });
        app.MapGet("Avatar/{name}", (string name) =>
        {
            lock (store)
            {
                return store.Avatars.TryGetValue(name, out var bytes) ? Results.File(bytes, "image/jpeg") : Results.NotFound();
            }
        });
        app.MapPost("api/Log/Add", async (HttpContext ctx) =>
        {
            var body = await Read<Body>(ctx);
            lock (store)
            {
                store.Log.Add(body.Tag);
            }
            Console.WriteLine("[app log] " + body.Tag);
            return Done("已记录");
        });
        app.MapGet("APK/version.json", () => Done("最新版本", data.LatestVersion));
        app.MapGet("APK/SalePlus.apk", () => Results.File(Encoding.ASCII.GetBytes("PK stand-in APK " + data.LatestVersion), "application/vnd.android.package-archive"));

        // Customers
        Post(app, store, "api/Customer/GetCusBaseStatistics", (ctx, user) => Done("查询成功", new
        {
            MyCustomerCount = data.Customers.Count(c => c.OwnerId == user.Id),
            SubordinateCustomerCount = data.Customers.Count(c => c.OwnerId != user.Id && store.Team(user).Any(u => u.Id == c.OwnerId)),
        }));
        Post<Body>(app, store, "api/Customer/GetCustomerPageList", (ctx, user, body) =>
        {
            var ownerId = body.UserId.GetValueOrDefault() == 0 ? user.Id : body.UserId.Value;
            if (!store.Team(user).Any(u => u.Id == ownerId))
            {
                return Fail("无权查看该用户的客户");
            }
            var key = Q(ctx, "searchKey");
            return Paged(data.Customers
                .Where(c => c.OwnerId == ownerId)
                .Where(c => string.IsNullOrEmpty(key) || Has(c.CustomerCompanyName, key) || Has(c.LinkManName, key) || Has(c.ConMobile, key) || Has(c.ConPhoneNumber, key))
                .OrderByDescending(c => c.Id)
                .Select(c => CustomerView(store, c)), body);
        });
        Post<Body>(app, store, "api/Customer/GetCustomerCountPageList", (ctx, user, body) =>
        {
            var key = Q(ctx, "searchKey");
            return Paged(store.Team(user).Skip(1)
                .Where(u => string.IsNullOrEmpty(key) || Has(u.NickName, key) || Has(u.UserName, key))
                .Select(u => new { u.UserName, u.NickName, UserId = u.Id, u.RoleName, Count = data.Customers.Count(c => c.OwnerId == u.Id) }), body);
        });
        Post(app, store, "api/Customer/GetCustomerDetail", (ctx, user) =>
        {
            var c = MyCustomer(store, user, QLong(ctx, "CustomerId"));
            if (c == null)
            {
                return Fail("客户不存在");
            }
            return Done("查询成功", new
            {
                Contacts = c.Contacts.Select(l => ContactView(c, l)),
                Followups = c.Followups.OrderByDescending(f => f.CreateTime).Select(f => new
                {
                    f.Id, f.Title, f.FollowupContent, f.FollowupType, FollowupTypeName = store.DictName(f.FollowupType), f.CreateUserName,
                    f.CreateTime, CustomerId = c.Id, c.CustomerCompanyName,
                }),
                Tracks = c.Tracks.OrderByDescending(t => t.CreateTime).Select(t => new
                {
                    t.Id, CustomerId = c.Id, t.SubjectName, t.SubjectType, t.SubjectRemark, t.SubjectDescriptName, t.NickName, t.CreateTime,
                    c.CustomerCompanyName,
                }),
            });
        });
        Post(app, store, "api/Customer/GetEntity", (ctx, user) =>
        {
            var c = MyCustomer(store, user, QLong(ctx, "Id"));
            return c == null ? Fail("客户不存在") : Done("查询成功", CustomerView(store, c));
        });
        Post<Customer>(app, store, "api/Customer/CreateCustomerBase", (ctx, user, body) =>
        {
            if (string.IsNullOrWhiteSpace(body.CustomerCompanyName) || string.IsNullOrWhiteSpace(body.LinkManName))
            {
                return Fail("客户名称和联系人不能为空");
            }
            if (data.Customers.Any(c => c.CustomerCompanyName == body.CustomerCompanyName))
            {
                return Fail("客户名称已存在");
            }
            body.Id = store.NewId();
            body.OwnerId = user.Id;
            body.Contacts = new() { new Contact { Id = store.NewId(), CustomerId = body.Id, Name = body.LinkManName, Mobile = body.ConMobile, PhoneNumber = body.ConPhoneNumber, WxNumber = body.ConWxNumber } };
            body.Followups = new();
            body.Tracks = new() { new Track { Id = store.NewId(), SubjectName = "新建客户", SubjectType = 1, NickName = user.NickName, CreateTime = DateTime.Now } };
            data.Customers.Add(body);
            return Done("添加成功", body.Id.ToString());
        });
        Post<Customer>(app, store, "api/Customer/Update", (ctx, user, body) =>
        {
            var c = MyCustomer(store, user, body.Id);
            if (c == null)
            {
                return Fail("客户不存在");
            }
            if (string.IsNullOrWhiteSpace(body.CustomerCompanyName))
            {
                return Fail("客户名称不能为空");
            }
            (c.CustomerCompanyName, c.LinkManName, c.ConMobile, c.ConPhoneNumber, c.ConWxNumber, c.Address, c.ResourceFromId, c.IndustryId, c.Tags) =
                (body.CustomerCompanyName, body.LinkManName, body.ConMobile, body.ConPhoneNumber, body.ConWxNumber, body.Address, body.ResourceFromId, body.IndustryId, body.Tags);
            c.Tracks.Add(new Track { Id = store.NewId(), SubjectName = "修改客户资料", SubjectType = 1, NickName = user.NickName, CreateTime = DateTime.Now });
            return Done("修改成功");
        });
        Post<Body>(app, store, "api/CustomerContacts/GetCustomerConPageList", (ctx, user, body) =>
        {
            var team = store.Team(user);
            var key = Q(ctx, "searchKey");
            return Paged(data.Customers.Where(c => team.Any(u => u.Id == c.OwnerId))
                .SelectMany(c => c.Contacts
                    .Where(l => string.IsNullOrEmpty(key) || Has(l.Name, key) || Has(l.Mobile, key) || Has(l.PhoneNumber, key) || Has(c.CustomerCompanyName, key))
                    .Select(l => ContactView(c, l))), body);
        });
        Post<Contact>(app, store, "api/CustomerContacts/Add", (ctx, user, body) =>
        {
            var c = MyCustomer(store, user, body.CustomerId);
            if (c == null)
            {
                return Fail("客户不存在");
            }
            body.Id = store.NewId();
            c.Contacts.Add(body);
            c.Tracks.Add(new Track { Id = store.NewId(), SubjectName = "新增联系人" + body.Name, SubjectType = 1, NickName = user.NickName, CreateTime = DateTime.Now });
            return Done("添加成功");
        });
        Post<Contact>(app, store, "api/CustomerContacts/Update", (ctx, user, body) =>
        {
            var c = MyCustomer(store, user, body.CustomerId);
            var index = c?.Contacts.FindIndex(l => l.Id == body.Id) ?? -1;
            if (index < 0)
            {
                return Fail("联系人不存在");
            }
            c.Contacts[index] = body;
            return Done("修改成功");
        });
        Post<Body>(app, store, "api/SaleChance/CreateSaleChance", (ctx, user, body) =>
        {
            var c = MyCustomer(store, user, body.CustomerId);
            if (c == null)
            {
                return Fail("客户不存在");
            }
            c.Followups.Add(new Followup { Id = store.NewId(), Title = body.SaleChanceTitle, FollowupContent = body.ChanceText, FollowupType = body.SellState, CreateUserName = user.NickName, CreateTime = DateTime.Now });
            c.Tracks.Add(new Track { Id = store.NewId(), SubjectName = "新增销售机会" + body.SaleChanceTitle, SubjectType = 5, NickName = user.NickName, CreateTime = DateTime.Now });
            return Done("添加成功");
        });

        // Dictionaries and areas
        Post(app, store, "api/DataDictionary/GetDataDictionaryList", (ctx, user) =>
            Done("查询成功", data.Dictionaries.Where(d => d.DataType.ToString() == Q(ctx, "TypeId"))));
        Post(app, store, "api/Area/GetProviceList", (ctx, user) => Done("查询成功", data.Provinces.Select(p => new Area { Id = p.Id, Name = p.Name })));
        Post(app, store, "api/Area/GetCitysList", (ctx, user) =>
            Done("查询成功", data.Provinces.FirstOrDefault(p => p.Id == QLong(ctx, "ProvinceId"))?.Cities ?? new List<Area>()));

        // Tasks and resources
        Post<Body>(app, store, "api/CustomerResources/GetMineTaskPageList", (ctx, user, body) =>
        {
            var key = Q(ctx, "searchKey");
            return Paged(data.Tasks.Where(t => t.UserId == user.Id && (string.IsNullOrEmpty(key) || Has(t.TaskName, key))).Select(t => new
            {
                t.Id, t.TaskName, t.UserId,
                NoMarkCount = t.Resources.Count(r => r.Tags.GetValueOrDefault() == 0),
                ValidCount = t.Resources.Count(r => r.Tags == 1),
                InValidCount = t.Resources.Count(r => r.Tags == 2),
                DetermineCount = t.Resources.Count(r => r.Tags == 3),
            }), body);
        });
        Post<Body>(app, store, "api/CustomerResources/GetCustomerResPageList", (ctx, user, body) =>
        {
            var key = Q(ctx, "searchKey");
            var dialed = body.IsDailed == 2;
            var lastDialedEnd = body.LastDialedTimeEnd?.AddDays(1);
            var assignEnd = body.AssignEndTime?.AddDays(1);
            return Paged(data.Tasks.Where(t => t.UserId == user.Id && (body.TaskId == null || t.Id == body.TaskId)).SelectMany(t => t.Resources)
                .Where(r => body.IsDailed == null || r.LastDialedTime.HasValue == dialed)
                .Where(r => string.IsNullOrEmpty(key) || Has(r.CompanyName, key) || Has(r.ContractName, key) || Has(r.ContractPhoneA, key) || Has(r.ContractPhoneB, key))
                .Where(r => body.Tags == null || body.Tags.Contains(r.Tags.GetValueOrDefault()))
                .Where(r => (body.ProvinceId == null || r.ProvinceId == body.ProvinceId) && (body.CityId == null || r.CityId == body.CityId))
                .Where(r => (body.AssignStartTime == null || r.SubTime >= body.AssignStartTime) && (assignEnd == null || r.SubTime < assignEnd))
                .Where(r => (body.LastDialedTimeStart == null || r.LastDialedTime >= body.LastDialedTimeStart) && (lastDialedEnd == null || r.LastDialedTime < lastDialedEnd))
                .OrderByDescending(r => dialed ? r.LastDialedTime : r.SubTime)
                .Select(r => ResourceView(store, r, user)), body);
        });
        Post<Resource>(app, store, "api/CustomerResources/Update", (ctx, user, body) =>
        {
            var r = data.Tasks.Where(t => t.UserId == user.Id).SelectMany(t => t.Resources).FirstOrDefault(x => x.Id == body.Id);
            if (r == null)
            {
                return Fail("资源不存在");
            }
            if (string.IsNullOrWhiteSpace(body.ContractPhoneA))
            {
                return Fail("电话号码A不能为空");
            }
            (r.CompanyName, r.ContractName, r.ContractPhoneA, r.ContractPhoneB, r.CustomerAddress, r.CustomerCategory, r.IndustyCategory, r.ProvinceId, r.CityId, r.Tags, r.Remark) =
                (body.CompanyName, body.ContractName, body.ContractPhoneA, body.ContractPhoneB, body.CustomerAddress, body.CustomerCategory, body.IndustyCategory, body.ProvinceId, body.CityId, body.Tags, body.Remark);
            return Done("保存成功");
        });

        // Call centre
        Post<Body>(app, store, "CallWeb/api/OutCall/SeatCallOutPhone", (ctx, user, body) =>
        {
            if (string.IsNullOrWhiteSpace(body.ToPhone))
            {
                return Fail("被叫号码不能为空");
            }
            string customerName = null;
            if (body.CallType == "1")
            {
                var r = data.Tasks.SelectMany(t => t.Resources).FirstOrDefault(x => x.Id == body.CustomerId);
                if (r != null)
                {
                    r.LastDialedTime = DateTime.Now;
                    customerName = r.CompanyName;
                }
            }
            else if (body.CallType == "2")
            {
                customerName = data.Customers.FirstOrDefault(c => c.Id == body.CustomerId)?.CustomerCompanyName;
            }
            data.CallRecords.Add(new CallRecord
            {
                Id = store.NewId(), UserId = user.Id, Destination_Number = body.ToPhone, Start_Stamp = DateTime.Now, Billsec = 0,
                CustomerID = body.CustomerId, CustomerName = customerName, FromSourceType = body.CallType,
            });
            return Done("呼叫成功", data.RelayNumber);
        });
        Post<Body>(app, store, "CallWeb/api/SeatCdrInfo/GetPageListForApp", (ctx, user, body) =>
        {
            var key = Q(ctx, "searchKey");
            var host = $"{ctx.Request.Scheme}://{ctx.Request.Host}/";
            return Paged(data.CallRecords.Where(r => r.UserId == user.Id)
                .Where(r => string.IsNullOrEmpty(key) || Has(r.CustomerName, key) || Has(r.Destination_Number, key))
                .OrderByDescending(r => r.Start_Stamp)
                .Select(r => new
                {
                    r.Id, r.Destination_Number, PseudoDestination_Number = Store.Mask(r.Destination_Number), r.Start_Stamp, r.Billsec,
                    RecordUrl = r.HasRecording ? host + "Record/" + r.Id + ".wav" : null, user.NickName, data.Company.CompanyName,
                    r.CustomerName, r.CustomerID, r.FromSourceType, Caller_Id_Number = user.MobilePhone,
                }), body);
        });
        app.MapGet("Record/{id:long}.wav", (long id) =>
        {
            CallRecord record;
            lock (store)
            {
                record = data.CallRecords.FirstOrDefault(r => r.Id == id && r.HasRecording);
            }
            return record == null ? Results.NotFound() : Results.File(Wav(record.Billsec), "audio/wav");
        });
        Post<Body>(app, store, "CallWeb/api/CdrReport/GetReportCountTraffic", (ctx, user, body) =>
        {
            var owner = data.Users.FirstOrDefault(u => u.Id == body.UserId) ?? user;
            var users = body.IsSelf == 0 ? store.Team(owner) : new List<User> { owner };
            var start = body.StartDate ?? DateTime.MinValue;
            var end = (body.EndDate ?? body.StartDate ?? DateTime.MaxValue.AddDays(-1)).AddDays(1);
            var calls = data.CallRecords.Where(r => users.Any(u => u.Id == r.UserId) && r.Start_Stamp >= start && r.Start_Stamp < end).ToList();
            var connected = calls.Where(r => r.Billsec > 0).ToList();
            var total = connected.Sum(r => r.Billsec);
            return Paged(new[]
            {
                new
                {
                    owner.NickName, UserId = owner.Id, TotalCount = calls.Count, SuccessCount = connected.Count, TotalBillsec = total,
                    CallAvgBillsec = connected.Count == 0 ? 0 : total / connected.Count,
                    CallSuccessRate = calls.Count == 0 ? 0m : Math.Round(100m * connected.Count / calls.Count, 2),
                },
            }, body);
        });
        Post(app, store, "CallWeb/api/SeatSetting/BindNumberSendSmsByApp", (ctx, user) =>
        {
            var phone = Q(ctx, "mobilePhone");
            if (string.IsNullOrEmpty(phone) || phone.Length != 11 || !phone.All(char.IsDigit))
            {
                return Fail("手机号格式不正确");
            }
            store.SendCode(phone, "绑定号码");
            return Done("验证码已发送");
        });
        Post(app, store, "CallWeb/api/SeatSetting/BindNumberVerifyByApp", (ctx, user) =>
        {
            var phone = Q(ctx, "mobilePhone");
            if (!store.CheckCode(phone, Q(ctx, "smsCode")))
            {
                return Fail("验证码错误或已过期");
            }
            user.MobilePhone = phone;
            return Done("绑定成功");
        });
    }

    /// <summary>
    /// A silent recording of the given length: 8 kHz, 8-bit, mono WAV.
    /// </summary>
    static byte[] Wav(int seconds)
    {
        const int rate = 8000;
        var length = rate * seconds;
        using var stream = new MemoryStream();
        using var w = new BinaryWriter(stream);
        w.Write(Encoding.ASCII.GetBytes("RIFF"));
        w.Write(36 + length);
        w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        w.Write(16);
        w.Write((short)1);
        w.Write((short)1);
        w.Write(rate);
        w.Write(rate);
        w.Write((short)1);
        w.Write((short)8);
        w.Write(Encoding.ASCII.GetBytes("data"));
        w.Write(length);
        w.Write(Enumerable.Repeat((byte)128, length).ToArray());
        return stream.ToArray();
    }
}
