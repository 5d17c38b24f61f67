/*
 * Base view for a tab's content that carries a title and an icon, and leaves refreshing and
 * resuming to subclasses.
 */
using System;
using Xamarin.Forms;

namespace Education.Views {
    public abstract class TabContentView : ContentView {
        #region properties
        public String Title { get; set; }
        public FileImageSource Icon { get; set; }

        /// <summary>
        /// Starts false, and only subclasses can read or change it.
        /// </summary>
        protected bool IsRefreshing { get; set; } = false;
        #endregion

        public abstract void RefreshContent();
        public abstract void OnResume();
    }
}
