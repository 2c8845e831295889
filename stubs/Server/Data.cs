// Stands in for the app's backend server: the data it keeps in memory, loaded from seed.json.
namespace TelmeVia.Server;

public class Seed
{
    public Company Company { get; set; }
    public string LatestVersion { get; set; }
    public string RelayNumber { get; set; }
    public List<User> Users { get; set; } = new();
    public List<Dictionary> Dictionaries { get; set; } = new();
    public List<Province> Provinces { get; set; } = new();
    public List<Customer> Customers { get; set; } = new();
    public List<CallTask> Tasks { get; set; } = new();
    public List<CallRecord> CallRecords { get; set; } = new();
}

public class Company
{
    public long Id { get; set; }
    public string CompanyName { get; set; }
    public string LoginName { get; set; }
}

public class User
{
    public long Id { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
    public string NickName { get; set; }
    public string MobilePhone { get; set; }
    public string Email { get; set; }
    public string RoleName { get; set; }
    public long? ManagerId { get; set; }
    public string AvatarPath { get; set; }
    public string DeviceId { get; set; }
}

public class Dictionary
{
    public long Id { get; set; }
    public int DataType { get; set; }
    public string DataName { get; set; }
}

public class Area
{
    public long Id { get; set; }
    public string Name { get; set; }
}

public class Province : Area
{
    public List<Area> Cities { get; set; } = new();
}

public class Customer
{
    public long? Id { get; set; }
    public long OwnerId { get; set; }
    public string CustomerCompanyName { get; set; }
    public string LinkManName { get; set; }
    public string ConMobile { get; set; }
    public string ConPhoneNumber { get; set; }
    public string ConWxNumber { get; set; }
    public string Address { get; set; }
    public long? ResourceFromId { get; set; }
    public long? IndustryId { get; set; }
    public int? Tags { get; set; }
    public List<Contact> Contacts { get; set; } = new();
    public List<Followup> Followups { get; set; } = new();
    public List<Track> Tracks { get; set; } = new();
}

public class Contact
{
    public long? Id { get; set; }
    public long? CustomerId { get; set; }
    public string Name { get; set; }
    public string Mobile { get; set; }
    public string PhoneNumber { get; set; }
    public string WxNumber { get; set; }
    public string Email { get; set; }
    public string QQ { get; set; }
    public bool Sex { get; set; }
}

public class Followup
{
    public long Id { get; set; }
    public string Title { get; set; }
    public string FollowupContent { get; set; }
    public long? FollowupType { get; set; }
    public string CreateUserName { get; set; }
    public DateTime CreateTime { get; set; }
}

public class Track
{
    public long Id { get; set; }
    public string SubjectName { get; set; }
    public int SubjectType { get; set; }
    public string SubjectRemark { get; set; }
    public string SubjectDescriptName { get; set; }
    public string NickName { get; set; }
    public DateTime CreateTime { get; set; }
}

public class CallTask
{
    public long Id { get; set; }
    public string TaskName { get; set; }
    public long UserId { get; set; }
    public List<Resource> Resources { get; set; } = new();
}

/// <summary>
/// A task's resource; Tags 0 unmarked, 1 valid, 2 invalid, 3 pending. The seed gives its dates as
/// days before today.
/// </summary>
public class Resource
{
    public long? Id { get; set; }
    public string CompanyName { get; set; }
    public string ContractName { get; set; }
    public string ContractPhoneA { get; set; }
    public string ContractPhoneB { get; set; }
    public string CustomerAddress { get; set; }
    public long? CustomerCategory { get; set; }
    public long? IndustyCategory { get; set; }
    public long? ProvinceId { get; set; }
    public long? CityId { get; set; }
    public int? Tags { get; set; }
    public string Remark { get; set; }
    public int AssignedDaysAgo { get; set; }
    public int? DialedDaysAgo { get; set; }
    public DateTime? SubTime { get; set; }
    public DateTime? LastDialedTime { get; set; }
}

/// <summary>
/// A call; the seed gives its start as days before today and a time of day. Billsec 0 is a call
/// that was not connected.
/// </summary>
public class CallRecord
{
    public long Id { get; set; }
    public long UserId { get; set; }
    public string Destination_Number { get; set; }
    public int DaysAgo { get; set; }
    public TimeSpan At { get; set; }
    public DateTime Start_Stamp { get; set; }
    public int Billsec { get; set; }
    public long? CustomerID { get; set; }
    public string CustomerName { get; set; }
    public string FromSourceType { get; set; }
    public bool HasRecording { get; set; }
}
