/*
 * Carries a user's account and contact fields and schedules when the next web validation falls
 * due. Setting LetzteErfolgreicheInternetValidierung stores the value and moves NextWebValidation
 * to one minute past the current UTC time. IsNewWebValidationRequired then compares the clock
 * against that deadline.
 */
using System;

namespace EducationCore.DataControllerCore
{
    public class AuthUser
    {
        private DateTimeOffset _mLetzteErfolgreicheInternetValidierung;

        public AuthUser()
        {
            // Assigning through the property rather than the field also sets NextWebValidation, so
            // a new instance reports no validation required for its first minute.
            LetzteErfolgreicheInternetValidierung = DateTimeOffset.MinValue;
        }

        public string Eskey { get; set; }

        public string Username { get; set; }

        public string KontaktEskey { get; set; }

        public string ContactId { get; set; }

        public bool ActiveDirectory { get; set; }

        public bool PasswordChangeNeeded { get; set; }

        public string EMail_Verifizierung { get; set; }

        public bool ContactAdressExistent { get; set; }

        public string ContactAdress { get; set; }

        public int PushBehavior { get; set; }

        public DateTimeOffset LetzteErfolgreicheInternetValidierung
        {
            get { return _mLetzteErfolgreicheInternetValidierung; }
            set
            {
                _mLetzteErfolgreicheInternetValidierung = value;
                SetLangeValidierungWartezeit();
            }
        }

        public DateTimeOffset NextWebValidation { get; set; }

        public void SetShortValidationBreak()
        {
            NextWebValidation = DateTimeOffset.UtcNow.AddMinutes(1);
        }

        public void SetLangeValidierungWartezeit()
        {
            // This gives the same one-minute deadline as SetShortValidationBreak.
            NextWebValidation = DateTimeOffset.UtcNow.AddMinutes(1);
        }

        public bool IsNewWebValidationRequired()
        {
            // The comparison is strict, so at exactly the deadline no validation is required yet.
            return DateTimeOffset.UtcNow > NextWebValidation;
        }
    }
}
