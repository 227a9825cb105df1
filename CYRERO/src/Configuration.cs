/*
 * Holds the base address that LocalReading puts before its API paths.
 */
namespace CYRERO
{
    public static class Configuration
    {
        public static string CYRERO_IP = "http://localhost:8888";
    }
}
