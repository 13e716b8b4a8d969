/*
 * Key event kinds numbered from zero: none, recognize, tracking and lost.
 */
namespace branerix
{
    public enum KeyEvent { None = 0, RECOGNIZE = 1, TRACKING = 2, LOST = 3 }
}
