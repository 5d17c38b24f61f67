/*
 * Shows a facility's address and contacts and can hand the address to the device's maps app. The
 * constructor shows only the name. On each appearance the page subscribes to FacilityChanged and
 * asks DataUiManager for the facility. The resulting message rebuilds the details on the main
 * thread and stores the facility for the route. The subscription ends on disappearing, so messages
 * arriving while the page is hidden are not applied.
 */
using System;
using Education.DataController;
using Education.Localization;
using Education.VOs;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Education.Pages
{
    /// <summary>
    /// Zeigt eine Einrichtung mit Adresse und Kontakt; die Wegbeschreibung übergibt die Adresse an
    /// das Gerät.
    /// </summary>
    public class MapContentPage : ContentPage
    {
        private readonly string _facilityId;
        /// <summary>
        /// Child 0 is the name label from the constructor and is never removed.
        /// </summary>
        private readonly StackLayout _details = new StackLayout { Padding = Register.GlobalPadding };
        private Facility _facility;

        public MapContentPage(string facilityId, string facilityDisplayName)
        {
            _facilityId = facilityId;
            Title = facilityDisplayName;
            StyleId = AutomationId = "map_page";
            _details.Children.Add(new Label { Text = facilityDisplayName, FontAttributes = FontAttributes.Bold, FontSize = 18 });
            Content = new ScrollView { Content = _details };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Subscribe<DataUiManager, DataReceivedEventArgs>(this, DataUiManager.FacilityChanged, OnFacilityChanged);
            // The subscription is made before the load starts, so a message sent during this call
            // is not missed.
            DataUiManager.Instance.LoadFacility(_facilityId, true);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<DataUiManager, DataReceivedEventArgs>(this, DataUiManager.FacilityChanged);
        }

        /// <summary>
        /// Reads _facility, which is set before the route button is created, so the button never
        /// sees a null facility.
        /// </summary>
        private string Address => $"{_facility.StrasseDienstlich}, {_facility.PLZDienstlich} {_facility.OrtDienstlich}, {_facility.LandDienstlich}";

        private void OnFacilityChanged(DataUiManager sender, DataReceivedEventArgs args)
        {
            // Messages carrying other data are ignored.
            if (!(args.Data is Facility facility))
                return;
            _facility = facility;
            Device.BeginInvokeOnMainThread(() =>
            {
                // Everything after the name is removed first, so repeated messages replace the
                // lines instead of adding to them.
                while (_details.Children.Count > 1)
                    _details.Children.RemoveAt(1);
                _details.Children.Add(new Label { Text = facility.StrasseDienstlich });
                _details.Children.Add(new Label { Text = $"{facility.PLZDienstlich} {facility.OrtDienstlich}" });
                _details.Children.Add(new Label { Text = facility.LandDienstlich });
                _details.Children.Add(new Label { Text = $"{AppResources.Telephone}: {facility.TelefonDienstlich}" });
                _details.Children.Add(new Label { Text = $"{AppResources.Email}: {facility.EMailDienstlich}" });
                _details.Children.Add(new Label { Text = $"{AppResources.Website}: {facility.Internet}" });
                var route = new Button { Text = AppResources.ShowRoute, StyleId = "map_show_route", Command = new Command(ShowRoute) };
                _details.Children.Add(route);
            });
        }

        private void ShowRoute()
        {
            try
            {
                // A geo URI with coordinates 0,0 and a q query lets the maps app search for the
                // escaped address text.
                Launcher.OpenAsync(new Uri("geo:0,0?q=" + Uri.EscapeDataString(Address)));
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
    }
}
