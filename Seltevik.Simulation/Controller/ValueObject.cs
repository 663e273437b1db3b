/*
 * Keeps a component's previous and current value boxed as object. UpdateValue accepts only the
 * subclass's own type and only a value that differs from the current one. It then shifts current
 * into previous and returns true, and SimulationController notifies consumers only on true.
 */
namespace Seltevik.Simulation.Controller
{
	public abstract class ValueObject
	{
		protected object _newValue;
		protected object _oldValue;

		public ActiveComponents Componente { get; protected set; }

		protected ValueObject()
		{
		}

		public abstract bool UpdateValue(object newValue);
	}

	public class BooleanValue : ValueObject
	{
		#region Properties

		public bool OldValue { get { return (bool)_oldValue; } }
		public bool Value { get { return (bool)_newValue; } }

		#endregion

		public BooleanValue(ActiveComponents componente)
		{
			Componente = componente;
			_oldValue = _newValue = false;
		}

		public override bool UpdateValue(object newValue)
		{
			if (newValue is bool && !newValue.Equals(_newValue))
			{
				_oldValue = _newValue;
				_newValue = newValue;
				return true;
			}

			return false;
		}
	}

	public class DoubleValue : ValueObject
	{
		#region Properties

		public double OldValue { get { return (double)_oldValue; } }
		public double Value { get { return (double)_newValue; } }

		#endregion

		public DoubleValue(ActiveComponents componente)
		{
			Componente = componente;
			// Both values start at 0.0, so updating to 4.5 first reports OldValue 0 and Value 4.5.
			_oldValue = _newValue = 0.0;
		}

		public override bool UpdateValue(object newValue)
		{
			// double.Equals treats NaN as equal to NaN and 0.0 as equal to −0.0, so these repeats
			// count as no change.
			if( newValue is double && !newValue.Equals(_newValue))
			{
				_oldValue = _newValue;
				_newValue = newValue;
				return true;
			}

			return false;
		}
	}
}
