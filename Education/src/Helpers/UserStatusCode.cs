/*
 * Codes for login and server failures start at 1000, and 1003 to 1008 are unassigned here.
 */
namespace Education.Helpers
{
	public enum UserStatusCode
	{
		InvalidCredentials = 1000,
		InvalidVersion = 1001,
		MissingLicense = 1002,

		MisconfigurationServer = 1009,
		ErroneousServerResponse = 1010,
		ErroneousServerAddress = 1011,
		ServerTimeout = 1012,
	}
}
