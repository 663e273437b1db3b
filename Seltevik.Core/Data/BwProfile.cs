/*
 * Holds a named profile made of sheet segments, with drafting settings and a taper flag.
 */
using System;
using System.Collections.Generic;

namespace Seltevik.Core.Data
{
    public class BwProfile
    {
        public string Name { get; set; }
        
        public DraftingData Drafting { get; set; }
        public bool IsTaper { get; set; }
        private List<SheetSegment> _segments;

        public BwProfile(string name)
        {
            Name = name;
            _segments = new List<SheetSegment>();
            Drafting = new DraftingData();
        }
        public void AddLineSegment(double length, double angle)
        {
        }
        /// <summary>
        /// Gives the next segment a letter identifier from the current count: 0 segments give "a",
        /// 25 give "z", 26 give "aa", 52 give "ba".
        /// </summary>
        private string GetNextSegmentId()
        {
            string id = "";
            int n = _segments.Count;
            while (n/26 > 0)
            {
                int l = (n / 26) - 1;
                char c = Convert.ToChar(97+l);
                id = c.ToString();
                n = n / 26;
            }
            char cx = Convert.ToChar(97+_segments.Count % 26);
            id = $"{id}{cx}"; 
            return id;
        }
    }
}
