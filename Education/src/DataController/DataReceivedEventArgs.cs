using System;

namespace Education.DataController
{
    /// <summary>
    /// What DataUiManager sends through MessagingCenter: the data received so far and whether
    /// loading has finished.
    /// </summary>
    public class DataReceivedEventArgs : EventArgs
    {
        public bool IsComplete { get; set; }

        public object Data { get; set; }
    }
}
