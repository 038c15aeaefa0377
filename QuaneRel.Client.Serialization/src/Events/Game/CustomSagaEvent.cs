/*
 * Game event whose whole payload is a CustomEventBase value held in a Container.
 */
using QuaneRel.Db.Model;
using QuaneRel.Db.Model.EffectSettings.CustomEvents;
using Lite.Events;

namespace QuaneRel.Events.Game
{
	public class CustomSagaEvent : LiteEventBase
	{
		[DataMember(Code = 0)]
		public Container<CustomEventBase> Data { get; set; }
	}
}
