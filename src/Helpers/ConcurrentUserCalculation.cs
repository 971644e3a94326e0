/*
 * Keeps a counter that LogIn raises and LogOut lowers; both return the value from before the
 * change.
 */
namespace Backend.Helpers
{
    public class ConcurrentUserCalculation : IConcurrentUserCalculation
    {
        private int i = 0;

        public int LogIn() { return i++; }
        public int LogOut() { return i--; }
        public int GetCurrentValue() { return i; }
    }
}
