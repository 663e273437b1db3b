/*
 * Holds the bindable state of a bend-correction panel: a flag for the accordion OK button and
 * three correction values, one per angle band named in their summaries. Every setter returns early
 * when the new value equals the stored one, so PropertyChanged fires only on an actual change.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Seltevik.App.ViewModels.Controls
{
    public class BendCorrectionControlViewModel : ViewModelBase
    {
        /// <summary>
        /// All four fields keep their defaults, false and 0, until a binding or caller assigns
        /// them.
        /// </summary>
        private bool enable;
        private double correction_50;
        private double correction_100;
        private double correction_150;

        /// <summary>
        /// Accordion OK-Button wird aktiviert.
        /// </summary>
        public bool Enable
        {
            get => enable;
            set
            {
                if (enable == value)
                    return;
                enable = value;
                RaisePropertyChanged(nameof(Enable));
            }
        }

        /// <summary>
        /// Schwungkorrektur unter 100°
        /// </summary>
        public double Correction_50
        {
            get => correction_50;
            set
            {
                // Doubles are compared exactly: setting 1.0 over 1.0 raises nothing, while 1.0
                // over 0.9999999 counts as a change and notifies.
                if (correction_50 == value)
                    return;
                correction_50 = value;
                RaisePropertyChanged(nameof(Correction_50));
            }
        }

        /// <summary>
        /// Schwungkorrektur zwischen 100 und 150°
        /// </summary>
        public double Correction_100
        {
            get => correction_100;
            set
            {
                if (correction_100 == value)
                    return;
                correction_100 = value;
                RaisePropertyChanged(nameof(Correction_100));
            }
        }

        /// <summary>
        /// Schwungkorrektur oberhalb 150°
        /// </summary>
        public double Correction_150
        {
            get => correction_150;
            set
            {
                if (correction_150 == value)
                    return;
                correction_150 = value;
                RaisePropertyChanged(nameof(Correction_150));
            }
        }
    }
}
