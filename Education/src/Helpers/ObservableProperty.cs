/*
 * Base for objects that raise PropertyChanged. The caller's member name fills in the property
 * name, and an exception from any subscriber is reported to App Center instead of reaching the
 * caller.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Education.Helpers
{
    public class ObservableProperty : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            // The local copy stays callable even if the last subscriber detaches after the null
            // check.
            var handler = PropertyChanged;
            if (handler == null) return;
            try
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        #endregion
    }
}
