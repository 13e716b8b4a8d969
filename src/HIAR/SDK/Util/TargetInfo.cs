namespace HIAR.SDK.Util
{
    /// <summary>
    /// One image target of a dataset, as its XML's KeyItem describes it.
    /// </summary>
    public class TargetInfo
    {
        public string Name;
        public string TargetID;
        public int Width;
        public int Height;
        public string ExtName;
        public string Version;

        public TargetInfo(string name)
        {
            Name = name;
        }

        public TargetInfo(string name, string targetID, int width, int height, string extName, string version)
        {
            Name = name;
            TargetID = targetID;
            Width = width;
            Height = height;
            ExtName = extName;
            Version = version;
        }
    }
}
