// Stand-in for the Plugin.Permissions package (not served by any registry here): the members the app calls.
// A request asks the user through Page.DisplayAlert on the current main page; each answer is remembered
// with the phone's settings (Plugin.Settings), as the phone remembers a granted or refused permission
// until the app is installed anew.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using Plugin.Settings;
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

        static PermissionStatus? Answer(Permission permission) =>
            Enum.TryParse<PermissionStatus>(CrossSettings.Current.GetValueOrDefault("Permission." + permission, ""), out var status) ? status : (PermissionStatus?)null;

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(Answer(permission) ?? PermissionStatus.Denied);
        }

        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var result = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                var status = Answer(permission);
                if (status == null)
                {
                    var allowed = await Application.Current.MainPage.DisplayAlert("权限", "允许访问" + Names[permission] + "?", "允许", "拒绝");
                    status = allowed ? PermissionStatus.Granted : PermissionStatus.Denied;
                    CrossSettings.Current.AddOrUpdateValue("Permission." + permission, status.ToString());
                }
                result[permission] = status.Value;
            }
            return result;
        }
    }
}
