/*
 * Holds a list of back gauge positions in which -1 marks an unused slot, and applies element-wise
 * arithmetic to the used slots only. Each public Add, Subtract, Multiply and Divide overload
 * forwards to one of two private DoOperation methods. One applies a single value to every used
 * slot; the other applies a per-slot list that must match Positions in length. A gauge built from
 * a length starts with ten equal slots, and one built from a list copies that list.
 */
using System.Xml.Serialization;

namespace Seltevik.Core.Data.Import.Variobend
{
    [Serializable]
    public class BackGauge
    {
        public List<float> Positions
        {
            get; private set;
        }

        /// <summary>
        /// Leaves Positions null; the public constructors chain to it and then assign Positions.
        /// </summary>
        private BackGauge()
        {
        }

        public BackGauge(float length) : this()
        {
            Positions = CreateBackGaugePositions(length);
        }

        public BackGauge(List<float> positions)
            : this()
        {
            // The incoming list is copied, so later changes to the caller's list do not reach this
            // gauge; a null list throws from the List constructor.
            Positions = new List<float>(positions);
        }

        public override string ToString()
        {
            string s = "";
            for (int i = 0; i < Positions.Count; i++)
            {
                // Each value gets two decimals and a trailing literal space in the current
                // culture, unused slots included, so {12.5, -1} gives "12.50 -1.00 ".
                s += Positions[i].ToString("0.00 ");
            }
            return s;
        }

        public void Add(float length)
        {
            DoOperation(length, Operation.Add);
        }

        public void Add(List<float> lengths)
        {
            DoOperation(lengths, Operation.Add);
        }

        public void Subtract(float length)
        {
            DoOperation(length, Operation.Subtract);
        }

        public void Subtract(List<float> lengths)
        {
            DoOperation(lengths, Operation.Subtract);
        }

        public void Multiply(float length)
        {
            DoOperation(length, Operation.Multiply);
        }

        public void Multiply(List<float> lengths)
        {
            DoOperation(lengths, Operation.Multiply);
        }

        public void Divide(float length)
        {
            DoOperation(length, Operation.Divide);
        }

        public void Divide(List<float> lengths)
        {
            DoOperation(lengths, Operation.Divide);
        }

        public float GetRightmostPosition()
        {
            // Index 0 counts as the rightmost side: this returns the first used slot and
            // GetLeftmostPosition returns the last. Both throw InvalidOperationException when
            // every slot is -1.
            return Positions.First(p => p != -1);
        }

        public float GetLeftmostPosition()
        {
            return Positions.Last(p => p != -1);
        }

        /// <summary>
        /// Converts this instance to a list of ints with all values
        /// rounded to the nearest int value.
        /// </summary>
        public List<int> ConvertToInt()
        {
            // Pre-sized with zeros so entries can be assigned by index; unused slots come out as
            // -1.
            List<int> converted = new List<int>(new int[Positions.Count]);

            // Math.Round without a mode rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
            for (int i = 0; i < Positions.Count; ++i)
                converted[i] = (int)Math.Round(Positions[i], 0);

            return converted;
        }

        private List<float> CreateBackGaugePositions(float length)
        {
            // All ten slots are overwritten with length, so a new gauge has no unused slots unless
            // length itself is -1.
            List<float> positions = new List<float>(new float[] { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 });
            positions[0] = length;
            positions[1] = length;
            positions[2] = length;
            positions[3] = length;
            positions[4] = length;
            positions[5] = length;
            positions[6] = length;
            positions[7] = length;
            positions[8] = length;
            positions[9] = length;
            return positions;
        }

        private void DoOperation(float length, Operation operation)
        {
            for (int i = 0; i < Positions.Count; i++)
            {
                // Unused slots are skipped so they keep their -1 marker; a result that lands
                // exactly on -1 is treated as unused afterwards. Division by zero follows float
                // rules and gives infinity or NaN instead of throwing.
                if (Positions[i] != -1)
                {
                    switch (operation)
                    {
                        case Operation.Add:
                            Positions[i] += length;
                            break;
                        case Operation.Subtract:
                            Positions[i] -= length;
                            break;
                        case Operation.Multiply:
                            Positions[i] *= length;
                            break;
                        case Operation.Divide:
                            Positions[i] /= length;
                            break;
                    }
                }
            }
        }

        private void DoOperation(List<float> lengths, Operation operation)
        {
            if (lengths == null)
                throw new ArgumentNullException("lengths");

            // The list needs one entry per slot, unused ones included, and those entries are
            // ignored. For example, positions {100, -1} with Add {5, 7} give {105, -1}.
            if (lengths.Count != Positions.Count)
                throw new ArgumentException(
                    string.Format("The length of the list does not match the number of positions. Expected length: {0}", Positions.Count), "lengths");

            for (int i = 0; i < Positions.Count; i++)
            {
                if (Positions[i] != -1)
                {
                    switch (operation)
                    {
                        case Operation.Add:
                            Positions[i] += lengths[i];
                            break;
                        case Operation.Subtract:
                            Positions[i] -= lengths[i];
                            break;
                        case Operation.Multiply:
                            Positions[i] *= lengths[i];
                            break;
                        case Operation.Divide:
                            Positions[i] /= lengths[i];
                            break;
                    }
                }
            }
        }

        private enum Operation
        {
            Add,
            Subtract,
            Multiply,
            Divide,
        }
    }
}
