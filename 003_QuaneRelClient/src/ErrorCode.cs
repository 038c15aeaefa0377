using System;
using ExitGames.Client.Photon;
using QuaneRel.Operations;

namespace QuaneRel.Client
{
    public class ErrorCode
    {
        /// <summary>
        /// Return code the server uses when the requested game does not exist.
        /// </summary>
        public const Int32 GameDoesNotExist = 32758;
    }
}
