/*
 * Contract of three parameterless methods, each returning an int value.
 */
namespace Backend.Helpers
{
    public interface IConcurrentUserCalculation
    {
        int LogIn();
        int LogOut();
        int GetCurrentValue();
    }
}
