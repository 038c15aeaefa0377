/*
 * Declares serializable custom event types under the BalanceMetadata model id: an abstract base
 * holding an optional Name, a SimpleEvent subclass that adds nothing, and a nested
 * Container<CustomEventBase> subclass with no members of its own.
 */
using System;
using AqlaSerializer;
using QuaneRel.Common.GameBalance;
using QuaneRel.Db.Model.EffectSettings;

namespace QuaneRel.Db.Model.EffectSettings.CustomEvents
{
	[Serializable]
	[SerializableType(ModelId = (AModelId)AqlaModels.BalanceMetadata)]
	public abstract class CustomEventBase
	{
		public string? Name { get; set; }

		[Serializable]
		[SerializableType(ModelId = (AModelId)AqlaModels.BalanceMetadata)]
		public class ContainerOfGCustomEventBase : Container<CustomEventBase>
		{
		}
	}

	[Serializable]
	[SerializableType(ModelId = (AModelId)AqlaModels.BalanceMetadata)]
	public class SimpleEvent : CustomEventBase
	{
	}
}
