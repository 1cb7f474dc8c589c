/*
 * Shape of the status JSON; online is a string that APIManager compares to "true".
 */
namespace CyriBex
{
    class OnlineStatus
    {
        public string online { get; set; }
        public int uptime_in_seconds { get; set; }
    }
}
