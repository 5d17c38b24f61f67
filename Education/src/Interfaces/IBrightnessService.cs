/*
 * Contract to set and read screen brightness as a float factor.
 */
namespace Education.Interfaces
{
    public interface IBrightnessService
    {
        void SetBrightness(float factor);
        float GetBrightness();
    }
}
