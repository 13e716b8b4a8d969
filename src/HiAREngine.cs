/*
 * Runs the HiAR augmented-reality engine inside a Unity scene: it initialises the native plugin,
 * opens the device camera, requests app authorization and drives per-frame recognition. Start
 * configures recognition modes and either calls StartAR directly or, on iOS, after the
 * camera-permission callback. Each frame, Update steps the shared Timer and operation queue,
 * toggles the edge-scan animation from KeyManager's result and calls UpdateAR. UpdateAR lazily
 * orients content, builds background cameras and viewports once the camera reports open, then
 * fetches and processes frames. The lifecycle handlers and pauseAR/StopAR tear down the background
 * objects, and the static flip/rotate flags are recomputed whenever AR restarts.
 */
using LitJson;
using AOT;
using Ripple.Operation;
using System;
using System.Collections.Generic;
using UnityEngine;
using branerix;

/**
* @brief hiAR initialization and communication
*/
public class HiAREngine : MonoBehaviour
{
    private const string LogTag = "HiAREngine == ";

    /// <summary>
    /// Set from the "isDebug" field of the hiarConfig resource in loadConfig, and combined with
    /// versionError to decide whether OnGUI draws the version warning label.
    /// </summary>
    public static bool ISDEBUG = false;

    /// <summary>
    /// The three content flags are static and rewritten by initOrientation on each start;
    /// ContentRotate90 is also passed to BackgroundCamera.initRender when the scene is configured
    /// for the camera.
    /// </summary>
    public static bool ContentRotate90 = false;
    public static bool ContentFlipV = false;
    public static bool ContentFlipH = false;

    public enum DeviceDirection
    {
        CAMERA_DEFAULT = 0,
        CAMERA_BACK = 1,
        CAMERA_FRONT = 2
    }

    public enum DeviceMode
    {
        MODE_OPTIMIZE_DEFAULT = 0,
        MODE_OPTIMIZE_SPEED = 1,
        MODE_OPTIMIZE_QUALITY = 2
    }

    public enum HiAR_ERROR
    {
        HiAR_ERROR_NONE                 = 0,
        HiAR_ERROR_GENERIC              = -1,
        HiAR_ERROR_OUT_OF_MEMORY        = -2,
        HiAR_ERROR_OVERFLOW             = -3,
        HiAR_ERROR_NODATA               = -4,
        HiAR_ERROR_IOERROR              = -5,
        HiAR_ERROR_EOF                  = -6,
        HiAR_ERROR_TIMEOUT              = -7,
        HiAR_ERROR_INVALID_COMMAND      = -8,
        HiAR_ERROR_INVALID_ENUM         = -9,
        HiAR_ERROR_THREADS              = -10,
        HiAR_ERROR_FILE_NOT_FOUND       = -11,
        HiAR_ERROR_LENGTH_UNAVAILABLE   = -12,
        HiAR_ERROR_DEVICE_UNAVAILABLE   = -13,
        HiAR_ERROR_NO_APPKEY_OR_SECRET  = -14
    }
    
    /** A far plane distance = (默认值5000f）。
     */
    [HideInInspector]
    public float FarPlane = 5000.0f;

    /** A near plane distance = （默认值0.01f）。
     */
    [HideInInspector]
    public float NearPlane = 0.01f;

    /** 打开相机方向（默认CAMERA_DEFAULT）
     */
    public DeviceDirection CameraDirection = DeviceDirection.CAMERA_DEFAULT;

    /** 相机打开之后的配色模式，默认优化配色
     */
    private DeviceMode CameraMode = DeviceMode.MODE_OPTIMIZE_DEFAULT;

    /** 是否需要对图像进行镜像（默认false）
     */
    public bool MirrorBackground = false;

    /**
    * Specified edge check animator enable. （图像识别边缘触发动画是否开启）
    * Is applicable to the device that is lack of computing power.（适合于计算能力不足的设备）
    * true :use;false: not use。
    */
    [HideInInspector]
    public bool m_useEdgeAnimator = true;

    /**
     * Specified edge check animator color. （图像识别边缘触发动画颜色）
     */
    [HideInInspector]
    public Color m_edgeColor = new Color(0, 1, 1, 1);




    /// <summary>
    /// These four recognition-mode switches are private and only read during Start, so the values
    /// they hold when Start runs decide which plugin modes are enabled.
    /// </summary>
    private bool FarRecognationMode = false;

    private bool TiltRecognationMode = false;

    private bool TargetHorizontal = true;

    private bool SensorFusionMode = false;


    /// <summary>
    /// Backing values for the MulitMode and MaxImageNum properties; StartAR reassigns them through
    /// the properties so the plugin receives them after the camera starts.
    /// </summary>
    [HideInInspector]
    public bool _mulitmode = false;
    [HideInInspector]
    public int _maxImageNum = 1000;
    [HideInInspector]
    public int maxFrameNum = 16384;

    private string _version = "";


    /// <summary>
    /// True between a successful StartAR and the next pauseAR or StopAR; most lifecycle and
    /// per-frame methods return early when it is false.
    /// </summary>
    private bool _running = false;

