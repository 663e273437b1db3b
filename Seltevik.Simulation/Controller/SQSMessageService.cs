/*
 * Turns each update into a JSON string with name and value fields and appends it to an in-memory
 * queue. The lock serializes concurrent enqueues.
 */
using Seltevik.Core;
using System.Collections.Generic;

namespace Seltevik.Simulation.Controller
{
	public class SQSPushMessageService : SQSServiceBase
	{
		Queue<string> _sendQueue;

		public SQSPushMessageService() : base("SQSPushMessageService")
		{
			_sendQueue = new Queue<string>();
		}

		public override void UpdateValue(string name, string value)
		{
			string jsonString = $"{{\"name\":\"{name}\",\"value\":\"{value}\"}}";

			lock(_sendQueue)
			{
				_sendQueue.Enqueue(jsonString);
			}
		}
	}
}
