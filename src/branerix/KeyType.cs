/*
 * Key kinds, where NONE is -1 so real kinds start at zero.
 */
namespace branerix
{
    public enum KeyType { NONE = -1, IMAGE = 0, FM = 1 }
}
