/*
 * Wraps the native AR engine behind one static API. Each method checks Application.platform and
 * forwards to NativePluginIM on IPhonePlayer and to NativePluginAW on every other platform,
 * adapting arguments where the native signatures differ. Managed arrays handed over as raw
 * pointers are pinned with a GCHandle for the length of the native call and released right after
 * it. String results are read from a preallocated StringBuilder whose capacity is passed as the
 * buffer length. The inited flag follows successful hiarInit and hiarClose calls, and the
 * registered log delegate is held by a GCHandle so the garbage collector keeps it alive.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public static class HiARPlugin
{
    /// <summary>
    /// Becomes true after a successful hiarInit and false after a successful hiarClose; a failed
    /// call to either leaves it unchanged.
    /// </summary>
    [NonSerialized] public static bool inited = false;

    public delegate void OpenCameraCallback(bool access);

    /// <summary>
    /// Signature of the native log hook; the message arrives as a C string and is marshaled to a
    /// managed string.
    /// </summary>
    public delegate void LogCallback([MarshalAs(UnmanagedType.LPStr)] string msg);

    /// <summary>
    /// Keeps the registered delegate referenced while native code may still call it.
    /// </summary>
    private static LogCallback logCallback = null;

    /// <summary>
    /// Handle on logCallback; it is freed before a new one is taken and when the callback is
    /// cleared.
    /// </summary>
    private static GCHandle logCallbackGCH;

    /// <summary>
    /// Returns the native result and sets inited only on success, so a failed init leaves the
    /// earlier value in place.
    /// </summary>
    public static bool hiarInit()
    {
        bool ret;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            ret = NativePluginIM.hiarInit();
        }
        else
        {
            ret = NativePluginAW.hiarInit();
        }
        
        if (ret)
        {
            inited = true;
        }

        return ret;
    }

    /// <summary>
    /// A non-null callback is stored and held by a fresh GCHandle before native code receives it,
    /// and any earlier handle is freed first. This ensures the delegate the native side holds is
    /// always reachable.
    /// </summary>
    public static void hiarRegisterLogCallback(LogCallback lcb)
    {
        if (lcb != null)
        {
            //register the callback delegate
            logCallback = lcb;
            //alloc refrence, avoid the System.GC auto delete
            if (logCallbackGCH.IsAllocated)
                logCallbackGCH.Free();
            logCallbackGCH = GCHandle.Alloc(logCallback);
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer)
            NativePluginIM.hiarRegisterLogCallback(lcb);
        else
            NativePluginAW.hiarRegisterLogCallback(lcb);

        // Runs after the native call, so the handle is freed only once native code has been told
        // to drop its callback; freeing it earlier could let the delegate be collected while still
        // registered.
        if (lcb == null)
        {
            logCallback = null;
            if (logCallbackGCH.IsAllocated)
                logCallbackGCH.Free();
        }
    }
    
    /// <summary>
    /// Native code fills a buffer of up to 128 characters; a false return yields the text "unknown"
    /// instead.
    /// </summary>
    public static String hiarGetAlgorithmVersion()
    {
        System.Text.StringBuilder version = new System.Text.StringBuilder(128);
        String content;
        bool ret;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            ret = NativePluginIM.hiarGetAlgorithmVersion(version, version.Capacity);
        else
            ret = NativePluginAW.hiarGetAlgorithmVersion(version, version.Capacity);

        if (ret)
            content = version.ToString();
        else
            content = "unknown";
        return content;
    }

    /**
     * 返回上一次的错误类型
     * @return errorType
     */
    public static int hiarGetErrorType()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            return NativePluginIM.hiarGetErrorType();
        else
            return NativePluginAW.hiarGetErrorType();
    }

    /**
         * 结束HiAR服务，释放资源。成功之后需要重新初始化。
         */
    public static bool hiarClose()
    {
        bool ret;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            ret = NativePluginIM.hiarClose();
        else
            ret = NativePluginAW.hiarClose();
        if (ret)
            inited = false;
        return ret;
    }

    /**
     * 判断HiAR是否初始化。
     * @return
     */
    public static bool hiarIsOpen()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            return NativePluginIM.hiarIsOpen();
        else
            return NativePluginAW.hiarIsOpen();
    }

    /**
    * 停止HiAR运行。
    * @return
    */
    public static bool hiarStop()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            return NativePluginIM.hiarStop();
        else
            return NativePluginAW.hiarStop();
    }

    /**
         * 启动背景相机。
         * @param vconf
         *            相机分辨率等参数。
         * @param cparaBuff
         *            内参。
         * @param cparaBuffLen
         *            内参大小。
         * @param nearPlane
         *            最小视野。
         * @param farPlane
         *            最大视野。
         * @return
         */
    public static bool hiarStartBackgroundCamera(String vconf, byte[] cparaBuff, int cparaBuffLen, float nearPlane,
        float farPlane)
    {
        // The native order puts nearPlane and farPlane first and adds three int parameters,
        // rcparaBuffLen, flip and flop, all sent as 0.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            return NativePluginIM.hiarStartBackgroundCamera(nearPlane, farPlane, vconf, cparaBuff, cparaBuffLen, 0, 0,
                0); //最后三个为false; ;
        else
            return NativePluginAW.hiarStartBackgroundCamera(nearPlane, farPlane, vconf, cparaBuff, cparaBuffLen, 0, 0,
                0); //最后三个为false; ;;
    }

    /**
    * 将PC（或手机）摄像头阵列采集的数据传入到iar库中。
    * <p>
    * 在执行此函数前，需要已经启动了背景相机。
    * @param data
    *            图像数据buffer。
    * @param len
    *            buffer大小。
    * @return
    */
    public static int hiarSetImage(byte[] data, int len)
    {
        // Pinning fixes the buffer's address while native code reads len bytes from it; len is
        // passed as given and is not checked against data.Length.
        GCHandle gc = GCHandle.Alloc(data, GCHandleType.Pinned);
        IntPtr tt = gc.AddrOfPinnedObject();

        int ret;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            ret = NativePluginIM.hiarSetImage(tt, len);
        else
            ret = NativePluginAW.hiarSetImage(tt, len);

        // Released right after the call returns, so native code must not keep the pointer beyond
        // this call.
        gc.Free();
        return ret;
    }

    /**
         * 得到摄像头矩阵。
         * @param matrix
         *            矫正后的相机矩阵
         * @return
         */
    public static bool hiarGetProjectMatrix(float[] matrix)
    {
        // The native width and height arguments are sent as 0; native code writes the result into
        // matrix.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            return NativePluginIM.hiarGetProjectMatrix(0f, 0f, matrix);
        else
            return NativePluginAW.hiarGetProjectMatrix(0f, 0f, matrix);
    }

    /**
     * 获取相机参数。
     * @param width
     * @param height
     * @return
     */
    public static bool hiarGetCameraParams(out int width, out int height)
    {
        bool ret;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            ret = NativePluginIM.hiarGetCameraParams(out width, out height);
        else
            ret = NativePluginAW.hiarGetCameraParams(out width, out height);

        return ret;
    }

    /**
         * 从相机获取一帧图像
         * @return
         */
    public static bool hiarGetFrame()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            return NativePluginIM.hiarGetFrame();
        else
            return NativePluginAW.hiarGetFrame();
    }

    /**
         * 执行图像识别和跟踪。
         * @return
         */
    public static bool hiarProcessFrame()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            return NativePluginIM.hiarProcessFrame();
        else
            return NativePluginAW.hiarProcessFrame();
    }

    /// <summary>
    /// Native code writes pixels straight into the pinned array, so colors holds the new frame when
    /// this returns. The array must be sized for what native code writes.
    /// </summary>
    public static bool hiarUpdateFrame([In, Out] Color[] colors)
    {
        GCHandle gc = GCHandle.Alloc(colors, GCHandleType.Pinned);
        IntPtr tt = gc.AddrOfPinnedObject();

        bool ret;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            ret = NativePluginIM.hiarUpdateFrame(tt);
        else
            ret = NativePluginAW.hiarUpdateFrame(tt);

        gc.Free();
        return ret;
    }

    /// <summary>
    /// Same flow as hiarUpdateFrame, but for Color32 pixels.
    /// </summary>
    public static bool hiarUpdateFrame32([In, Out] Color32[] colors32)
    {
        GCHandle gc = GCHandle.Alloc(colors32, GCHandleType.Pinned);
        IntPtr tt = gc.AddrOfPinnedObject();

        bool ret;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            ret = NativePluginIM.hiarUpdateFrame32(tt);
        else
            ret = NativePluginAW.hiarUpdateFrame32(tt);

        gc.Free();
        return ret;
    }

    /// <summary>
    /// max_short_edge is forwarded unchanged. smallBuffer is pinned only for the call, and the
    /// native integer comes back as textureId.
    /// </summary>
    public static int hiarUpdateSmallFrame32(int max_short_edge, [In, Out] Color32[] smallBuffer)
    {
        GCHandle gc = GCHandle.Alloc(smallBuffer, GCHandleType.Pinned);
        IntPtr tt = gc.AddrOfPinnedObject();

        int textureId = 0;

        if (Application.platform == RuntimePlatform.IPhonePlayer)
            textureId = NativePluginIM.hiarUpdateSmallFrame32(max_short_edge, tt);
        else
            textureId = NativePluginAW.hiarUpdateSmallFrame32(max_short_edge, tt);

        gc.Free();
        return textureId;
    }

    /// <summary>
    /// Calls NativePluginIM on every platform, with no platform check. The byte array is marshaled
    /// by the runtime rather than pinned here, and bufferSize is set by native code.
    /// </summary>
    public static int hiarUpdateSmallFrame32_iOS(int max_short_edge, [In, Out] byte[] smallBuffer, out int bufferSize)
    {
        return NativePluginIM.hiarUpdateSmallFrame32_iOS(max_short_edge, smallBuffer, out bufferSize);
    }

    /**
         * 获取靶标的识别图宽度和靶标宽度，以及matrix
         * @param targetID
         * @param patternID
         *            当前保留字段，此项设为-1
         * @param matrix
         *            矩阵
         * @param width
         *            靶标在3d世界中的宽度，如果是2d靶标，高度根据图片的长宽比设置
         * @param height
         *            靶标在3d世界中的高度，如果是2d靶标，宽度根据图片的长宽比设置
         * @param imageSizeX
         *            靶标识别图x分辨率
         * @param imageSizeY
         *            靶标识别图y分辨率
         * @return
         */
    public static bool hiarGetTargetPatternInfo(int targetID, int patternID, float[] matrix,
        out float width, out float height, out int imageSizeX, out int imageSizeY)
    {
        // Native code fills matrix in place and returns width, height and the two image sizes
        // through out parameters.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            return NativePluginIM.hiarGetTargetPatternInfo(targetID, matrix, out width, out height,
                out imageSizeX, out imageSizeY);
        else
            return NativePluginAW.hiarGetTargetPatternInfo(targetID, matrix, out width, out height,
                out imageSizeX, out imageSizeY);

    }

    /**
         * 获取目标的bool类型信息
         * @param targetID
         * @param option
         * @return
         */
    public static bool hiarGetTargetOptionBool(int targetID, int option)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            return NativePluginIM.hiarGetTargetOptionBool(targetID, option);
        else
            return NativePluginAW.hiarGetTargetOptionBool(targetID, option);
    }

    /**
         * 设置目标的float类型信息
         * @param targetID
         * @param option
         * @param value
         */
    public static void hiarSetTargetOptionFloat(int targetID, int option, float value)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            NativePluginIM.hiarSetTargetOptionFloat(targetID, option, value);
        else
            NativePluginAW.hiarSetTargetOptionFloat(targetID, option, value);
    }

    /**
         * 设置目标的bool类型信息
         * @param targetID
         * @param option
         * @param value
         */
    public static void hiarSetTargetOptionBool(int targetID, int option, bool value)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            NativePluginIM.hiarSetTargetOptionBool(targetID, option, value);
        else
            NativePluginAW.hiarSetTargetOptionBool(targetID, option, value);
    }

    /// <summary>
    /// Sets the native multi-target mode; hiarGetNFTMultiMode reads the current setting back.
    /// </summary>
    public static void hiarSetNFTMultiMode(bool on)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            NativePluginIM.hiarSetNFTMultiMode(on);
        else
            NativePluginAW.hiarSetNFTMultiMode(on);
    }

    public static bool hiarGetNFTMultiMode()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            return NativePluginIM.hiarGetNFTMultiMode();
        else
            return NativePluginAW.hiarGetNFTMultiMode();
    }

    /**
         * 添加一个识别物体到系统中
         * @param cfg
         */
    public static int hiarAddTarget(String cfg)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            return NativePluginIM.hiarAddTarget(cfg);
        else
            return NativePluginAW.hiarAddTarget(cfg);
    }

    /**
         * 移除一个识别物体
         * @param targetID
         * @return
         */
    public static bool hiarRemoveTarget(int targetID)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            return NativePluginIM.hiarRemoveTarget(targetID);
        else
            return NativePluginAW.hiarRemoveTarget(targetID);
    }

    /**
         * 得到识别物体的视角矩阵
         * @param targetID
         * @param matrix
         * @param type
         * @return
         */
    public static int hiarGetTargetTransformation(int targetID, float[] matrix, int type)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            return NativePluginIM.hiarGetTargetTransformation(targetID, matrix, type);
        else
            return NativePluginAW.hiarGetTargetTransformation(targetID, matrix, type);
    }

    /// <summary>
    /// Signs the eight strings in the order given; Auth passes key, secret, timestamp, nonce,
    /// longitude, latitude, nettype and version. A native return of 0 means success and the
    /// 512-character buffer holds the result; any other return yields "unknown".
    /// </summary>
    public static String hiarAuthEncryption(String str1,
        String str2,
        String str3,
        String str4,
        String str5,
        String str6,
        String str7,
        String str8)
    {
        System.Text.StringBuilder result = new System.Text.StringBuilder(512);
        String content;
        int ret;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            ret = NativePluginIM.hiarAuthEncryption(str1, str2, str3, str4, str5, str6, str7, str8, result,
                result.Capacity);
        else
            ret = NativePluginAW.hiarAuthEncryption(str1, str2, str3, str4, str5, str6, str7, str8, result,
                result.Capacity);

        if (ret == 0)
            content = result.ToString();
        else
            content = "unknown";
        return content;
    }

    /// <summary>
    /// Works like hiarAuthEncryption but takes three extra arguments and uses a 1024-character
    /// buffer; Auth.getPublicPostTable passes "", 0 and "" for them.
    /// </summary>
    public static String hiarRequestEncryption(String str1,
        String str2,
        String str3,
        String str4,
        String str5,
        String str6,
        String str7,
        String str8,
        String str9,
        int i,
        String str11)
    {
        System.Text.StringBuilder result = new System.Text.StringBuilder(1024);
        String content;
        int ret;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            ret = NativePluginIM.hiarRequestEncryption(str1, str2, str3, str4, str5, str6, str7, str8, str9, i, str11,
                result, result.Capacity);
        else
            ret = NativePluginAW.hiarRequestEncryption(str1, str2, str3, str4, str5, str6, str7, str8, str9, i, str11,
                result, result.Capacity);

        if (ret == 0)
            content = result.ToString();
        else
            content = "unknown";
        return content;
    }

    public static int hiarResetMotionDetector()
    {
        int ret;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            ret = NativePluginIM.hiarResetMotionDetector();
        else
            ret = NativePluginAW.hiarResetMotionDetector();

        return ret;
    }

    public static int hiarDetectMotion()
    {
        int ret;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            ret = NativePluginIM.hiarDetectMotion();
        else
            ret = NativePluginAW.hiarDetectMotion();

        return ret;
    }

    // 分析前，可调用此接口获取特征码数目
    public static int hiarGetFeaturesNumOfImage(out int keyNum)
    {
        // The native return becomes the method result, while keyNum is set separately through the
        // out parameter.
        int kfNum;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            kfNum = NativePluginIM.hiarGetFeaturesNumOfImage(out keyNum);
        else
            kfNum = NativePluginAW.hiarGetFeaturesNumOfImage(out keyNum);

        return kfNum;
    }

    // 可关闭远场识别模式，默认开启
    public static bool hiarSetFarRecogMode(bool on)
    {
        // Returns the native bool unchanged, as do the other mode switches below.
        bool ret;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            ret = NativePluginIM.hiarSetFarRecogMode(on);
        else
            ret = NativePluginAW.hiarSetFarRecogMode(on);

        return ret;
    }

    // 侧视角模式开关,开启可提升侧视角的检测和跟踪能力，默认为关闭
    public static bool hiarSetSideViewRecogMode(bool on)
    {
        bool ret;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            ret = NativePluginIM.hiarSetSideViewRecogMode(on);
        else
            ret = NativePluginAW.hiarSetSideViewRecogMode(on);

        return ret;
    }

    // 靶标无透视开关，开启可优化靶面与屏幕平行的旋转效果。(默认为关闭)，需要开启HiARNFTOption.ESTIMATE_PLANE，并且将HiARNFTOption.SENSOR_FUSION为HiARNFTOption.SENSOR_FUSION_AR
    public static bool hiarSetTargetHorizontal(bool on)
    {
        bool ret;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            ret = NativePluginIM.hiarSetTargetHorizontal(on);
        else
            ret = NativePluginAW.hiarSetTargetHorizontal(on);

        return ret;
    }

    //开启或关闭传感器融合 （默认开启HiARNFTOption.SENSOR_FUSION_AR）注意：仅在HiARNFTOption.SENSOR_FUSION_IMU_ONLY模式下，需先调用hiarUpdateIMU获取当前角度，并输入到idata中；
    public static bool hiarSetSensorFusionMode(bool on)
    {
        bool ret;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            ret = NativePluginIM.hiarSetSensorFusionMode(on);
        else
            ret = NativePluginAW.hiarSetSensorFusionMode(on);

        return ret;
    }

    /**
    * set the max target num
    * @param num : total num
    * @param type : HiARTargetType.IMAGE_TARGET or HiARTargetType.CLOUD_TARGET
    * @return current target num
    */
    public static int hiarSetMaxTargetNum(int num, int type)
    {
        // The initial 0 is always replaced by the native result on either platform branch.
        int ret = 0;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            ret = NativePluginIM.hiarSetMaxTargetNum(num, type);
        else
            ret = NativePluginAW.hiarSetMaxTargetNum(num, type);

        return ret;
    }
}
