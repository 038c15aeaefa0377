/*
 * Enums for in-app purchase checks: whether a request only verifies or also consumes, and a short
 * result code where zero is success and every failure is negative.
 */
namespace QuaneRel.Common
{
    public enum IapRequestModeEnum
    {
        Verify, //no consume
        Consume, //verify + consume
    }

    public enum IapCheckResult : short
    {
        Ok = 0,
        Exception=-1,
        WrongProduct=-2,
        WrongBid=-3,
        WrongDate=-4,
        AlreadyVerified=-5,
        AlreadyConsumed=-6,
        PurchaseCanceled = -7,
        ReceiptSourceIsNotValid=-8,
        ReceiptSourceIsNotVerified=-9,
        OtherError=-10,
        WrongInputData=-11
    }//iap check result
}
