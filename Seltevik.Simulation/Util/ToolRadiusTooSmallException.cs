/*
 * Exception holding the minimum tool radius, rounded to one decimal (e.g. 2.46 becomes 2.5).
 */
using System;

namespace Seltevik.Simulation.Util
{
    public class ToolRadiusTooSmallException : Exception
    {
        public double MinToolRadius { get; private set; }
        public ToolRadiusTooSmallException(double min) 
            : base("Tool radius to small")
        {
            MinToolRadius = Math.Round(min, 1);
        }
    }
}
