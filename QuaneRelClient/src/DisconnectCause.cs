namespace QuaneRel.Client
{
	/// <summary>
	/// Reason for the last disconnect; None means no disconnect has happened.
	/// </summary>
	public enum DisconnectCause
	{
		None,
		DisconnectByServerUserLimit,
		ExceptionOnConnect,
		DisconnectByServer,
		TimeoutDisconnect,
		ClientCustomTimeoutDisconnect,
		Exception,
		InvalidAuthentication,
		InvalidAuthenticationVersion,
		InvalidAuthenticationRegistrationCountry,
		Ban,
		UserTemporarilyUnavailable,
		ClientException,
		ServerCapacityIsFull,
		// Named by the game's connection screens; this client does not set them itself.
		ClientConnectionRequestDeclinedByServerWhenClientExist,
		ClientSeatedTimeout,
		UserCreationFailed,
	}
}
