/*
 * Marks Ban, UserTemporarilyUnavailable and ServerCapacityIsFull as not replaceable (IsReplacable
 * returns false); every other cause returns true.
 */
using System;

namespace QuaneRel.Client
{
    static class DisconnectCauseExtensions
    {
        public static Boolean IsReplacable(this DisconnectCause cause)
        {
            switch (cause)
            {
                case DisconnectCause.Ban:
                case DisconnectCause.UserTemporarilyUnavailable:
                case DisconnectCause.ServerCapacityIsFull:
                    return false;
                default:
                    return true;
            }
        }
    }
}
