/*
 * Where a key is loaded from: local, cloud, or both combined.
 */
namespace branerix
{
    public enum KeyPathType { LOCAL = 0, CLOUD = 1, LOCAL_CLOUD = 2 }
}
