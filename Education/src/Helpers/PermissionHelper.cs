/*
 * Checks one runtime permission through Plugin.Permissions and, when it is not granted, either
 * requests it or points the user to the app settings. A Denied status on iOS only shows a dialog
 * that offers the settings page. On other platforms, and for any status other than Granted, the
 * permission is requested, and a refused request shows a similar dialog. The method returns the
 * last status it learned, and any exception is reported to App Center.
 */
using System;
using System.Threading.Tasks;
using Education.Localization;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace Education.Helpers
{
    public static class PermissionHelper
    {
        public static async Task<PermissionStatus> CheckPermissions(Permission permission)
        {
            // This stays Unknown if the status check itself throws.
            var status = PermissionStatus.Unknown;
            try
            {
                // permissionName feeds the Android dialog text: the requested permission, and for
                // Storage its localized name.
                var permissionName = permission.ToString();
                if (permission == Permission.Storage)
                    permissionName = AppResources.permission_storage;

                status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
                bool showUserDialog = false;
                if (status == PermissionStatus.Denied)
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // The iOS title and question insert the enum name, not the localized
                        // storage text.
                        var title = string.Format(AppResources.permission_dialog_title, permission);
                        var question = string.Format(AppResources.permission_dialog_question_ios, permission, permission);
                        var positive = AppResources.permission_dialog_positive;
                        var negative = AppResources.permission_dialog_negative;

                        // With no current application or main page, no dialog is shown and the
                        // status is returned unchanged.
                        var dialog = Application.Current?.MainPage?.DisplayAlert(title, question, positive, negative);
                        if (dialog != null)
                        {
                            // Settings open only when the positive button is chosen. The returned
                            // status is still Denied either way.
                            if (await dialog)
                                CrossPermissions.Current.OpenAppSettings();
                        }

                        return status;
                    }

                    showUserDialog = true;
                }
                if (showUserDialog || status != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);
                 
                    // If the plugin's result lacks this permission, the status from the check is
                    // returned without a dialog.
                    if (!results.ContainsKey(permission))
                        return status;

                    // From here on, the returned status is the result of the request, for example
                    // Denied after the user refuses.
                    status = results[permission];
                    if (results[permission] != PermissionStatus.Granted)
                    {
                        var title = string.Format(AppResources.permission_dialog_title, permissionName);
                        var question = string.Format(AppResources.permission_dialog_question_android, permissionName);
                        var positive = AppResources.permission_dialog_positive;
                        var negative = AppResources.permission_dialog_negative;

                        var dialog = Application.Current?.MainPage?.DisplayAlert(title, question, positive, negative);
                        if (dialog != null)
                        {
                            if (await dialog)
                                CrossPermissions.Current.OpenAppSettings();
                        }

                        return status;
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return status;
        }
    }
}
