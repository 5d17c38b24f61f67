/*
 * Carries a server address, user name and password as plain settable strings.
 */
namespace EducationCore.DataControllerCore
{
    public class AuthSettings
    {
        public string ServerUrl { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
