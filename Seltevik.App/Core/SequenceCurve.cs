using System;
using System.Globalization;
using Seltevik.Core.Util;
using Newtonsoft.Json;

namespace Seltevik.App.Core
{
    // an edge drawn as a radius: an arc over the chord CurveWidth with the height CurveHeight, bent in Steps small bends
    [Serializable]
    public class SequenceCurve : SequenceStep
    {
        public SequenceCurve() { }

        public SequenceCurve(Profile profile) : base(profile) { }

        public double CurveWidth
        {
            get => field;
            set { field = value; OnPropertyChanged(); }
        }

        public double CurveHeight
        {
            get => field;
            set { field = value; OnPropertyChanged(); }
        }

        // direction of the chord in degree, used for the first edge
        public double CurveBaseAngle { get; set; }

        public bool Flip { get; set; }

        [JsonIgnore]
        public override bool IsCurve => true;

        private double Radius => CurveWidth * CurveWidth / 8 / CurveHeight + CurveHeight / 2;

        // the angle the arc turns, in radians or degree
        public double GetAngle(bool inRadians)
        {
            var angle = 2 * Math.Asin(CurveWidth / 2 / Radius);
            return inRadians ? angle : MathUtil.Rad2Deg(angle);
        }

        // the length of the arc
        public double GetLength()
        {
            return CurveHeight == 0 ? CurveWidth : Radius * GetAngle(true);
        }

        [JsonIgnore]
        public int Steps
        {
            get
            {
                var width = Profile?.MaterialData?.MaterialBendInfo.RadiusMiddle?.StepWidth ?? 0;
                return width > 0 ? Math.Max(1, (int)Math.Round(GetLength() / width)) : 1;
            }
        }

        [JsonIgnore]
        public double StepWidth => Math.Round(GetLength() / Steps, 1);

        [JsonIgnore]
        public double Overbend => Profile?.MaterialData?.MaterialBendInfo.RadiusMiddle?.OverBend ?? 0;

        public override string ToString()
        {
            return base.ToString() + string.Format(CultureInfo.InvariantCulture, ",{0:0.000},{1:0.000},{2:0.0},{3}",
                CurveWidth, CurveHeight, CurveBaseAngle, Flip);
        }
    }
}
