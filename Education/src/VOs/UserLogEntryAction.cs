/*
 * Log entry actions with explicit values: Created is 0, Updated is 1 and Deleted is 2.
 */
namespace Education.VOs
{
	public enum UserLogEntryAction
	{
		Created = 0,
		Updated = 1,
		Deleted = 2
	}
}
