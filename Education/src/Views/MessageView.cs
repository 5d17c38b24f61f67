/*
 * Lists messages newest first and shows a tapped one on a pushed detail page with one button per
 * attachment, then marks it read. OnResume does not fill the list itself. It subscribes
 * OnMessageChanged to DataUiManager's MessageChanged message, then calls LoadMessages. The data
 * arrives through that message, and the handler sets the list source on the main thread. Opening
 * an unread message marks it read through DataUiManager and reloads messages, and the reloaded
 * data comes back through the same subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Education.DataController;
using Education.Interfaces;
using Education.Localization;
using Education.VOs;
using Microsoft.AppCenter.Crashes;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace Education.Views
{
    /// <summary>
    /// Handlet die Mitteilungen: die neuesten zuerst; eine geöffnete Mitteilung wird als gelesen
    /// markiert, ihre Anlagen werden geladen und geöffnet.
    /// </summary>
    public class MessageView : TabContentView
    {
        /// <summary>
        /// Owning tabbed view, used for its load counter.
        /// </summary>
        private readonly CustomTabbedView _parent;
        private readonly SfListView _listView;
        private readonly Label _noEntries = new Label { IsVisible = false, Text = AppResources.no_messages };

        public MessageView(CustomTabbedView parent)
        {
            _parent = parent;
            Title = AppResources.Messages;
            _listView = new SfListView
            {
                StyleId = "messages_list",
                AutoFitMode = AutoFitMode.Height,
                ItemTemplate = new DataTemplate(() =>
                {
                    var subject = new Label { FontAttributes = FontAttributes.Bold };
                    subject.SetBinding(Label.TextProperty, nameof(Message.Subject));
                    var sender = new Label();
                    sender.SetBinding(Label.TextProperty, nameof(Message.Sender));
                    var date = new Label();
                    date.SetBinding(Label.TextProperty, nameof(Message.Date));
                    var unread = new Label { Text = AppResources.NewMessage };
                    unread.SetBinding(IsVisibleProperty, nameof(Message.IsUnread));
                    return new ViewCell { View = new StackLayout { Padding = 10, Children = { subject, sender, date, unread } } };
                })
            };
            _listView.ItemTapped += (s, e) => Open(e.ItemData as Message);
            Content = new StackLayout { Children = { _noEntries, _listView } };
        }

        private void OnMessageChanged(DataUiManager sender, DataReceivedEventArgs args)
        {
            // Notifications flagged IsComplete are skipped. Only the others replace the list.
            if (args.IsComplete)
                return;
            // Data that is not a sequence of Message, null included, gives an empty list and shows
            // the empty label.
            var messages = (args.Data as IEnumerable<Message>)?.OrderByDescending(m => m.CreationDate).ToList() ?? new List<Message>();
            Device.BeginInvokeOnMainThread(() =>
            {
                _listView.ItemsSource = messages;
                _noEntries.IsVisible = messages.Count == 0;
            });
        }

        /// <summary>
        /// Called from the tap handler. Any exception is reported rather than thrown, whether it
        /// comes from building the page, pushing it or marking the message read.
        /// </summary>
        private async void Open(Message message)
        {
            if (message == null)
                return;
            try
            {
                var details = new StackLayout { Padding = Register.GlobalPadding };
                details.Children.Add(new Label { Text = message.Subject, FontAttributes = FontAttributes.Bold, FontSize = 18 });
                details.Children.Add(new Label { Text = $"{message.Sender} // {message.Date}" });
                details.Children.Add(new Label { Text = message.Content });
                // foreach gives a fresh variable on each pass, so each button's handler keeps its
                // own attachment.
                foreach (var attachment in message.Attachments)
                {
                    var button = new Button { Text = attachment.DisplayName, StyleId = "message_attachment" };
                    button.Clicked += async (s, e) =>
                    {
                        var path = await DataManagerComp.Instance.DownloadAttachmentAsync(message.Key, attachment, CancellationToken.None);
                        // A null or empty path counts as a failed download and shows an error
                        // alert. Otherwise the platform document viewer opens the file.
                        if (string.IsNullOrEmpty(path))
                            await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.FailedLoad, AppResources.Ok);
                        else
                            DependencyService.Get<IDocumentViewer>().ShowDocumentFile(path);
                    };
                    details.Children.Add(button);
                }
                // The page is pushed before the message is marked read, so it shows even if
                // marking fails.
                await Navigation.PushAsync(new ContentPage { Title = AppResources.Message, StyleId = "message_page", Content = new ScrollView { Content = details } });

                // The read call runs only for unread messages. The local flag and the reload
                // follow only when the call returns true.
                if (!message.IsRead && await DataUiManager.Instance.MarkMessageAsRead(message.Key, true))
                {
                    message.IsRead = true;
                    await DataUiManager.Instance.LoadMessages(true);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        public override async void OnResume()
        {
            // Unsubscribing first keeps repeated resumes from registering OnMessageChanged more
            // than once.
            MessagingCenter.Unsubscribe<DataUiManager, DataReceivedEventArgs>(this, DataUiManager.MessageChanged);
            MessagingCenter.Subscribe<DataUiManager, DataReceivedEventArgs>(this, DataUiManager.MessageChanged, OnMessageChanged);
            // The counter is lowered after the try/catch, so it stays balanced when loading fails.
            _parent.AddLoadCount();
            try
            {
                await DataUiManager.Instance.LoadMessages(true);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            _parent.SubLoadCount();
        }

        public override void RefreshContent()
        {
            // Refreshing re-subscribes and reloads, the same as resuming.
            OnResume();
        }
    }
}
