/*
 * Holds the server version as a const, so it is compiled into every caller.
 */
namespace QuaneRel.Properties
{
    public static class ServerVersion
    {
        public const string V = "1.15.0.47";
	}
}
