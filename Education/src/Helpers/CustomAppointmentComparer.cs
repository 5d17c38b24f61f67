/*
 * Orders grouped appointments by the StartTime of each group's first item, earliest first.
 * Non-GroupResult values and groups with null Items compare as equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Education.VOs;
using Microsoft.AppCenter.Crashes;
using Syncfusion.DataSource.Extensions;

namespace Education.Helpers
{
    public class CustomAppointmentComparer : IComparer<object>
    {
        public int Compare(object x, object y)
        {
            if (x.GetType() == typeof(GroupResult))
            {
                if ((x as GroupResult).Items != null && (y as GroupResult).Items != null)
                {
                    try
                    {
                        // Cast<AppointmentBase> throws if an item is of another type. Like an
                        // empty group, that ends in the catch with a result of 0.
                        DateTime dtX = (x as GroupResult).Items.Cast<AppointmentBase>().ElementAt(0).StartTime;
                        DateTime dtY = (y as GroupResult).Items.Cast<AppointmentBase>().ElementAt(0).StartTime;

                        if (dtX > dtY)
                            return 1;
                        if (dtX < dtY)
                            return -1;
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