    /// <summary>
    /// Set when a pause or destroy interrupts a running session, so the next unpause calls StartAR
    /// once and then clears the flag.
    /// </summary>
    private bool _runOnUnpause = false;

    /// <summary>
    /// These two flags are reset by StartAR; UpdateAR keeps polling the plugin until the camera is
    /// open and sets the first flag after scene setup, while the second limits the "waiting" log
    /// line to one message per start.
    /// </summary>
    private bool _sceneConfigForCamera = false;

    private bool _sceneConfigForCameraWaitingMessageLogged = false;

    /// <summary>
    /// Cleared by StartAR so that initOrientation runs exactly once on the first UpdateAR of each
    /// session.
    /// </summary>
    private bool _directionConfigCamera = false;

    /// <summary>
    /// Camera frame size filled by hiarGetCameraParams in UpdateAR and passed to initRender and
    /// getViewport.
    /// </summary>
    private int _cameraWidth = 0;

    private int _cameraHeight = 0;

    /** 表示是否开启识别的变量（默认为fasle），与API调用中的start，pause，stop保持一致。
     */
    [HideInInspector]
    public bool recognition = false;


    public string AppKey;
    public string Secret;
    public static HiAREngine instance;
    private TargetManager _hiarTargetManager;

    /// <summary>
    /// authFailed increments authNum before comparing it with AUTH_COUNT, so with a count of 3 the
    /// request is retried after the first and second non-credential failures and abandoned after
    /// the third, for at most three requests.
    /// </summary>
    private int authNum = 0;
    private int AUTH_COUNT = 3;

    private float[] sensorData;

    [HideInInspector]
    public ImageTarget PovCenterObject = null;

    [HideInInspector]
    [SerializeField]
    private Target CenterObject = null;

    [HideInInspector]
    public bool TargetCenterp = false;

    [HideInInspector]
    public bool useSpliteScreen = false;

    [HideInInspector]
    public bool spliteFullScreen = false;

    private UnityEngine.Camera m_rightCameraBackGround = null;
    private GameObject m_rightCameraBgObj = null;

    //Background Image
    private Camera _cameraBackground = null;

    private GameObject _cameraBg = null;

    /// <summary>
    /// Static so the static native callback openiOSCamera can reach StartAR; Start assigns it
    /// before requesting camera access.
    /// </summary>
    private static iOSCameraAction cameraDelegate = null;

 
    //version
    private string sdkVersion = "version:v1.3.9_b277e48.";
    /// <summary>
    /// Set by HiARUtils.checkSdkVersion in Awake; together with ISDEBUG it shows the on-screen
    /// version warning.
    /// </summary>
    private bool versionError = false;

    /**
     * @brief Specify the target as the center camera capturing uses.
     *
     * The given target is marked as the center target; all other targets are unmarked.
     * 
     * @param target the center target
     */
    public void SetCenterTarget(Target target)
    {
        // Clears the center mark on every Target in the scene before marking the new one, so at
        // most one target carries it; passing null leaves none marked.
        CenterObject = target;
        foreach (var t in FindObjectsOfType<Target>())
            t._isCenter = false;
        if (target) target._isCenter = true;
    }

    /**
     * @brief Paramters initialization;
     *
     * Initialize HiarEngine while instance is not null;
     */
    public void Awake()
    {
        // Assigned first so other scripts reach this component through the static instance even if
        // plugin initialisation fails.
        instance = this;


        // The SDK version check only runs when the native init succeeds, so versionError and
        // _version keep their defaults after a failed init.
        if (HiARPlugin.hiarInit())
        {
            HiARUtils.checkSdkVersion(sdkVersion, ref _version, ref versionError);
        }
        else
        {
            LogUtil.Log("HiAREngine == HiAR initializing Error");
        }

        LogUtil.Log("HiAREngine ==   HiAREngine   hiarInit---");

        // Replaces the process-wide certificate callback with one that accepts a server
        // certificate only when the chain reported no SSL policy errors.
        System.Net.ServicePointManager.ServerCertificateValidationCallback =
            (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
    }

    void SensorDataForiOS()
    {
        NativePluginIM.hiarInputSensorData(sensorData);
    }

    /**
     * @brief Configure the camera, start AR and request authorization.
     */
    public void Start()
    {
        // Start wires the camera configuration first, then recognition modes, then camera start,
        // then authorization; on Android the native camera object must be created before
        // BackgroundCamera opens it.
        cameraDelegate = StartAR;
        BackgroundCamera.Instance().ConfigSplite(useSpliteScreen, spliteFullScreen);
        if (Application.platform == RuntimePlatform.Android)
        {
            NativeAndroidPlugin.createCamera();
            BackgroundCamera.Instance().openAndroidCamera(CameraDirection, CameraMode);
        }


        // TargetManager must sit on the same GameObject; it is used here and again in OnDestroy.
        _hiarTargetManager = GetComponent<TargetManager>();
        _hiarTargetManager.RemoveAllTargetsBgImg();

        // The far-recognition mode is applied on every platform, while tilt, horizontal-target and
        // sensor-fusion modes are only sent on Android and iOS.
        SetFarRecogMode();
        if (Application.platform == RuntimePlatform.Android ||
            Application.platform == RuntimePlatform.IPhonePlayer)
        {
            SetSideViewRecogMode();
            SetTargetHorizontal();
            SetSensorFusionMode();
        }


        if(Application.isPlaying)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // On iOS the camera start is deferred until the native permission request answers
                // through openiOSCamera.
                NativePluginIM.hiarRequestCameraEx(openiOSCamera);
            }
            else
            {
                //如果是unity编辑器以及windows平台，则直接调用初始化函数
                StartAR();
            }
        }

