/*
 * Contract with a single method that returns a base URL as a string.
 */
namespace Education.Interfaces {
    public interface IBaseUrl {
        string Get();
    }
}
