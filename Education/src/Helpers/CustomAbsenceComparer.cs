/*
 * Orders grouped Absence items for a Syncfusion data source by the From date of each group's first
 * item, earliest first. Anything that is not a GroupResult, or a group with null Items, compares
 * as equal.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using Education.VOs;
using Syncfusion.DataSource.Extensions;

namespace Education.Helpers
{
    public class CustomAbsenceComparer : IComparer<object>
    {
        public int Compare(object x, object y)
        {
            if (x.GetType() == typeof(GroupResult))
            {
                if ((x as GroupResult).Items != null && (y as GroupResult).Items != null)
                {
                    try
                    {
                        DateTime dtX = (x as GroupResult).Items.Cast<Absence>().ElementAt(0).From;
                        DateTime dtY = (y as GroupResult).Items.Cast<Absence>().ElementAt(0).From;

                        if (dtX > dtY)
                            return 1;
                        if (dtX < dtY)
                            return -1;
                    }
                    catch (Exception ex)
                    {
                        // An empty group makes ElementAt throw. The error is reported to App
                        // Center and the pair compares as equal.
                        Crashes.TrackError(ex);
                    }
                }
            }
            return 0;
        }
    }
}
