/*
 * Appointment kinds with explicit values 0 to 4, which fix their numeric mapping.
 */
namespace Education.VOs
{
	public enum AppointmentType
	{
		Absence = 0,
		Vacation = 1,
		Event = 2,
		Operation = 3,
		PracticalTrainingUnit = 4
	}
}
