/*
 * Exposes the shared operation code a transaction belongs to.
 */
using QuaneRel.Operations;

namespace QuaneRel
{
    public interface ITransactionInfo
    {
        SharedOperationCodes OperationCode { get; }
    }
}
