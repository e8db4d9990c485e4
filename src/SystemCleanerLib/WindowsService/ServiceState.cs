/*
 * Three recorded service states, with None as the default zero value.
 */
namespace SystemCleanerLib.WindowsService
{
    public enum ServiceState
    {
        None,
        Running,
        Stop
    }
}
