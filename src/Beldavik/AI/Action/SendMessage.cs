/*
 * Sends a Unity message by name to a target object, optionally with one argument. It reports
 * SUCCESS whether or not any component handled the message.
 */
using UnityEngine;
using RAIN.Action;
using RAIN.Core;
using RAIN.Representation;
using RAIN.Serialization;

namespace Beldavik.AI.Action
{
	using AI = RAIN.Core.AI;

	[RAINAction]
	public class SendMessage : RAINAction
	{
		[RAINSerializableField]
		public Expression Target = new Expression();

		[RAINSerializableField]
		public Expression Message = new Expression();
		
		[RAINSerializableField]
		public Expression Parameter = new Expression();
		
		[RAINSerializableField]
		public Expression RequireReceiver = new Expression();

		public override ActionResult Execute(AI ai)
		{
			GameObject target = Target.Evaluate<GameObject>(ai.DeltaTime, ai.WorkingMemory);
			string message = Message.Evaluate<string>(ai.DeltaTime, ai.WorkingMemory);
			object parameter = Parameter.Evaluate<object>(ai.DeltaTime, ai.WorkingMemory);
			bool requireReceiver = RequireReceiver.Evaluate<bool>(ai.DeltaTime, ai.WorkingMemory);

			// A null target falls back to the AI's own body.
			if (target == null)
				target = ai.Body;

			// A null parameter selects the overload without an argument, so the receiving method
			// is called with no value. RequireReceiver makes Unity log an error when no component
			// handles the message.
			if (parameter != null)
				target.SendMessage(message, parameter, (requireReceiver ? SendMessageOptions.RequireReceiver : SendMessageOptions.DontRequireReceiver));
			else
				target.SendMessage(message, (requireReceiver ? SendMessageOptions.RequireReceiver : SendMessageOptions.DontRequireReceiver));
			
			return ActionResult.SUCCESS;
		}
	}
}
