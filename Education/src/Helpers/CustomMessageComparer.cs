/*
 * Orders grouped Message items by the CreationDate of each group's first item, newest first. Other
 * values, null Items and failures compare as equal.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using Education.VOs;
using Syncfusion.DataSource.Extensions;

namespace Education.Helpers
{
    public class CustomMessageComparer : IComparer<object>
    {
        public int Compare(object x, object y)
        {
            if (x.GetType() == typeof(GroupResult))
            {
                if ((x as GroupResult).Items != null && (y as GroupResult).Items != null)
                {
                    try
                    {
                        DateTime dtX = (x as GroupResult).Items.Cast<Message>().ElementAt(0).CreationDate;
                        DateTime dtY = (y as GroupResult).Items.Cast<Message>().ElementAt(0).CreationDate;

                        // The signs are reversed compared with the other comparers, so the later
                        // CreationDate sorts first.
                        if (dtX > dtY)
                            return -1;
                        if (dtX < dtY)
                            return 1;
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }
            }
            return 0;
        }
    }
}
