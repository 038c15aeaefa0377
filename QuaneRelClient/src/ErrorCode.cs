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

        // The server's return codes, as shorts to compare with OperationResponse.ReturnCode.
        public const short Ok = (short)Operations.ErrorCode.Ok;
        public const short InvalidAuthentication = (short)Operations.ErrorCode.InvalidAuthentication;
        public const short InvalidAuthenticationVersion = (short)Operations.ErrorCode.InvalidAuthenticationVersion;
        public const short InvalidAuthenticationRegistrationCountry = (short)Operations.ErrorCode.InvalidAuthenticationRegistrationCountry;
        public const short InvalidAuthenticationBan = (short)Operations.ErrorCode.Ban;
        public const short InvalidAuthenticationUserTemporarilyUnavailable = (short)Operations.ErrorCode.UserTemporarilyUnavailable;
        public const short ServerCapacityIsFull = (short)Operations.ErrorCode.ServerCapacityIsFull;

        /// <summary>
        /// Any other failure, e.g. a request that could not be sent.
        /// </summary>
        public const short Other = -1;
    }
}
