/*
 * Empty class with only a parameterless constructor and no state.
 */
namespace AppLogger
{
    public class Logger
    {
        public Logger() { }
    }
}
