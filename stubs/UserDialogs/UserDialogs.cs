// Stand-in for Acr.UserDialogs: progress dialogs; every shown one is listed in
// UserDialogs.ShownProgress for the device host to display.
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        None,
        Clear,
        Black,
        Gradient
    }

    public class ProgressDialogConfig
    {
        public string Title { get; private set; }
        public bool IsDeterministic { get; private set; }
        public bool AutoShow { get; private set; } = true;
        public MaskType MaskType { get; private set; }

        public ProgressDialogConfig SetTitle(string title) { Title = title; return this; }
        public ProgressDialogConfig SetIsDeterministic(bool isDeterministic) { IsDeterministic = isDeterministic; return this; }
        public ProgressDialogConfig SetAutoShow(bool autoShow) { AutoShow = autoShow; return this; }
        public ProgressDialogConfig SetMaskType(MaskType maskType) { MaskType = maskType; return this; }
    }

    public interface IProgressDialog
    {
        string Title { get; }
        void Show();
        void Hide();
    }

    public interface IUserDialogs
    {
        IProgressDialog Progress(ProgressDialogConfig config);
    }

    public class UserDialogs : IUserDialogs
    {
        private static readonly List<IProgressDialog> Shown = new List<IProgressDialog>();

        public static IUserDialogs Instance { get; } = new UserDialogs();

        /// <summary>The activity the dialogs are shown over.</summary>
        public static Func<Android.App.Activity> CurrentActivity { get; private set; }

        public static void Init(Func<Android.App.Activity> topActivity)
        {
            CurrentActivity = topActivity;
        }

        /// <summary>The progress dialogs shown now.</summary>
        public static IReadOnlyList<IProgressDialog> ShownProgress
        {
            get
            {
                lock (Shown)
                    return Shown.ToArray();
            }
        }

        public IProgressDialog Progress(ProgressDialogConfig config)
        {
            // Only the title is kept here: IsDeterministic and MaskType are ignored, and showing
            // just lists the dialog in ShownProgress instead of putting a native dialog on screen
            // as Acr.UserDialogs does.
            var dialog = new ProgressDialog(config.Title);
            if (config.AutoShow)
                dialog.Show();
            return dialog;
        }

        private class ProgressDialog : IProgressDialog
        {
            public ProgressDialog(string title)
            {
                Title = title;
            }

            public string Title { get; }

            public void Show()
            {
                lock (Shown)
                    if (!Shown.Contains(this))
                        Shown.Add(this);
            }

            public void Hide()
            {
                lock (Shown)
                    Shown.Remove(this);
            }
        }
    }
}
