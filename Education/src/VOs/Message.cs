/*
 * Holds one inbox message as an observable object: most setters store a backing field and call
 * OnPropertyChanged with the property's name so bound views refresh. Key, Sender, CreationDate and
 * ChangeDate are facades that choose between a legacy and an other-shape JSON property by
 * Settings.UseECS. Equality and hashing rest on Key and a few content fields, so two instances
 * with different read state or attachment lists can still be equal.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Education.Helpers;
using Education.Localization;
using Newtonsoft.Json;

namespace Education.VOs
{
    public class Message : ObservableProperty, IEquatable<Message>
    {
        private string _key;
        private string _subject;
        private string _content;
        private string _sender;
        private Guid? _senderId;
        private bool _isRead;
        private bool _hasAttachment;
        private bool _isPublic;
        private string _checksum;
        private DateTime _creationDate;
        private DateTime _changeDateOld;
        private DateTime _changeDateECS;

        [JsonProperty("Key")]
        public string KeyOld { get; set; }

        [JsonProperty("id")]
        public string KeyECS { get; set; }

        [JsonIgnore]
        public string Key
        {
            get => Settings.UseECS ? KeyECS : KeyOld;
            set
            {
                _key = value;
                OnPropertyChanged(nameof(Key));
            }
        }

        public string Subject
        {
            get => _subject;
            set
            {
                _subject = value;
                OnPropertyChanged(nameof(Subject));
            }
        }

        public string Content
        {
            get => _content;
            set
            {
                _content = value;
                OnPropertyChanged(nameof(Content));
            }
        }

        public Guid? SenderId
        {
            get => _senderId;
            set
            {
                _senderId = value;
                OnPropertyChanged(nameof(SenderId));
            }
        }

        [JsonProperty("senderName")]
        public string SenderECS { get; set; }

        [JsonProperty("Sender")]
        public string SenderOld { get; set; }

        [JsonIgnore]
        public string Sender
        {
            get
            {
                // Chooses the raw name from the pair on every read and returns the localized
                // no_sender text instead of a null or empty name.
                _sender = Settings.UseECS ? SenderECS : SenderOld;

                if(string.IsNullOrEmpty(_sender))
                {
                    return AppResources.no_sender;
                }

                return _sender;
            }
            set 
            { 
                _sender = value; 
                OnPropertyChanged("Sender"); 
            }
        }


        public bool IsRead
        {
            get => _isRead;
            set
            {
                _isRead = value;
                OnPropertyChanged(nameof(IsRead));
                OnPropertyChanged(nameof(IsUnread));
            }
        }

        /// <summary>
        /// Derived from _isRead; IsRead raises its change.
        /// </summary>
        public bool IsUnread
        {
            get => !_isRead;
        }

        public bool HasAttachment
        {
            get => _hasAttachment;
            set
            {
                _hasAttachment = value;
                OnPropertyChanged(nameof(HasAttachment));
            }
        }

        public bool IsPublic
        {
            get => _isPublic;
            set
            {
                _isPublic = value;
                OnPropertyChanged(nameof(IsPublic));
            }
        }


        /// <summary>
        /// Starts as an empty list, so code can add or iterate without a null check unless
        /// something assigns null.
        /// </summary>
        public List<MessageAttachment> Attachments { get; set; } = new List<MessageAttachment>();

        public string Checksum
        {
            get => _checksum;
            set
            {
                _checksum = value;
                OnPropertyChanged(nameof(Checksum));
            }
        }


        /// <summary>
        /// Both raw creation dates are plain auto-properties without change notification, unlike
        /// the change-date pair below.
        /// </summary>
        [JsonProperty("CreationDate")]
        public DateTime CreationDateOld { get; set; }

        [JsonProperty("dateCreation")]
        public DateTime CreationDateECS { get; set; }

        [JsonIgnore]
        public DateTime CreationDate
        {
            get
            {
                _creationDate = Settings.UseECS ? CreationDateECS : CreationDateOld;
                return _creationDate;
            }
            set
            {
                _creationDate = value;
                OnPropertyChanged("CreationDate");
            }
        }




        /// <summary>
        /// Both raw change dates notify under their own names; the ChangeDate facade has no setter
        /// and raises nothing itself, so listeners bound to ChangeDate are not told when these
        /// change.
        /// </summary>
        [JsonProperty("ChangeDate")]
        public DateTime ChangeDateOld
        {
            get => _changeDateOld;
            set
            {
                _changeDateOld = value;
                OnPropertyChanged(nameof(ChangeDateOld));
            }
        }

        [JsonProperty("lastModified")]
        public DateTime ChangeDateECS
        {
            get => _changeDateECS;
            set
            {
                _changeDateECS = value;
                OnPropertyChanged(nameof(ChangeDateECS));
            }
        }


        [JsonIgnore]
        public DateTime ChangeDate
        {
            get => Settings.UseECS ? ChangeDateECS : ChangeDateOld;
        }



        /// <summary>
        /// Formats CreationDate with the "d" standard pattern, the short date of the calling
        /// thread's current culture, so the same message shows differently under other cultures.
        /// </summary>
        public string Date => CreationDate.ToString("d", Thread.CurrentThread.CurrentCulture);

        public bool Equals(Message other)
        {
            if (other == null)
            {
                return false;
            }

            // Compares HasAttachment, the ChangeDate facade in UTC, Subject, Content and the Key
            // facade; IsRead, IsPublic, Sender, Checksum, CreationDate and Attachments are left
            // out, so marking a message read keeps it equal to its earlier copy.
            if (HasAttachment == other.HasAttachment
                && DateTime.Equals(ChangeDate.ToUniversalTime(), other.ChangeDate.ToUniversalTime())
                && string.Equals(Subject, other.Subject)
                && string.Equals(Content, other.Content)
                && string.Equals(Key, other.Key))
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact runtime type must match, so a subclass instance never equals a Message.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals(obj as Message);
        }

        public override int GetHashCode()
        {
            // A null Key hashes to 0. Equal messages share the same Key and so hash alike, but
            // since Key follows Settings.UseECS the hash stays stable only while that flag is
            // unchanged.
            return Key?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
