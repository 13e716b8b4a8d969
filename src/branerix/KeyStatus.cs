/*
 * Key states running from load through recognition and tracking to lost and unload.
 */
namespace branerix
{
    public enum KeyStatus
    {
        NONE = 0, LOAD = 1, FREE = 2, RECOGNIZE = 3, TRACKING = 4, LOST = 5, UNLOAD = 6
    }
}
