/*
 * Load states running from NotReady through Loading to OK or Error.
 */
namespace branerix
{
    public enum IHsLoadStatus
    {
        NotReady = 0,
        Loading = 1,
        OK = 2,
        Error = 3,
        HasConfig= 4  //  当有下载配置后，设置此状态
    }
}
