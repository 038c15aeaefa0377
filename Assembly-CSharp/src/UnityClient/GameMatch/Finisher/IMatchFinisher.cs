/*
 * Finishes a match or leaves it, and is disposed when no longer needed.
 */
using System;

namespace UnityClient.GameMatch.Finisher
{
    public interface IMatchFinisher : IDisposable
    {
        void FinishMatch();
        void LeaveMatch();
    }
}
