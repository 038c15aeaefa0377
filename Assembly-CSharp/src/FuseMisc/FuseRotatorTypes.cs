/*
 * Gender, error and purchase-state enums, each numbered implicitly from zero in declaration order.
 */
namespace FuseMisc
{
	public enum Gender
	{
		UNKNOWN,
		MALE,
		FEMALE,
		UNDECIDED,
		WITHHELD,
	}

	public enum FuseError
	{
		NONE,
		NOT_CONNECTED,
		REQUEST_FAILED,
		SERVER_ERROR,
		BAD_DATA,
		SESSION_FAILURE,
		INVALID_REQUEST,
		UNDEFINED,
	};

	public enum IAPState
	{
		PURCHASED,
		CANCELED,
		REFUNDED
	}
}
