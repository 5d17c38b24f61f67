/*
 * Pairs a Title string with a Description string. Both start out null.
 */
namespace Education.VOs
{
    public class Profile
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }
}
