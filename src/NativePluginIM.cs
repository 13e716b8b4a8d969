/*
 * Declares the IPhonePlayer side of the native engine API that HiARPlugin calls. The "__Internal"
 * library name makes each call resolve to a function linked into the app binary instead of a
 * separately loaded library. Several signatures differ from the HiARPlugin wrappers in argument
 * order or count, and HiARPlugin adapts them. Arrays passed as IntPtr must be pinned by the
 * caller. Arrays, strings and StringBuilder buffers declared directly are marshaled by the
 * runtime.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using UnityEngine;

public static partial class NativePluginIM
{
    [DllImport("__Internal")]
    public static extern bool hiarInit();

    /// <summary>
    /// The delegate is passed as a function pointer; HiARPlugin keeps a GCHandle on it so it stays
    /// reachable while registered.
    /// </summary>
    [DllImport("__Internal")]
    public static extern void hiarRegisterLogCallback([MarshalAs(UnmanagedType.FunctionPtr)] HiARPlugin.LogCallback log);

    /// <summary>
    /// Native code writes up to strLen characters into str; callers pass the StringBuilder
    /// capacity.
    /// </summary>
    [DllImport("__Internal")]
    public static extern bool hiarGetAlgorithmVersion(StringBuilder str, int strLen);

    [DllImport("__Internal")]
    public static extern bool hiarStop();

    [DllImport("__Internal")]
    public static extern bool hiarClose();

    [DllImport("__Internal")]
    public static extern bool hiarIsOpen();

    [DllImport("__Internal")]
    public static extern int hiarGetErrorType();

    /// <summary>
    /// The near and far planes come first. rcparaBuffLen, flip and flop are extra ints that
    /// HiARPlugin sends as 0.
    /// </summary>
    [DllImport("__Internal")]
    public static extern bool hiarStartBackgroundCamera(float nearPlane, float farPlane, string vconf, byte[] cparaBuff, int cparaBuffLen, int rcparaBuffLen, int flip, int flop);

    [DllImport("__Internal")]
    public static extern bool hiarGetProjectMatrix(float width, float height, float[] matrix);

    /// <summary>
    /// p must point to at least len bytes that stay fixed during the call, which HiARPlugin ensures
    /// by pinning the array.
    /// </summary>
    [DllImport("__Internal")]
    public static extern int hiarSetImage(IntPtr p, int len);

    [DllImport("__Internal")]
    public static extern bool hiarGetCameraParams(out int width, out int height);

    [DllImport("__Internal")]
    public static extern bool hiarGetFrame();

    /// <summary>
    /// Native code writes pixels through the pointer into an array that the caller has pinned.
    /// </summary>
    [DllImport("__Internal")]
    public static extern bool hiarUpdateFrame([In, Out] IntPtr colors);

    [DllImport("__Internal")]
    public static extern bool hiarUpdateFrame32([In, Out] IntPtr colors32);

    [DllImport("__Internal")]
    public static extern int hiarUpdateSmallFrame32(int max_short_edge, [In, Out] IntPtr smallBuffer);

    /// <summary>
    /// Unlike the IntPtr variants, this one takes the byte array for the runtime to marshal, and
    /// native code reports bufferSize through the out parameter.
    /// </summary>
    [DllImport("__Internal")]
    public static extern int hiarUpdateSmallFrame32_iOS(int max_short_edge, [In, Out] byte[] buffer, out int bufferSize);
    
    [DllImport("__Internal")]
    public static extern bool hiarProcessFrame();
    
    /// <summary>
    /// Native code fills matrix in place and returns the four sizes through out parameters.
    /// </summary>
    [DllImport("__Internal")]
    public static extern bool hiarGetTargetPatternInfo(int targetId, float[] matrix, out float width, out float height, out int imageSizeX, out int imageSizeY);

    [DllImport("__Internal")]
    public static extern bool hiarGetTargetOptionBool(int targetID, int option);

    [DllImport("__Internal")]
    public static extern void hiarSetTargetOptionFloat(int targetID, int option, float value);

    [DllImport("__Internal")]
    public static extern void hiarSetTargetOptionBool(int targetID, int option, bool value);

    [DllImport("__Internal")]
    public static extern void hiarSetNFTMultiMode(bool on);

    [DllImport("__Internal")]
    public static extern bool hiarGetNFTMultiMode();

    [DllImport("__Internal")]
    public static extern int hiarAddTarget(string cfg);

    [DllImport("__Internal")]
    public static extern bool hiarRemoveTarget(int targetID);


    /// <summary>
    /// The In and Out attributes make native writes to matrix visible in the managed array after
    /// the call.
    /// </summary>
    [DllImport("__Internal")]
    public static extern int hiarGetTargetTransformation(int targetID,[In,Out] float[] matrix, int type);

    /// <summary>
    /// Returns 0 on success, with the result written into str up to strLen characters; HiARPlugin
    /// turns any other return into "unknown".
    /// </summary>
    [DllImport("__Internal")]
    public static extern int hiarAuthEncryption(string str1, string str2, string str3, string str4,
                                                string str5, string str6, string str7, string str8,
                                                StringBuilder str, int strLen);

    /// <summary>
    /// Adds three arguments over hiarAuthEncryption, str9, i and str11, placed before the output
    /// buffer and its length.
    /// </summary>
    [DllImport("__Internal")]
    public static extern int hiarRequestEncryption(string str1, string str2, string str3, string str4,
                                                    string str5, string str6, string str7, string str8,
                                                    string str9, int i, string str11,
                                                    StringBuilder str, int strLen);

    /// <summary>
    /// The integer result is passed through HiARPlugin unchanged, like hiarDetectMotion's.
    /// </summary>
    [DllImport("__Internal")]
    public static extern int hiarResetMotionDetector();

    [DllImport("__Internal")]
    public static extern int hiarDetectMotion();

    // 分析前，可调用此接口获取特征码数目
    [DllImport("__Internal")]
    public static extern int hiarGetFeaturesNumOfImage(out int keyNum);

    // 远场识别模式开关，默认开启该选项，可关闭
    [DllImport("__Internal")]
    public static extern bool hiarSetFarRecogMode(bool on);

    // 侧视角模式开关,开启可提升侧视角的检测和跟踪能力，默认为关闭
    [DllImport("__Internal")]
    public static extern bool hiarSetSideViewRecogMode(bool on);

    // 靶标无透视开关，开启可优化靶面与屏幕平行的旋转效果。(默认为关闭)，需要开启HiARNFTOption.ESTIMATE_PLANE，并且将HiARNFTOption.SENSOR_FUSION为HiARNFTOption.SENSOR_FUSION_AR
    [DllImport("__Internal")]
    public static extern bool hiarSetTargetHorizontal(bool on);

    //开启或关闭传感器融合 （默认开启HiARNFTOption.SENSOR_FUSION_AR）注意：仅在HiARNFTOption.SENSOR_FUSION_IMU_ONLY模式下，需先调用hiarUpdateIMU获取当前角度，并输入到idata中；
    [DllImport("__Internal")]
    public static extern bool hiarSetSensorFusionMode(bool on);  
    /**
     * set the max target num
     * @param num : total num
     * @param type : HiARTargetType.IMAGE_TARGET or HiARTargetType.CLOUD_TARGET
     * @return current target num
     */
    [DllImport("__Internal")]
    public static extern int hiarSetMaxTargetNum(int num, int type);
}