        // Authorization is requested after the camera path begins, independently of whether
        // StartAR succeeded.
        startAuth();
    }

    private delegate bool iOSCameraAction();
    /// <summary>
    /// The attribute lets the native iOS side call this static method as a callback; the work is
    /// handed to the Timer that Update steps each frame, and StartAR only runs when access was
    /// granted.
    /// </summary>
    [MonoPInvokeCallback(typeof(HiARPlugin.OpenCameraCallback))]
    private static void openiOSCamera(bool access)
    {
        Single<Timer>.instance().Fire(0, delegate()
        {
            if (access)
            {
                cameraDelegate();
            }
        });
    }
    /// <summary>
    /// Reloads hiarConfig on every call, including retries from authFailed, then registers the
    /// trimmed credentials and failure handler; no request is sent while the device reports no
    /// network reachability.
    /// </summary>
    void startAuth()
    {
        loadConfig();
        Auth.setAppKey(AppKey.Trim());
        Auth.setAppSecret(Secret.Trim());
        Auth.setAuthFailed(authFailed);
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            Auth.authRequest();
        }
    }

    /// <summary>
    /// Parses the failure JSON; a retCode ending in either of the two codes checked here is treated
    /// as bad credentials and shows the error dialog without retrying, and any other code counts
    /// toward the retry limit.
    /// </summary>
    public void authFailed(string result)
    {
        JSONNode resultJson = JSON.Parse(result);
        string retCode = resultJson["retCode"].ToString();
        if (!string.IsNullOrEmpty(retCode) && (retCode.EndsWith("1005") || retCode.EndsWith("1011")))
        {
            showGUIErrorDialogContent = "Auth failed ! Please enter the correct appkey and secret";
            showGUIErrorDialog = true;
        }
        else
        {
            authNum++;
            if (authNum < AUTH_COUNT)
            {
                startAuth();
                // The comment field of the response is only logged when another attempt is made.
                string comment = resultJson["comment"].ToString();
                LogUtil.Log(comment);
            }
        }
    }
    /// <summary>
    /// Reads the optional hiarConfig text asset from Resources; when it is absent nothing changes,
    /// and an empty oauthUrl leaves Auth.oauthUrl at its current value.
    /// </summary>
    void loadConfig()
    {
        TextAsset configText = Resources.Load("hiarConfig", typeof(TextAsset)) as TextAsset;
        if (configText != null)
        {
            string str = configText.text.ToString();
            JSONNode configJson = JSONNode.Parse(str);
            string oauthUrl = configJson["oauthUrl"].ToString();
            ISDEBUG = configJson["isDebug"].AsBool;
            if (!string.IsNullOrEmpty(oauthUrl)) Auth.oauthUrl = oauthUrl;
            LogUtil.Log(str);
        }
    }


    /** 
     *设置是否开启多目标识别模式
     *@ mulitmode：识别多目标图的模式（true/false）；
     */
    public bool MulitMode
    {
        get
        {
            return _mulitmode;
        }
        set
        {
            _mulitmode = value;
            // Every set forwards the value to the plugin immediately, so assigning the property,
            // not the field, is what changes native behaviour.
            HiARPlugin.hiarSetNFTMultiMode(_mulitmode);
        }
    }

    /** 
     *设置最大要被识别的物体个数
     *@ MaxImageNum：最大要被识别物体的个数
     */   
    public int MaxImageNum
    {
        get
        {
            return _maxImageNum;
        }
        // A set sends two limits to the plugin: the image-target count with selector 0 and
        // maxFrameNum with selector 1, so maxFrameNum must be set before assigning this property.
        set
        {
            _maxImageNum = value;
            HiARPlugin.hiarSetMaxTargetNum(_maxImageNum, 0);
            HiARPlugin.hiarSetMaxTargetNum(maxFrameNum, 1);
        }
    }
    /** 
     *开启识别的模式之一，即在较远的时候识别出图像
     */
    void SetFarRecogMode()
    {
        if (FarRecognationMode)
        {
            HiARPlugin.hiarSetFarRecogMode(true);
        }
    }

    /** 
     *开启识别的模式之一，当手机相机的姿态过倾斜时也能识别出该图像
     */
    void SetSideViewRecogMode()
    {
        if (TiltRecognationMode)
        {
            HiARPlugin.hiarSetSideViewRecogMode(true);
        }
    }

    /** 
     *开启识别的模式之一，目标水平放置
     */
    void SetTargetHorizontal()
    {
        if (TargetHorizontal)
        {
            HiARPlugin.hiarSetTargetHorizontal(true);
        }
    }

    /// <summary>
    /// Sensor fusion is only enabled in the plugin when multi-target mode is off; on iOS, sensor
    /// fusion or tilt mode also starts a repeating push of sensorData every 0.02 seconds, which is
    /// 50 calls per second.
    /// </summary>
    void SetSensorFusionMode()
    {
        if (SensorFusionMode && !_mulitmode)
        {
            HiARPlugin.hiarSetSensorFusionMode(true);
        }
        // iOS传感器
        if ((SensorFusionMode || TiltRecognationMode) && Application.platform == RuntimePlatform.IPhonePlayer)
        {
            InvokeRepeating("SensorDataForiOS", 0, 0.02f);
        }
    }

    /// <summary>
    /// The Timer is stepped even when the application is not playing, but recognition, the
    /// operation queue and UpdateAR only run in play mode.
    /// </summary>
    public void Update()
    {
        Single<Timer>.instance().Step(Time.deltaTime);
        if (Application.isPlaying)
        {

            if (recognition)
            {
                // KeyManager reports whether a target was found this frame; the scanning edge
                // animation is hidden on a hit and shown again while nothing is found.
                bool isCheckTarget = KeyManager.Instance().Update();
                if (isCheckTarget)
                {
                    HideEdgeAnimation();
                }
                else
                {
                    ShowEdgeAnimation();
                }
            }

            // The operation queue is drained each frame before UpdateAR; pause, quit and destroy
            // clear it so queued operations do not run after teardown.
            Single<Ripple.Operation.Queue>.instance().Update();
            UpdateAR();
        }
    }

    /// <summary>
    /// Hide ignores m_useEdgeAnimator so an animation can always be turned off, and both methods do
    /// nothing until UpdateAR has created the background object.
    /// </summary>
    public void HideEdgeAnimation()
    {
        if (_cameraBg == null)
            return;

        _cameraBg.GetComponent<EdgeCheckAnimation>().enabled = false;

        if (m_rightCameraBgObj != null)
        {
            m_rightCameraBgObj.GetComponent<EdgeCheckAnimation>().enabled = false;
        }
    }
    public void ShowEdgeAnimation()
    {
        // When m_useEdgeAnimator is false the animation is never enabled, which is why Show checks
        // it and Hide does not.
        if (!m_useEdgeAnimator)
            return;

        if (_cameraBg == null)
            return;

        _cameraBg.GetComponent<EdgeCheckAnimation>().enabled = true;

        if (m_rightCameraBgObj != null)
        {
            m_rightCameraBgObj.GetComponent<EdgeCheckAnimation>().enabled = true;
        }
    }

    public void OnEnable()
    {
        LogUtil.Log("test: OnEnable");
        LogUtil.RegisterLogCallback();
    }


    public void OnDisable()
    {
        LogUtil.Log("HiAREngine == ---OnDisable()");
        LogUtil.UnRegisterLogCallback();
    }

    /// <summary>
    /// Pausing remembers a running session and pauses it, and unpausing restarts it only if that
    /// flag was set, so an app that was not running stays stopped after resume.
    /// </summary>
    public void OnApplicationPause(bool paused)
    {
        LogUtil.Log("HiAREngine == --OnApplicationPause:  " + paused);
        if (paused)
        {
            Single<Ripple.Operation.Queue>.instance().Clear();

            if (_running)
            {
                pauseAR();
                _runOnUnpause = true;
            }
        }
        else
        {
            if (_runOnUnpause)
            {
                StartAR();
                _runOnUnpause = false;
            }
        }

    }

    public void OnApplicationQuit()
    {

        Single<Ripple.Operation.Queue>.instance().Clear();
        StopAR();
        LogUtil.Log("HiAREngine == --OnApplicationQuit()");
    }

    /// <summary>
    /// Shutdown order: the native engine is closed, KeyManager sync and its state are stopped,
    /// targets are removed, and a still-running session is paused, which destroys the background
    /// objects.
    /// </summary>
    public void OnDestroy()
    {
        Single<Ripple.Operation.Queue>.instance().Clear();
        LogUtil.Log("HiAREngine == ---OnDestroy()");
        LogUtil.Log("HiAREngine == Shutting down HiAR");
        if (!HiARPlugin.hiarClose())
        {
            LogUtil.Log("HiAREngine == Error shutting down HiAR.");
        }

        KeyManager.Instance().stop_sync();

        KeyManager.Instance().OnDestory();

        _hiarTargetManager.RemoveAllTargets();
        if (_running)
        {
            pauseAR();
            _runOnUnpause = true;
        }
    }
    /**
     * @brief 开启HiAR引擎
     * 
     * 开启相机并启动识别.
     * 
     * @return 成功返回true，失败返回false
     */
    public bool StartAR()
    {

        // Both credentials must be non-empty before the camera starts; otherwise the error dialog
        // is raised, which OnGUI keeps displaying.
        if (string.IsNullOrEmpty(AppKey) || string.IsNullOrEmpty(Secret))
        {
            showGUIErrorDialogContent = "AppKey and Secret cant be empty !";
            showGUIErrorDialog = true;
            return false;
        }

        // A second call while running returns false without touching the camera.
        if (_running)
            return false;

        LogUtil.Log("HiAREngine ==  StartAR()");

        // Resetting these flags makes the next UpdateAR redo orientation and scene setup for the
        // new camera session.
        _sceneConfigForCamera = false;
        _sceneConfigForCameraWaitingMessageLogged = false;
        _directionConfigCamera = false;



        // _running reflects whether BackgroundCamera opened the camera; the two property
        // assignments below are made whether or not it succeeded.
        _running = BackgroundCamera.Instance().startBackgroundCamera(CameraDirection, CameraMode);

        MulitMode = _mulitmode;
        MaxImageNum = _maxImageNum;




        // On failure showCameraError reads the plugin's error type and shows a dialog; _running
        // stays false, so UpdateAR does nothing.
        if (!_running)
        {
            showCameraError();
            return false;
        }

        LogUtil.Log("HiAREngine == Setting HiAR tracking");

        return true;
    }

    void showCameraError()
    {
        HiAR_ERROR hiar_error = (HiAR_ERROR)HiARPlugin.hiarGetErrorType();

        if (hiar_error == HiAR_ERROR.HiAR_ERROR_DEVICE_UNAVAILABLE)
        {
            showGUIErrorDialogContent = "The camera may be in use by another app";
        }
        else
        {
            // Known error values print as their enum name, for example "Error Type:
            // HiAR_ERROR_TIMEOUT"; a value not in the enum prints as its number.
            showGUIErrorDialogContent = "Error Type: " + hiar_error;  
        }

        showGUIErrorDialog = true;
    }
    /// <summary>
    /// Returns false while not running or when setup cannot finish; scene setup is retried on later
    /// frames until it completes, and frame fetch and processing run every running frame.
    /// </summary>
    bool UpdateAR()
    {
        if (!_running)
        {
            return false;
        }

        if (_directionConfigCamera == false)
        {
            initOrientation();
            _directionConfigCamera = true;
        }

        if (!_sceneConfigForCamera)
        {
            // While the plugin reports the camera closed, setup is skipped this frame and only the
            // frame calls below run.
            if (!HiARPlugin.hiarIsOpen())
            {
                if (!_sceneConfigForCameraWaitingMessageLogged)
                {
                    LogUtil.Log("HiAREngine == UpdateAR(): Waiting for camera");
                    _sceneConfigForCameraWaitingMessageLogged = true;
                }
            }
            else
            {
                // A false result returns before _sceneConfigForCamera is set, so the whole setup
                // is tried again next frame.
                bool cameraParamsSuc = HiARPlugin.hiarGetCameraParams(out _cameraWidth, out _cameraHeight);
                if (!cameraParamsSuc)
                {
                    // Camera parameters should always be available
                    return false;
                }

                BackgroundCamera.Instance().initRender(ContentRotate90, _cameraWidth, _cameraHeight);

                // The background object is created once per session; pauseAR, StopAR and
                // DestroyCameraBackground null it so a restart builds a new one.
                if (_cameraBg == null)
                {
                    //创建背景
                    _cameraBg = BackgroundCamera.Instance().CreateCameraBackground("camera background", out _cameraBackground);

                    // The edge animation starts disabled and is switched on by ShowEdgeAnimation
                    // from Update while recognition finds no target.
                    _cameraBg.gameObject.AddComponent<EdgeCheckAnimation>();
                    EdgeCheckAnimation edgecheckScript = _cameraBg.gameObject.GetComponent<EdgeCheckAnimation>();
                    edgecheckScript.waveTexture = Resources.Load<Texture2D>("Materials/circleWave");
                    edgecheckScript.EdgeColor = m_edgeColor;
                    edgecheckScript.enabled = false;

                    if (useSpliteScreen)
                    {

                        m_rightCameraBgObj = BackgroundCamera.Instance().CreateCameraBackground("right camera background",
                        out m_rightCameraBackGround);

                        m_rightCameraBgObj.gameObject.AddComponent<EdgeCheckAnimation>();
                        EdgeCheckAnimation right_edgecheckScript = m_rightCameraBgObj.gameObject.GetComponent<EdgeCheckAnimation>();
                        right_edgecheckScript.waveTexture = Resources.Load<Texture2D>("Materials/circleWave");

                        right_edgecheckScript.EdgeColor = m_edgeColor;
                        right_edgecheckScript.enabled = false;

                        // If the right background could not be created, setup returns before
                        // cameras and viewports are configured and _sceneConfigForCamera stays
                        // false.
                        if (m_rightCameraBgObj == null || m_rightCameraBackGround == null)
                        {
                            return false;
                        }
                    }
                }
                // Set up scene behavior now that camera is known
                ConfigureForegroundCameras();
                // Foreground cameras receive BackgroundCamera's projection matrix before viewports
                // are assigned; both need the background cameras created above.
                ConfigureViewports();

                _sceneConfigForCamera = true;
            }
        }

        // The frame is fetched and processed even before scene setup finishes, but the background
        // texture is only updated once setup is done and the frame is valid.
        bool framevalid = HiARPlugin.hiarGetFrame();
        HiARPlugin.hiarProcessFrame();

        if (framevalid)
        {
            if (_sceneConfigForCamera)
            {
                if(_running)
                { 
                    BackgroundCamera.Instance().UpdateTexture();
                }
            }
        }

        return true;
    }

    /**
     * @brief 暂停HiAR引擎
     * 
     * 暂停相机并停止识别.
     * 
     * @return 成功返回true，失败返回false
     */
    public bool pauseAR()
    {
        // Like StopAR but it only destroys the two background GameObjects; HiARCamera state and
        // BackgroundCamera's own background are left in place.
        if (!_running)
        {
            return false;
        }

        LogUtil.Log("HiAREngine ==   pauseAR()");

        if (Application.platform == RuntimePlatform.Android)
        {
            BackgroundCamera.Instance().closeAndroidCamera();
        }

        if (!HiARPlugin.hiarStop())
        {
            LogUtil.Log("HiAREngine == pauseAR() Error");
        }

        // DestroyImmediate is used in the editor and Destroy at runtime.
        if (_cameraBg != null)
        {
            if (Application.isEditor)
                DestroyImmediate(_cameraBg);
            else
                Destroy(_cameraBg);

            _cameraBg = null;
        }

        if (m_rightCameraBgObj != null)
        {
            if (Application.isEditor)
                DestroyImmediate(m_rightCameraBgObj);
            else
                Destroy(m_rightCameraBgObj);

            m_rightCameraBgObj = null;
        }

        _running = false;
        return true;
    }
    /**
     * @brief 关闭HiAR引擎
     *
     * 关闭整个识别的过程（关闭相机数据的来源 & 识别过程）.
     * 
     * @return 成功返回true，失败返回false
     */
    public bool StopAR()
    {
        // Full shutdown of a running session: closes the Android camera, stops the plugin, then
        // clears every background and HiARCamera through DestroyCameraBackground.
        if (!_running)
        {
            return false;
        }

        LogUtil.Log("HiAREngine ==   StopAR()");

        if (Application.platform == RuntimePlatform.Android)
        {
            BackgroundCamera.Instance().closeAndroidCamera();
        }

        if (!HiARPlugin.hiarStop())
        {
            LogUtil.Log("HiAREngine == StopAR() Error");
        }

        DestroyCameraBackground();

        _running = false;

        return true;
    }

    /// <summary>
    /// On mobile the flags come from the screen orientation and camera facing; elsewhere both flips
    /// are cleared and ContentRotate90 keeps its value. Mirroring then toggles the flip on the axis
    /// that is horizontal on screen: flipV when content is rotated 90 degrees, otherwise flipH.
    /// </summary>
    void initOrientation()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            if (CameraDirection == DeviceDirection.CAMERA_FRONT)
            {
                SetContentForScreenOrientation(true);
            }
            else
            {
                SetContentForScreenOrientation(false);
            }
        }
        else
        {
            ContentFlipV = false;
            ContentFlipH = false;
        }

        if (MirrorBackground)
        {
            if (ContentRotate90)
            {
                ContentFlipV = !ContentFlipV;
            }
            else
            {
                ContentFlipH = !ContentFlipH;
            }
        }
    }

    /// <summary>
    /// Maps the screen orientation to rotation and flip flags and the camera rotation the content
    /// expects. Example: Portrait with the back camera gives rotate true, flipV false, flipH false
    /// and 90 degrees; if Android reports a camera rotation of 270, the difference of 180 flips
    /// both axes.
    /// </summary>
    void SetContentForScreenOrientation(bool cameraIsFrontFacing)
    {
        int desiredCameraRotation = 0;
        ScreenOrientation unityScreenOrientation = Screen.orientation;

        // An orientation not matched by the four branches leaves all three flags unchanged and the
        // desired rotation at 0.
        if (unityScreenOrientation == ScreenOrientation.Portrait)
        {
            ContentRotate90 = true;
            ContentFlipV = false;
            ContentFlipH = cameraIsFrontFacing;
            desiredCameraRotation = 90;
        }
        else if (unityScreenOrientation == ScreenOrientation.LandscapeLeft)
        {
            ContentRotate90 = false;
            ContentFlipV = false;
            ContentFlipH = cameraIsFrontFacing;
            desiredCameraRotation = 0;
        }
        else if (unityScreenOrientation == ScreenOrientation.PortraitUpsideDown)
        {
            ContentRotate90 = true;
            ContentFlipV = true;
            ContentFlipH = !cameraIsFrontFacing;
            desiredCameraRotation = 270;
        }
        else if (unityScreenOrientation == ScreenOrientation.LandscapeRight)
        {
            ContentRotate90 = false;
            ContentFlipV = true;
            ContentFlipH = !cameraIsFrontFacing;
            desiredCameraRotation = 180;
        }

        // The Android adjustment applies only to a non-front camera whose reported rotation is
        // exactly 180 degrees from the desired one.
        if (Application.platform == RuntimePlatform.Android)
        {
            int cameraRotation = NativeAndroidPlugin.getCameraRotation();
            if (Math.Abs(cameraRotation - desiredCameraRotation) == 180 && !cameraIsFrontFacing)
            {
                ContentFlipH = !ContentFlipH;
                ContentFlipV = !ContentFlipV;
            }
        }

        // The iOS front camera always gets both flips toggled once more after the orientation
        // mapping.
        if (Application.platform == RuntimePlatform.IPhonePlayer && CameraDirection == DeviceDirection.CAMERA_FRONT)
        {
            ContentFlipH = !ContentFlipH;
            ContentFlipV = !ContentFlipV;
        }
    }

    private string Version
    {
        get { return _version; }
    }

    /// <summary>
    /// Used by StopAR; besides destroying both background GameObjects it drops the Camera
    /// references, clears every HiARCamera, lets BackgroundCamera release its background and
    /// unloads unused assets.
    /// </summary>
    void DestroyCameraBackground()
    {
        bool isEditor = Application.isEditor;


        _cameraBackground = null;
        if (_cameraBg != null)
        {
            if (isEditor)
                DestroyImmediate(_cameraBg);
            else
                Destroy(_cameraBg);

            _cameraBg = null;
        }

        m_rightCameraBackGround = null;
        if (m_rightCameraBgObj != null)
        {
            if (isEditor)
                DestroyImmediate(m_rightCameraBgObj);
            else
                Destroy(m_rightCameraBgObj);

            m_rightCameraBgObj = null;
        }

        HiARCamera[] cameras = FindObjectsOfType(typeof(HiARCamera)) as HiARCamera[];
        foreach (HiARCamera camera in cameras)
            camera.clearCamera();
        BackgroundCamera.Instance().DestroyCameraBackground();
        Resources.UnloadUnusedAssets();
    }


    /// <summary>
    /// Returns the whole screen in pixels, starting at the bottom-left origin.
    /// </summary>
    Rect getViewport(int contentWidth, int contentHeight)
    {
        int screenW = Screen.width;
        int screenH = Screen.height;
        return new Rect(0.0f, 0.0f, screenW, screenH);
    }


    /// <summary>
    /// Each HiARCamera is initialised with the near and far planes and the projection matrix;
    /// cameras_are_stacked is passed by reference through all of them, so each call sees what
    /// earlier ones set. Setup failures are only logged and the method returns true.
    /// </summary>
    bool ConfigureForegroundCameras()
    {
        bool cameras_are_stacked = false;
        HiARCamera[] cameras = FindObjectsOfType(typeof(HiARCamera)) as HiARCamera[];
        foreach (HiARCamera camera in cameras)
        {
            bool setup_ok = camera.initCamera(NearPlane, FarPlane,
                BackgroundCamera.Instance()._cameraProjectionMatrix, ref cameras_are_stacked);
            if (!setup_ok)
                LogUtil.Log("HiAREngine == HiARCamera Error setting up ");
        }

        if (_cameraBackground != null)
            _cameraBackground.enabled = true;

        if (m_rightCameraBackGround != null)
            m_rightCameraBackGround.enabled = true;

        return true;
    }
    /// <summary>
    /// In split-screen mode the camera named "left camera" gets the left half of the screen and
    /// every other HiARCamera the right half. Full-screen split uses full height, for example (0.5,
    /// 0, 0.5, 1); otherwise a band of half the height centred at y 0.25, for example (0.5, 0.25,
    /// 0.5, 0.5).
    /// </summary>
    bool ConfigureViewports()
    {
        HiARCamera[] cameras = FindObjectsOfType(typeof(HiARCamera)) as HiARCamera[];

         
        foreach (HiARCamera camera in cameras)
        {
            if (useSpliteScreen)
            {
                if (camera.gameObject.name.Equals("left camera"))
                {
                    if (spliteFullScreen)
                    {
                        camera.gameObject.GetComponent<Camera>().rect = new Rect(0.0f, 0.0f, 0.5f, 1f);
                    }
                    else
                    {
                        camera.gameObject.GetComponent<Camera>().rect = new Rect(0.0f, 0.25f, 0.5f, 0.5f);
                    }

                }
                else
                {
                    if (spliteFullScreen)
                    {
                        camera.gameObject.GetComponent<Camera>().rect = new Rect(0.5f, 0.0f, 0.5f, 1f);
                    }
                    else
                    {
                        camera.gameObject.GetComponent<Camera>().rect = new Rect(0.5f, 0.25f, 0.5f, 0.5f);
                    }

                }
            }
            else
            {
                camera.gameObject.GetComponent<Camera>().pixelRect = getViewport(_cameraWidth, _cameraHeight);
            }

        }
        // The background cameras follow the same split layout; both must exist here, which
        // UpdateAR checks for the right one before calling this.
        if (useSpliteScreen)
        {

            if (spliteFullScreen)
            {
                _cameraBackground.rect = new Rect(0.0f, 0.0f, 0.5f, 1f);
                m_rightCameraBackGround.rect = new Rect(0.5f, 0.0f, 0.5f, 1f);
            }
            else
            {
                _cameraBackground.rect = new Rect(0.0f, 0.25f, 0.5f, 0.5f);
                m_rightCameraBackGround.rect = new Rect(0.5f, 0.25f, 0.5f, 0.5f);
            }


        }
        else
        {

            _cameraBackground.pixelRect = getViewport(_cameraWidth, _cameraHeight);
        }
        return true;
    }



    /**
    * @brief 开始目标识别
    *
    * 开始识别检测并追踪图片
    * 在开始检测识别之前，该接口会将键值控制的过程重新开始
    */
    public void StartRecognition()
    {
        // Starting resets KeyManager's key status, whereas ResumeRecognition only sets the flag
        // and keeps it.
        KeyManager.Instance().ResetKeyStatus();
        recognition = true;
    }
    /* 继续检测识别，暂停之后继续识别时调用
    *
    */
    public void ResumeRecognition()
    {
        recognition = true;
    }
    /**
    * @brief 暂停识别
    *
    * 暂停检测、识别，但是不会退出识别过程。该HiAREngine仍然存在，暂停后可以通过本类发送继续识别的指令来重新开始检测过程
    */
    public void PauseRecognition()
    {
        // Pause and stop both clear the flag and the pose; neither stops the camera, so UpdateAR
        // keeps running.
        recognition = false;
        KeyManager.Instance().ClearPose();
    }

    /**
    * @brief 结束识别
    *
    * 结束检测识别的过程
    */
    public void StopRecognition()
    {
        recognition = false;
        KeyManager.Instance().ClearPose();
    }


    

    private int frameCounter = 0;
    private float timeCounter = 0;
    float refreshTime = 0.5f;

    /// <summary>
    /// Counts frames over a 0.5 second window and then resets both counters to start the next
    /// window.
    /// </summary>
    void CalculateFPS()
    {

        if (timeCounter < refreshTime)
        {
            timeCounter += Time.deltaTime;
            frameCounter++;
        }
        else
        {
            frameCounter = 0;
            timeCounter = 0;
        }
    }


    /// <summary>
    /// The dialog is raised by StartAR, showCameraError and authFailed and stays raised; nothing in
    /// this class clears the flag.
    /// </summary>
    bool showGUIErrorDialog = false;
    string showGUIErrorDialogContent = "";
    Rect showGUIErrorDialogWinRect = new Rect(0,0,320,240);

    private void OnGUI()
    {
        if (showGUIErrorDialog)
        {
            // The first window call lets GUILayout size the window, the rect is then centred on
            // screen using that size, and the window is drawn again at the centred position.
            showGUIErrorDialogWinRect = GUILayout.Window(0, showGUIErrorDialogWinRect, DrawErrorDialog, "Error");
            showGUIErrorDialogWinRect.x = (Screen.width - showGUIErrorDialogWinRect.width) * 0.5f;
            showGUIErrorDialogWinRect.y = (Screen.height - showGUIErrorDialogWinRect.height) * 0.5f;
            GUILayout.Window(0, showGUIErrorDialogWinRect, DrawErrorDialog, "Error");
            // While the error dialog is visible, any running session is stopped on each GUI pass.
            if (_running)
            {
                StopAR();
            }
        }

        if (versionError && ISDEBUG)
        {
            GUIStyle style = new GUIStyle();
            style.normal.textColor = new Color(1, 1, 1, 0.5f);
            style.fontSize = 50;
            GUI.Label(new Rect(20, 20, 60, 300), "Algorithm Version error!", style);
        }
    }
    void DrawErrorDialog(int winID)
    {
        GUILayout.BeginVertical();
        GUILayout.Label(showGUIErrorDialogContent);
        GUILayout.FlexibleSpace();
        GUILayout.EndVertical();
    }

    /// <summary>
    /// Only a real change of the mirror setting restarts AR; requesting the current value returns
    /// without stopping the camera.
    /// </summary>
    public void SetBackgroundMirror(bool needMirror)
    {
        if (!needMirror && MirrorBackground)
        {
            MirrorBackground = false;
        }
        else if (needMirror && !MirrorBackground)
        {
            MirrorBackground = true;
        }
        else
        {
            return;
        }
        // StartAR clears _directionConfigCamera, so on the next UpdateAR initOrientation
        // recomputes the flip flags and applies MirrorBackground again.
        StopAR();
        if (ContentRotate90)
        {
            ContentFlipV = !ContentFlipV;
        }else{
          ContentFlipH = !ContentFlipH;
        }
        StartAR();
    }

    /// <summary>
    /// Only acts while running on Android or iOS and when the requested direction differs from the
    /// stored one. CAMERA_DEFAULT is stored as CAMERA_BACK, so asking for the default while
    /// CameraDirection is CAMERA_BACK still restarts with the same camera.
    /// </summary>
    public void ResetCameraDirection(DeviceDirection direction)
    {
        if(_running == false)
            return;
        if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
        {
            return;
        }
        
        //如果相机方向与要重置的方向相同则不需要重新打开相机
        if (direction == CameraDirection)
        {
            return;
        }
        
        StopAR();
        if (direction == DeviceDirection.CAMERA_DEFAULT)
        {
            direction = DeviceDirection.CAMERA_BACK;
        } 
        CameraDirection = direction;
        // On iOS both flips are toggled and then flipH again, so the net change there is flipV
        // only; on Android only flipH toggles before StartAR.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {

            ContentFlipV = !ContentFlipV;
            ContentFlipH = !ContentFlipH;
        }
        
        ContentFlipH = !ContentFlipH;
        StartAR();
    }
}
