/*
 * Eagerly created singleton that keeps the latest value for each ActiveComponents entry and a list
 * of consumers for each. UpdateValue creates a value object on first use. Only when the stored
 * value changes does Invalidate forward it to the SQS service, if one is set, and call the
 * consumers in registration order. Exceptions are logged so the remaining consumers still run.
 * Consumers may call UpdateValue inside ValueChanged, which nests a further Invalidate.
 */
using Seltevik.Config;
using Seltevik.Core.Util;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;

namespace Seltevik.Simulation.Controller
{
	public class SimulationController
	{
		private ILogger _logger;
		private Dictionary<ActiveComponents, ValueObject> _valueContainer;
		private Dictionary<ActiveComponents, List<IComponentConsumer>> _consumer;
		private SQSServiceBase _sqsService;

		#region Singleton

		public static SimulationController Instance { get; private set; } = new SimulationController();

		private SimulationController()
		{
			_logger = Log.ForContext<SimulationController>();
			_logger.Debug("SimulationController created.");

			_valueContainer = new Dictionary<ActiveComponents, ValueObject>();
			_consumer = new Dictionary<ActiveComponents, List<IComponentConsumer>>();
		}

		#endregion

		public void Initialize()
		{
		}

		public void Dispose()
		{
		}

		public void EnableCloudAccess()
		{
		}

		public void ConnectToCloudMachine(string machine)
		{
		}

		public List<string> GetMachinesOnline()
		{
			List<string> ret = new List<string>();
			return ret;
		}

		#region Value Interface

		public void RegisterConsumer(ActiveComponents activeComponent, IComponentConsumer consumer)
		{
			// Duplicate registrations are ignored, so a consumer is called at most once per
			// change.
			if (!_consumer.ContainsKey(activeComponent))
				_consumer.Add(activeComponent, new List<IComponentConsumer>());
			if (!_consumer[activeComponent].Contains(consumer))
				_consumer[activeComponent].Add(consumer);
		}

		public void UnregisterCosnumer(IComponentConsumer consumer)
		{
			foreach (var pair in _consumer)
			{
				if (pair.Value.Contains(consumer))
					pair.Value.Remove(consumer);
			}
		}

		public void UpdateValue(ActiveComponents activeComponent, double value)
		{
			if (!_valueContainer.ContainsKey(activeComponent))
				_valueContainer.Add(activeComponent, new DoubleValue(activeComponent));

			if (_valueContainer[activeComponent].UpdateValue(value))
			{
				Invalidate(activeComponent);
			}
		}

		public void UpdateValue(ActiveComponents activeComponent, bool value)
		{
			if (!_valueContainer.ContainsKey(activeComponent))
				_valueContainer.Add(activeComponent, new BooleanValue(activeComponent));

			if (_valueContainer[activeComponent].UpdateValue(value))
			{
				Invalidate(activeComponent);
			}
		}

		private void Invalidate(ActiveComponents activeComponent)
		{
			if(_sqsService != null)
			{
				_sqsService.UpdateValue(activeComponent.ToString(), _valueContainer[activeComponent].ToString());
			}

			if (_consumer.ContainsKey(activeComponent))
			{
				// Count is re-read on each pass, so consumers added to the list during the loop
				// are also called.
				for (int i = 0; i < _consumer[activeComponent].Count; ++i)
				{
					try
					{
						_consumer[activeComponent][i].ValueChanged(_valueContainer[activeComponent]);
					}
					catch (Exception e)
					{
						_logger.Error(e.Message);
					}
				}
			}
		}

		public void InvalidateAll()
		{
			// Resends the stored objects unchanged and skips the SQS service, so consumers that
			// apply Value − OldValue receive the last delta again.
			foreach (var pair in _consumer)
			{
				for (int i = 0; i < pair.Value.Count; ++i)
				{
					try
					{
						if (_valueContainer.ContainsKey(pair.Key))
							pair.Value[i].ValueChanged(_valueContainer[pair.Key]);
					}
					catch (Exception e)
					{
						_logger.Error(e.Message);
					}
				}
			}
		}

		#endregion
	}
}
