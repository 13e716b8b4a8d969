/*
 * Declares P/Invoke entry points into the native library HiAR_Unity for a camera, a media player
 * and a carboard view. Each method is a static extern bound to the exported symbol named in its
 * EntryPoint. Nothing is stored on the managed side, and none of the methods takes a handle
 * argument, so the camera or player they act on is held inside the native library. Results such as
 * positions, durations and flags come straight back from native code.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class NativeAndroidPlugin
{
    /// <summary>
    /// Called from native code with a stream index and a state number. The delegate passed to
    /// setVideoCallback must stay referenced on the managed side while native code may call it;
    /// otherwise the garbage collector can reclaim it.
    /// </summary>
    public delegate void VideoStateCallback(int index, int state);

    #region Camera
    /**
     * 创建一个Camera对象
     * @return
     */
    [DllImport("HiAR_Unity", EntryPoint="createCamera")]
    public static extern void createCamera();

    /**
     * 获取摄像头图片旋转角度
     * @return
     */
    [DllImport("HiAR_Unity", EntryPoint="getCameraRotation")]
    public static extern int getCameraRotation();

    /**
     * 打开并初始化摄像头。
     * @return
     */
    [DllImport("HiAR_Unity", EntryPoint="openCamera")]
    public static extern bool openCamera(int direction);

    /**
     * 开始摄像头预览。
     */
    [DllImport("HiAR_Unity", EntryPoint="startPreview")]
    public static extern void startPreview(int sizeMode);
    
    /**
     * 停止摄像头预览。
     */
    [DllImport("HiAR_Unity", EntryPoint="stopPreview")]
    public static extern void stopPreview();
    
    /**
     * 关闭摄像头
     */
    [DllImport("HiAR_Unity", EntryPoint="closeCamera")]
    public static extern void closeCamera();
    #endregion
    
    #region Video
    /**
     * 设置视频回调
     * @param index 视频流index
     * @param callback 视频时间回调
     */
    [DllImport("HiAR_Unity", EntryPoint="setVideoCallback")]
    public static extern void setVideoCallback(int index, VideoStateCallback callback);

    /**
     * 设置视频路径
     * @param sourcePath 视频路径
     */
    [DllImport("HiAR_Unity", EntryPoint = "setDataSource")]
    public static extern void setDataSource(string sourcePath);
    
    /**
     * 预加载视频文件
     * @return
     */
    [DllImport("HiAR_Unity", EntryPoint = "prepareAsync")]
    public static extern void prepareAsync();
    
    /**
     * 开始播放视频
     */
    [DllImport("HiAR_Unity", EntryPoint = "start")]
    public static extern void start();

    /**
     * 暂停播放视频
     */
    [DllImport("HiAR_Unity", EntryPoint = "pause")]
    public static extern void pause();
    
    /**
     * 结束播放视频
     */
    [DllImport("HiAR_Unity", EntryPoint = "stop")]
    public static extern void stop();
    /// <summary>
    /// Takes and returns nothing; its effect shows only in later native calls such as isPlaying or
    /// getCurrentPosition.
    /// </summary>
    [DllImport("HiAR_Unity", EntryPoint = "reset")]
    public static extern void reset();
    
    /**
     * 释放播放器
     */
    [DllImport("HiAR_Unity", EntryPoint = "release")]
    public static extern void release();
    
    /**
     * 获取当前播放的视频时间
     * @return
     */
    [DllImport("HiAR_Unity", EntryPoint = "getCurrentPosition")]
    public static extern int getCurrentPosition();
    
    /**
     * 获取视频时长
     * @return
     */
    [DllImport("HiAR_Unity", EntryPoint = "getDuration")]
    public static extern int getDuration();
    
    /**
     * 设置是否循环播放
     * @param isLooping
     */
    [DllImport("HiAR_Unity", EntryPoint = "setLooping")]
    public static extern void setLooping(bool isLooping);
    
    /**
     * 定位到指定时间播放
     * @param cmd
     */
    [DllImport("HiAR_Unity", EntryPoint = "seekTo")]
    public static extern void seekTo(int cmd);
    
    /**
     * 创建一个播放器
     */
    [DllImport("HiAR_Unity", EntryPoint = "createMediaPlayer")]
    public static extern bool createMediaPlayer();
    
    /// <summary>
    /// Takes no arguments; the flag it resets lives only in native code.
    /// </summary>
    [DllImport("HiAR_Unity", EntryPoint = "resetSurfaceFlag")]
    public static extern void resetSurfaceFlag();
    
    /// <summary>
    /// Returns the native playing state unchanged.
    /// </summary>
    [DllImport("HiAR_Unity", EntryPoint = "isPlaying")]
    public static extern bool isPlaying();
    
    /// <summary>
    /// Has no parameters, so the texture it releases is chosen inside native code.
    /// </summary>
    [DllImport("HiAR_Unity", EntryPoint = "releaseTexImage")]
    public static extern void releaseTexImage();
    #endregion

    #region carboard

    /// <summary>
    /// EntryPoint, not the C# method name, selects the native symbol, so these methods bind to
    /// exports spelled CreateCarboard, StartCarboard, PauseCarboard and ResumeCarboard.
    /// </summary>
    [DllImport("HiAR_Unity", EntryPoint = "CreateCarboard")]
    public static extern void CreateCarboard();

    /// <summary>
    /// direction is forwarded as a plain int, as in openCamera.
    /// </summary>
    [DllImport("HiAR_Unity", EntryPoint = "StartCarboard")]
    public static extern void StartCarboard(int direction);

    [DllImport("HiAR_Unity", EntryPoint = "PauseCarboard")]
    public static extern void PauseCarboard();

    [DllImport("HiAR_Unity", EntryPoint = "ResumeCarboard")]
    public static extern void ResumeCarboard();
    #endregion
}
