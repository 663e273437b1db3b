/*
 * Wraps any object as a document stamped with local time when it is built.
 */
using Seltevik.Core.Data;
using System;

namespace Seltevik.Online.Models
{
    public class TimeSeriesModel : ModelBase
    {

        public int[]? ts { get; set; }
        public object? data { get; set; }
   
        /// <summary>
        /// Splits the time into six ints in the order year, month, day, hour, minute, second; for
        /// example 14:05:09 puts 14, 5 and 9 in ts[3] to ts[5].
        /// </summary>
        private void SetTimeStamp(DateTime dt)
        {
            ts = new int[6];
            ts[0] = dt.Year;
            ts[1] = dt.Month;
            ts[2] = dt.Day;
            ts[3] = dt.Hour;
            ts[4] = dt.Minute;
            ts[5] = dt.Second;
        }

        public TimeSeriesModel(object data) 
        {
            this.data = data;
            SetTimeStamp(DateTime.Now);
        }

    }

}
