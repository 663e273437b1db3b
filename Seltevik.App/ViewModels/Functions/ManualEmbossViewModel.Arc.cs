using System;
using Seltevik.Config;

namespace Seltevik.App.ViewModels.Functions
{
    public partial class ManualEmbossViewModel
    {
        /// <summary>
        /// Arc through the distance (chord) and the depth (height of the arc): its length and total angle
        /// </summary>
        private void UpdateArc()
        {
            if (_distance > 0 && _depth > 0)
            {
                // For chord c and height h: angle = 4·atan(2h/c), radius = (c²/4 + h²)/(2h). Chord
                // 100, depth 60 gives radius 50.83, 200.8° and arc 178.1.
                double angle = 4.0 * Math.Atan(2.0 * _depth / _distance);
                double radius = (_distance * _distance / 4.0 + _depth * _depth) / (2.0 * _depth);
                _arcLen = Math.Round(radius * angle, 1);
                TotalAngle = Math.Round(angle * 180.0 / Math.PI, 1);
            }
            else
            {
                _arcLen = 0;
                TotalAngle = 0;
            }

            ArcLen = MachineConfigService.Instance.ConfigData.AppConfig.IsInch
                ? $"{App.ToInch(_arcLen):0.000}"
                : $"{_arcLen:0.0}";
            // Start is offered only for a nonzero arc.
            StartButtonEnabled = _arcLen > 0;
        }
    }
}
