/*
 * Declares the native entry points as static externs; the runtime loads the HiAR_Unity library and
 * binds each function by its method name on first call, so a missing library surfaces only when a
 * call is made. Most boolean returns are marshalled as one byte, and strings as ANSI. Pose and
 * projection matrices travel as 16-float arrays that the callee fills in place, and text results
 * come back through a caller-supplied StringBuilder passed with a length.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

/// <summary>
/// P/Invoke bindings to the native library HiAR_Unity, used by HiARPlugin on every platform but iPhone.
/// </summary>
public class NativePluginAW
{
    [DllImport("HiAR_Unity")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarInit();

    [DllImport("HiAR_Unity")]
    public static extern void hiarRegisterLogCallback([MarshalAs(UnmanagedType.FunctionPtr)] HiARPlugin.LogCallback callback);

    [DllImport("HiAR_Unity")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarGetAlgorithmVersion([MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, int length);

    [DllImport("HiAR_Unity")]
    public static extern int hiarGetErrorType();

    [DllImport("HiAR_Unity")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarClose();

    [DllImport("HiAR_Unity")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarIsOpen();

    [DllImport("HiAR_Unity")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarStop();

    [DllImport("HiAR_Unity", CharSet = CharSet.Ansi)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarStartBackgroundCamera(float nearPlane, float farPlane, string vconf, byte[] cparaBuff, int cparaBuffLen, int rcparaBuffLen, int flip, int flop);

    /// <summary>
    /// The IntPtr is passed through unchanged; the memory it points to is neither marshalled nor
    /// pinned by this declaration.
    /// </summary>
    [DllImport("HiAR_Unity")]
    public static extern int hiarSetImage(IntPtr data, int len);

    [DllImport("HiAR_Unity")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarGetProjectMatrix(float width, float height, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] float[] matrix);

    [DllImport("HiAR_Unity")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarGetCameraParams(out int width, out int height);

    [DllImport("HiAR_Unity")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarGetFrame();

    [DllImport("HiAR_Unity")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarProcessFrame();

    [DllImport("HiAR_Unity")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarUpdateFrame(IntPtr colors);

    [DllImport("HiAR_Unity")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarUpdateFrame32(IntPtr colors32);

    [DllImport("HiAR_Unity")]
    public static extern int hiarUpdateSmallFrame32(int max_short_edge, IntPtr smallBuffer);

    [DllImport("HiAR_Unity")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarGetTargetPatternInfo(int targetID, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] float[] matrix, out float width, out float height, out int imageSizeX, out int imageSizeY);

    [DllImport("HiAR_Unity")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarGetTargetOptionBool(int targetID, int option);

    /// <summary>
    /// This bool parameter has no MarshalAs, so it uses the default four-byte Win32 BOOL rather
    /// than the one-byte form the returns use.
    /// </summary>
    [DllImport("HiAR_Unity")]
    public static extern void hiarSetTargetOptionBool(int targetID, int option, bool value);

    [DllImport("HiAR_Unity")]
    public static extern void hiarSetTargetOptionFloat(int targetID, int option, float value);

    [DllImport("HiAR_Unity")]
    public static extern void hiarSetNFTMultiMode(bool on);

    [DllImport("HiAR_Unity")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarGetNFTMultiMode();

    [DllImport("HiAR_Unity", CharSet = CharSet.Ansi)]
    public static extern int hiarAddTarget(string cfg);

    [DllImport("HiAR_Unity")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarRemoveTarget(int targetID);

    /// <summary>
    /// The type argument is passed through as is; the return is an int rather than a bool.
    /// </summary>
    [DllImport("HiAR_Unity")]
    public static extern int hiarGetTargetTransformation(int targetID, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] float[] matrix, int type);

    [DllImport("HiAR_Unity", CharSet = CharSet.Ansi)]
    public static extern int hiarAuthEncryption(string str1, string str2, string str3, string str4, string str5, string str6, string str7, string str8, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, int length);

    [DllImport("HiAR_Unity", CharSet = CharSet.Ansi)]
    public static extern int hiarRequestEncryption(string str1, string str2, string str3, string str4, string str5, string str6, string str7, string str8, string str9, int i, string str11, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, int length);

    [DllImport("HiAR_Unity")]
    public static extern int hiarResetMotionDetector();

    [DllImport("HiAR_Unity")]
    public static extern int hiarDetectMotion();

    [DllImport("HiAR_Unity")]
    public static extern int hiarGetFeaturesNumOfImage(out int keyNum);

    [DllImport("HiAR_Unity")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarSetFarRecogMode(bool on);

    [DllImport("HiAR_Unity")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarSetSideViewRecogMode(bool on);

    [DllImport("HiAR_Unity")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarSetTargetHorizontal(bool on);

    [DllImport("HiAR_Unity")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarSetSensorFusionMode(bool on);

    [DllImport("HiAR_Unity")]
    public static extern int hiarSetMaxTargetNum(int num, int type);
}
