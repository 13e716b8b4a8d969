using System;
using System.Text;
using System.Runtime.InteropServices;

using UnityEngine;
using HiARPlugin;

/// <summary>
/// P/Invoke bindings to a native library linked statically into the app, hence "__Internal"; the
/// names must match the exported C symbols exactly.
/// </summary>
public static class NativePluginIM
{
/* ----------------------------- C API---------*/
    [DllImport("__Internal")]
	public static extern void hiarRequestCamera();  

    /// <summary>
    /// The callback delegate must stay referenced on the managed side while native code may still
    /// call it, or the garbage collector can collect it.
    /// </summary>
    [DllImport("__Internal", CallingConvention = CallingConvention.Cdecl)]
    public static extern void hiarRequestCameraEx(OpenCameraCallback callback);

    [DllImport("__Internal")]
    public static extern void hiarRegisterLogCallback(LogCallback callback);

    /// <summary>
    /// Native bools are returned as one byte, so I1 marshaling is required; the default four-byte
    /// BOOL would read garbage in the upper bytes.
    /// </summary>
    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarInit();

    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarGetAlgorithmVersion([MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, int length);

    [DllImport("__Internal")]
    public static extern int hiarGetErrorType();

    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarClose();

    /// <summary>
    /// The string is marshaled as ANSI; cparaBuffLen must equal the byte count of cparaBuff, which
    /// is passed as a pointer.
    /// </summary>
    [DllImport("__Internal", CharSet = CharSet.Ansi)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarStartBackgroundCamera(float nearPlane, float farPlane, string vconf, byte []cparaBuff, int cparaBuffLen, int closeInnerVedioFlag, int innerWidth, int innerHeight);

    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarIsOpen();

    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarStop();

    /// <summary>
    /// The matrix must be a preallocated array of 16 floats, filled in place by native code.
    /// </summary>
    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarGetProjectMatrix(float nearPlane, float farPlane, [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] float[] matrix);   

    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarGetCameraParams(out int width, out int height);   

    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarGetFrame();   

    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarProcessFrame();

    /// <summary>
    /// colors must point at pinned pixel memory large enough for a full camera frame, sized from
    /// hiarGetCameraParams.
    /// </summary>
    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarUpdateFrame(System.IntPtr colors);   

    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarUpdateFrame32(System.IntPtr colors32); 

    /// <summary>
    /// The return is an int yet marshaled as I1, so only its low byte comes back to managed code.
    /// </summary>
    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern int hiarUpdateSmallFrame32(int max_short_edge, System.IntPtr smallBuffer);

    /// <summary>
    /// Same as the call above, but takes a managed byte array and reports the written length
    /// through bufferSize.
    /// </summary>
    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern int hiarUpdateSmallFrame32_iOS(int max_short_edge, byte[] samllBuffer, out int bufferSize);

    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarUpdateFrameGL(int textureID);

    [DllImport("__Internal")]
    public static extern void hiarSetUnityRenderTextureID(int textureID);


    /// <summary>
    /// 获取图像识别类型的目标信息
    /// </summary>
    /// <param name="targetID">Target identifier.</param>
    /// <param name="matrix">Matrix.</param>
    /// <param name="width">Width.</param>
    /// <param name="height">Height.</param>
    /// <param name="imageSizeX">Image size x.</param>
    /// <param name="imageSizeY">Image size y.</param>
    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarGetTargetPatternInfo(int targetID, [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] float[] matrix, out float width, out float height, out int imageSizeX, out int imageSizeY);

    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarGetTargetOptionBool(int targetID, int option);

    [DllImport("__Internal")]
    public static extern void hiarSetTargetOptionBool(int targetID, int option, bool value);

    [DllImport("__Internal")]
    public static extern void hiarSetTargetOptionFloat(int targetID, int option, float value);

    [DllImport("__Internal")]
    public static extern void hiarSetNFTMultiMode(bool on);

    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarGetNFTMultiMode();

	[DllImport("__Internal", CharSet=CharSet.Ansi)]
	public static extern int hiarAddTarget(string cfg);

    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarRemoveTarget(int targetID);

    /// <summary>
    /// matrix must hold 16 floats; the int result is cut to its low byte by the I1 marshaling.
    /// </summary>
    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern int hiarGetTargetTransformation(int targetID, [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] float[] matrix, int type);

    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern int hiarAuthEncryption(string str1, string str2, string str3, string str4, string str5, string str6, string str7, string str8, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, int length);

    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern int hiarRequestEncryption(string str1, string str2, string str3, string str4, string str5, string str6, string str7, string str8, string str9, int i, string str11, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, int length);

    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern int hiarResetMotionDetector();

    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern int hiarDetectMotion();

    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern int hiarGetFeaturesNumOfImage(out int keyNum);


	//远距离识别
	[DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
	public static extern bool hiarSetFarRecogMode(bool on);

	//侧边识别
	[DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
	public static extern bool hiarSetSideViewRecogMode(bool on);

	//横板识别
	[DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
	public static extern bool hiarSetTargetHorizontal(bool on);

	//传感器数据
	[DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
	public static extern bool hiarInputSensorData(float[] data);

	/// <summary>
	/// Sensor samples come in through hiarInputSensorData above.
	/// </summary>
	[DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
	public static extern bool hiarSetSensorFusionMode(bool on);
 
	/// <summary>
	/// The int result is cut to its low byte by the I1 marshaling.
	/// </summary>
	[DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
	public static extern int hiarSetMaxTargetNum(int num, int type);


	//外部输入图片，数据为rgb顺序,  外部自行保证数据长度合法(width*height*3)
	[DllImport("__Internal")]
	[return: MarshalAs(UnmanagedType.I1)]
	public static extern int hiarSetImage(System.IntPtr data, int len);


}
