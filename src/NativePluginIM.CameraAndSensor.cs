/*
 * Declares native entry points bound through "__Internal" (linked into the app itself) for
 * requesting the camera, updating a GL texture from camera frames, and passing sensor data.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using UnityEngine;
using static HiARPlugin;

public static partial class NativePluginIM
{
/* ----------------------------- C API---------*/
    [DllImport("__Internal")]
	public static extern void hiarRequestCamera();  

    /// <summary>
    /// A variant that reports the camera opening through a callback, so the delegate must stay
    /// referenced for as long as native code may call it.
    /// </summary>
    [DllImport("__Internal", CallingConvention = CallingConvention.Cdecl)]
    public static extern void hiarRequestCameraEx(OpenCameraCallback callback);

    /// <summary>
    /// The I1 marshalling reads the native return as a one-byte boolean.
    /// </summary>
    [DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool hiarUpdateFrameGL(int textureID);

    [DllImport("__Internal")]
    public static extern void hiarSetUnityRenderTextureID(int textureID);

	//传感器数据
	[DllImport("__Internal")]
    [return: MarshalAs(UnmanagedType.I1)]
	public static extern bool hiarInputSensorData(float[] data);
}
