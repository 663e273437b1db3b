/*
 * Base for services that receive component updates as name and value strings, with state from
 * StateModelBase.
 */
using Seltevik.Core;

namespace Seltevik.Simulation.Controller
{
	public abstract class SQSServiceBase : StateModelBase<SQSServiceState>
	{
		public abstract void UpdateValue(string name, string value);

		public SQSServiceBase(string name) : base(name)
		{
		}
	}
}
