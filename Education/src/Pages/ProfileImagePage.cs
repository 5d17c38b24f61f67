/*
 * Shows the profile picture passed in and lets the user replace it from the camera or gallery, or
 * delete it. Send and Delete each call DataUiManager first and update the page only when the
 * server reports success. They then ask DataUiManager to reload the profile image and show a
 * message. On failure the page stays as it was and a failure message appears.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Education.DataController;
using Education.Elements.Buttons;
using Education.Localization;
using Education.VOs;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Education.Pages
{
    /// <summary>
    /// Zeigt das Profilbild; ein neues wird mit der Kamera aufgenommen oder aus der Galerie
    /// gewählt und gesendet, das bestehende kann gelöscht werden.
    /// </summary>
    public class ProfileImagePage : ContentPage
    {
        private readonly Image _image;
        private readonly Label _noImage = new Label { Text = AppResources.NoProfilePicture };

        public ProfileImagePage(ImageSource imageSource)
        {
            Title = AppResources.change_profile_image;
            StyleId = AutomationId = "profile_image_page";
            _image = new Image { Source = imageSource, HeightRequest = 300, StyleId = "profile_image" };
            // The "no picture" text is visible only while there is no image source.
            _noImage.IsVisible = imageSource == null;
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = Register.GlobalPadding,
                    Children =
                    {
                        _image, _noImage,
                        new eSDefaultButton { StyleId = "profile_image_take", Text = AppResources.TakeImage, Command = new Command(async () => await Send(true)) },
                        new eSDefaultButton { StyleId = "profile_image_select", Text = AppResources.SelectImage, Command = new Command(async () => await Send(false)) },
                        new eSAbortButton { StyleId = "profile_image_delete", Text = AppResources.DeleteImage, Command = new Command(async () => await Delete()) }
                    }
                }
            };
        }

        private async Task Send(bool camera)
        {
            // The camera stores a full-size photo as profile.jpg in a temp directory; picking from
            // the gallery uses default options.
            var photo = camera
                ? await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { PhotoSize = PhotoSize.Full, Directory = "temp", Name = "profile.jpg" })
                : await CrossMedia.Current.PickPhotoAsync();
            // A null result means the user cancelled, which ends the call without any message.
            if (photo == null)
                return;
            byte[] data;
            // The whole photo is read into a byte array, which is both sent and reused for the
            // preview; both streams are disposed afterwards.
            using (var stream = photo.GetStream())
            using (var memory = new MemoryStream())
            {
                await stream.CopyToAsync(memory);
                data = memory.ToArray();
            }

            if (await DataUiManager.Instance.SendProfileImage(data))
            {
                // The factory returns a new stream over the same bytes on every call, so the image
                // can be read again whenever the source is reloaded.
                _image.Source = ImageSource.FromStream(() => new MemoryStream(data));
                _noImage.IsVisible = false;
                await DataUiManager.Instance.LoadProfileImage(true);
                await DisplayAlert(AppResources.change_profile_image, AppResources.change_successful, AppResources.Ok);
            }
            else
                await DisplayAlert(AppResources.change_profile_image, AppResources.change_not_possible, AppResources.Ok);
        }

        private async Task Delete()
        {
            if (await DataUiManager.Instance.DeleteProfileImage())
            {
                _image.Source = null;
                _noImage.IsVisible = true;
                await DataUiManager.Instance.LoadProfileImage(true);
                await DisplayAlert(AppResources.DeleteImage, AppResources.ImageDeletedContent, AppResources.Ok);
            }
            else
                await DisplayAlert(AppResources.DeleteImage, AppResources.change_not_possible, AppResources.Ok);
        }
    }
}
