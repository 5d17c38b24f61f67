/*
 * Vacation appointment that carries only what AppointmentBase provides, with an empty constructor.
 */
namespace Education.VOs
{
    public class Vacation : AppointmentBase
    {
        #region Ctor

        public Vacation()
        {
        }

        #endregion
    }
}
