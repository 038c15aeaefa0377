/*
 * Short result codes: Ok is zero, generic failures are small negatives, and specific rejections
 * count down from 32767, the largest short.
 */
namespace QuaneRel.Operations
{
    public enum ErrorCode : short
    {
        OperationDenied = -3,
        OperationInvalid = -2,
        InternalServerError = -1,
        Ok = 0,
        InvalidAuthentication = 32767,
        GameFull = 32765,
        GameClosed = 32764,
        InvalidAuthenticationVersion = 32754,
        InvalidAuthenticationRegistrationCountry = 32753,
        Ban = 32752,
        UserTemporarilyUnavailable = 32751,
        ServerCapacityIsFull = 32750,
    }
}
