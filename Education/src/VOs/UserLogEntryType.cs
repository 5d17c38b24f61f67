/*
 * Log entry kinds numbered 0 to 5, which differ from AppointmentType: Absence is 5 here but 0
 * there.
 */
namespace Education.VOs
{
	public enum UserLogEntryType
	{
		Message = 0,
		Operation = 1,
		Event = 2,
		Vacation = 3,
		PracticalTrainingUnit = 4,
		Absence = 5
	}
}
