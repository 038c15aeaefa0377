/*
 * Generic event-handler delegate shapes that pair a sender with typed arguments.
 */
using System;

namespace QuaneRel.Shared
{
  /// <summary>
  /// Contravariant TArgs lets a handler written for a base argument type bind here.
  /// </summary>
  public delegate void EventHandlerEx<in TArgs>(object sender, TArgs args);

  public delegate void OneArgHandler<T>(object sender, OneArgHandlerArgs<T> args);

  public delegate void TypedEventHandler<in TSender>(TSender sender, EventArgs args);

  public delegate void TypedEventHandler<in TSender, in TArgs>(TSender sender, TArgs args);
}
