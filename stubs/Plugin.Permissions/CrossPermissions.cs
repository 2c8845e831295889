// Stand-in for the Plugin.Permissions package (not served by any registry here): the members the app calls.
// A request asks the user through Page.DisplayAlert on the current main page; each answer is remembered
// for the rest of the run, as the phone remembers a granted or refused permission.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown,
        Camera,
        Contacts,
        Phone,
        Photos,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Granted,
        Unknown
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new PermissionsImplementation();
    }

    class PermissionsImplementation : IPermissions
    {
        static readonly Dictionary<Permission, string> Names = new Dictionary<Permission, string>
        {
            { Permission.Camera, "相机" }, { Permission.Contacts, "通讯录" }, { Permission.Phone, "电话" },
            { Permission.Photos, "相册" }, { Permission.Storage, "存储" }
        };

        readonly Dictionary<Permission, PermissionStatus> answers = new Dictionary<Permission, PermissionStatus>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(answers.TryGetValue(permission, out var status) ? status : PermissionStatus.Denied);
        }

        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var result = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                if (!answers.TryGetValue(permission, out var status))
                {
                    var allowed = await Application.Current.MainPage.DisplayAlert("权限", "允许访问" + Names[permission] + "?", "允许", "拒绝");
                    answers[permission] = status = allowed ? PermissionStatus.Granted : PermissionStatus.Denied;
                }
                result[permission] = status;
            }
            return result;
        }
    }
}
