/*
 * Typed operation result with a HasResult flag, attachable UserData and an OnReceived event.
 */
using System;

namespace QuaneRel
{
  public interface IOperationResult<T>
  {
    object UserData { get; set; }

    T Result { get; }

    bool HasResult { get; }

    bool ComputedLocally { get; }

    event Action<IOperationResult<T>> OnReceived;
  }
}
