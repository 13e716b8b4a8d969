/*
 * Runs a single shared camera background for AR content. It fits the projection for 3D content to
 * the screen. It also builds a textured quad on layer 30 with an orthographic camera to draw it,
 * and copies each camera frame from HiARPlugin into that texture. ConfigSplite must come before
 * initRender to change the matrix and the quad's UVs. initRender builds the texture and colour
 * array that UpdateTexture fills every frame, and it stores the rotation flag that
 * CreateCameraBackground reads, so it must run before both. startBackgroundCamera starts the
 * native camera, and DestroyCameraBackground releases every object this class created.
 */
using UnityEngine;




public class BackgroundCamera
{

    static string LogTag = "BackgroundCamera ==";
    //相机投影矩阵
    public Matrix4x4 _cameraProjectionMatrix;
    public Texture2D CameraTexture
    {
        get { return _cameraTexture; }
    }

    public Texture2D SmallTexture
    {
        get { return _smallCameraTexture; }
    }


    static BackgroundCamera _instance;

    /// <summary>
    /// Lazily creates one instance on the first call; every later call returns that same object, so
    /// the settings, textures and camera state are shared by all callers.
    /// </summary>
    public static BackgroundCamera Instance()
    {
        if (_instance == null)
        {
            _instance = new BackgroundCamera();
        }
        return _instance;
    }
    /// <summary>
    /// Near and far clip distances, passed to hiarStartBackgroundCamera when the camera starts.
    /// </summary>
    float FarPlane = 5000;
    float NearPlane = 0.01f;
    /// <summary>
    /// Name of the TextAsset that startBackgroundCamera loads from Resources/cameradata; if it is
    /// missing, startup returns false.
    /// </summary>
    string cameraParam = "ZalraVikCameraPara";
    /// <summary>
    /// 相机32位颜色值数组。
    /// </summary>
    private Color32[] _cameraColor32Array = null;
    /// <summary>
    /// 相机背景材质。
    /// </summary>
    private Material _cameraMaterial = null;
    /// <summary>
    /// 相机背景贴图。
    /// </summary>
    private Texture2D _cameraTexture = null;

    /// <summary>
    /// 相机背景缩小贴图
    /// </summary>
    private Texture2D _smallCameraTexture = null;
    /// <summary>
    /// 相机背景网格。
    /// </summary>
    private GameObject _cameraBgMesh = null;
    /// <summary>
    /// 背景层级。
    /// </summary>
    int backgroundLayer = 30;

    // 是否使用左右分屏
    bool useSpliteScreen = false;
    // 是否画满屏
    bool spliteFullScreen = false;
    /// <summary>
    /// Stored by initRender and read later by CreateCameraBackground to rotate the background
    /// camera's projection.
    /// </summary>
    bool _ContentRotate90;
    //方案设置
    public void ConfigSplite(bool splite, bool full)
    {
        useSpliteScreen = splite;
        spliteFullScreen = full;
    }


    public void initRender(bool ContentRotate90, int cameraWidth, int cameraHeight)
    {

        // Fits the plugin's projection to the screen. When the screen is wider than the camera,
        // for example a 1920x1080 screen (ratio 1.778) and a 640x480 camera (ratio 1.333), newFy =
        // 480*1920/640 = 1440 and factorX = 1440/1080 = 1.333. Elements 5 and 9 are then scaled so
        // the vertical view narrows to the same 75% band that newCameraMesh crops from the
        // texture. A narrower screen scales elements 0 and 8 instead, and equal ratios leave the
        // matrix unchanged.
        _ContentRotate90 = ContentRotate90;
        float[] matrix = new float[16];
        //投影矩阵更新
        HiARPlugin.hiarGetProjectMatrix(matrix);

        float screenWidth = Screen.width;
        float screenHeight = Screen.height;
        // With rotated content the screen is treated as portrait-for-landscape, so width and
        // height swap before the ratios are compared.
        if (ContentRotate90)
        {
            screenWidth = Screen.height;
            screenHeight = Screen.width;
        }

        float screenScale = screenWidth * 1.0f / screenHeight;
        float factorX = 1.0f;
        float cameraScale = cameraWidth * 1.0f / cameraHeight;


        if (screenScale > cameraScale)
        {
            float newFy = (cameraHeight * screenWidth * 1f / cameraWidth);
            factorX = newFy * 1.0f / screenHeight;
            matrix[5] = matrix[5] * factorX;
            matrix[9] = matrix[9] * factorX;
        }
        else if (screenScale < cameraScale)
        {
            float newFx = (cameraWidth * screenHeight * 1f / cameraHeight);
            factorX = newFx * 1.0f / screenWidth;
            matrix[0] = matrix[0] * factorX;
            matrix[8] = matrix[8] * factorX;
        }
        // In full split-screen mode each half shows the middle half of the image, so the
        // horizontal terms (vertical ones when rotated) are doubled to match the halved UV span in
        // newCameraMesh.
        if (useSpliteScreen && spliteFullScreen) {
            if (ContentRotate90)
            {
                matrix[5] = matrix[5] * 2;
                matrix[9] = matrix[9] * 2;
            }
            else
            {
                matrix[0] = matrix[0] * 2;
                matrix[8] = matrix[8] * 2;
            }
        }

        // Keeps the fitted array before rotation and flips in the static originProjectMatrix.
        originProjectMatrix = matrix;
        _cameraProjectionMatrix = MathFunctions.MatrixFromFloatArray(matrix);
        if (ContentRotate90)
        {
            // Matrices are multiplied on the left, so the rotation and mirroring act on clip-space
            // output. After the 90 degree turn the screen axes are swapped, which is why
            // ContentFlipH scales y and ContentFlipV scales x here, the reverse of the unrotated
            // branch.
            _cameraProjectionMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(90, Vector3.back), Vector3.one) * _cameraProjectionMatrix;
            if (HiAREngine.ContentFlipH) _cameraProjectionMatrix = Matrix4x4.Scale(new Vector3(1, -1, 1)) * _cameraProjectionMatrix;
            if (HiAREngine.ContentFlipV) _cameraProjectionMatrix = Matrix4x4.Scale(new Vector3(-1, 1, 1)) * _cameraProjectionMatrix;
        }
        else
        {
            if (HiAREngine.ContentFlipH) _cameraProjectionMatrix = Matrix4x4.Scale(new Vector3(-1, 1, 1)) * _cameraProjectionMatrix;
            if (HiAREngine.ContentFlipV) _cameraProjectionMatrix = Matrix4x4.Scale(new Vector3(1, -1, 1)) * _cameraProjectionMatrix;
        }
        projectMatrix = _cameraProjectionMatrix;
        //相机背景更新
        if (_cameraBgMesh == null)
        {
            // The quad, texture and colour array are built only once, so their size comes from the
            // first call's camera dimensions; later calls only refresh the matrices. If creation
            // returned null, the next call tries again.
            _cameraBgMesh = CreateCameraBackgroundMesh(cameraWidth, cameraHeight, out _cameraColor32Array, out _cameraTexture, out _cameraMaterial);
        }
    }
    /// <summary>
    /// 更新相机背景纹理数据，每帧都要调用。
    /// 调用HiARPlugin.hiarUpdateFrame32()：获取视频背景图像，图像格式为32位颜色值(32 bits color long)
    /// 调用贴图的SetPixels和Apply接口：将获取的背景图像贴到贴图上，自动完成背景纹理更新
    /// </summary>
    public void UpdateTexture()
    {
        // Must be called every frame after initRender. Before that, or after
        // DestroyCameraBackground, it only logs an error.
        if (_cameraTexture == null)
        {
            LogUtil.Log(LogTag + "Error: No camera texture to update.");
        }
        else
        {
            if (_cameraColor32Array != null)
            {
                // The texture is updated only when the plugin reports a frame in the array.
                // Apply(false) uploads without rebuilding mipmaps, which the texture was created
                // without.
                if (HiARPlugin.hiarUpdateFrame32(_cameraColor32Array))
                {
                    _cameraTexture.SetPixels32(_cameraColor32Array);
                    _cameraTexture.Apply(false);
                }
            }
            else
                LogUtil.Log(LogTag + "Error: No camera color array to update.");
        }
    }
    /// <summary>
    /// 创建相机背景网格。
    /// </summary>
    /// <param name="w">相机图像的宽度。</param>
    /// <param name="h">相机图像的高度。</param>
    /// <param name="vbc32a">32位颜色数组获取。</param>
    /// <param name="vbt">相机背景贴图。</param>
    /// <param name="vbm">相机背景材质。</param>
    private GameObject CreateCameraBackgroundMesh(int w, int h, out Color32[] vbc32a, out Texture2D vbt, out Material vbm)
    {
        // A non-positive width or height returns null with all outputs null, so initRender keeps
        // _cameraBgMesh null.
        if (w <= 0 || h <= 0) { vbc32a = null; vbt = null; vbm = null; return null; }
        //创建游戏对象
        GameObject gameObject = new GameObject("camera source");
        // Placed at the same point as the camera from CreateCameraBackground, so the quad's
        // vertices at local depth 0.5 fall between that camera's 0 and 1 clip planes.
        gameObject.transform.position = new Vector3(1000, 1000, 1000);
        if (gameObject == null) { vbc32a = null; vbt = null; vbm = null; return null; }
        // Layer 30 is rendered only by the background camera, and HiARCamera removes it from
        // the 3D camera.
        gameObject.layer = backgroundLayer;

        int p2w = w;
        int p2h = h;

        float textureWidth = p2w;
        float textureHeight = p2h;


        // Holds one Color32 per camera pixel, the same count as the texture, so UpdateTexture can
        // pass it straight to SetPixels32.
        vbc32a = new Color32[w * h];
        // Also allocates the reduced SmallTexture; its pixels are not written here.
        structureColor32ForCloud(w, h);

        //创建贴图
        vbt = new Texture2D(p2w, p2h, TextureFormat.ARGB32, false);
        vbt.hideFlags = HideFlags.DontSave | HideFlags.NotEditable | HideFlags.HideAndDontSave;

        vbt.filterMode = FilterMode.Bilinear;
        vbt.wrapMode = TextureWrapMode.Clamp;
        vbt.anisoLevel = 0;

        //重置相机贴图
        Color32[] pix = new Color32[p2w * p2h];
        // Fills the texture with opaque black so frames drawn before the first camera image show
        // black.
        Color32 clearPixel = new Color32(0, 0, 0, 255);
        for (int i = 0; i < pix.Length; ++i) pix[i] = clearPixel;
        vbt.SetPixels32(pix);
        vbt.Apply();
        pix = null;

        //创建背景材质
        Shader shader = Shader.Find("ZalraVik/cameraBg");
        vbm = new Material(shader);
        vbm.hideFlags = HideFlags.DontSave | HideFlags.NotEditable | HideFlags.HideAndDontSave;
        vbm.mainTexture = vbt;

        //游戏对象添加渲染属性
        MeshFilter mf = gameObject.AddComponent<MeshFilter>();
        // The vertical flip is the inverse of ContentFlipV. With ContentFlipV false, v = 1 is
        // mapped to the bottom vertices, which turns the image upside down relative to plain UVs.
        mf.mesh = newCameraMesh(HiAREngine.ContentFlipH, !HiAREngine.ContentFlipV, textureWidth, textureHeight);
        MeshRenderer mr = gameObject.AddComponent<MeshRenderer>();
        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        mr.receiveShadows = false;
        // The material has no shader if Shader.Find found none.
        gameObject.GetComponent<Renderer>().material = vbm;
        return gameObject;
    }


    /// <summary>
    /// 创建相机背景对象。
    /// </summary>
    /// <param name="name">相机背景对象的名称。</param>
    /// <param name="vbc">相机背景对象中的相机组件获取。</param>
    /// <returns>返回相机背景对象。</returns>
    public GameObject CreateCameraBackground(string name, out Camera vbc)
    {
        // Builds the camera that draws only layer 30. Call it after initRender, because
        // _ContentRotate90 is read here.
        GameObject gameObject = new GameObject(name);    //创建游戏对象
        if (gameObject == null) { vbc = null; return null; }

        //游戏对象上添加相机组件
        vbc = gameObject.AddComponent<Camera>();
        if (vbc == null) return null;
        vbc.orthographic = true;//相机使用正交投影
        vbc.projectionMatrix = Matrix4x4.identity;
        // Rotates the output 90 degrees, matching the rotation applied to the content projection
        // in initRender.
        if (_ContentRotate90)
            vbc.projectionMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(90, Vector3.back), Vector3.one) * vbc.projectionMatrix;

        // Ortho(-1,1,-1,1,0,1) maps the quad's -1..1 square to the full viewport, so the
        // background always fills the screen whatever its aspect ratio; the cropping is done by
        // the UVs instead.
        vbc.projectionMatrix = Matrix4x4.Ortho(-1f, 1f, -1f, 1f, 0f, 1f) * vbc.projectionMatrix;
        vbc.transform.position = new Vector3(1000, 1000, 1000);
        vbc.transform.rotation = new Quaternion(0, 0, 0, 1);   //视角变换矩阵
        vbc.transform.localScale = new Vector3(1, 1, 1);
        // Clears colour with a solid colour before drawing the quad.
        vbc.clearFlags = CameraClearFlags.SolidColor;    //相机清除标识，清空颜色缓冲
        vbc.cullingMask = (1 << backgroundLayer);   //相机剔除掩码
        // Depth 1 sets this camera's place in the draw order among the scene's cameras.
        vbc.depth = 1; //相机深度

        return gameObject;
    }
    /// <summary>
    /// 创建相机网格。
    /// </summary>
    /// <param name="flipX">x轴方向是否反转。</param>
    /// <param name="flipY">y轴方向是否反转。</param>
    /// <param name="textureWidth">贴图宽度。</param>
    /// <param name="textureHeight">贴图高度。</param>
    /// <returns>返回新创建的相机网格对象。</returns>
    private Mesh newCameraMesh(bool flipX, bool flipY, float textureWidth, float textureHeight)
    {
        // Builds a quad covering clip space from -1 to 1, whose UVs crop the texture so it fills
        // the screen without stretching.
        Mesh m = new Mesh();
        m.Clear();
        const float size = 1f;
        //设置顶点
        m.vertices = new Vector3[] 
        { 
            new Vector3(-size, -size, 0.5f), 
            new Vector3(size, -size, 0.5f), 
            new Vector3(size, size, 0.5f), 
            new Vector3(-size, size, 0.5f) 
        };
        //设置顶点法线
        m.normals = new Vector3[] 
        { 
            new Vector3(0, 0, 1), 
            new Vector3(0, 0, 1), 
            new Vector3(0, 0, 1), 
            new Vector3(0, 0, 1) 
        };
        // These hold texture coordinates: left and right are u bounds, and top and bottom are v
        // bounds. They start as the full 0..1 range and are swapped below according to the flips.
        float left, right, top, bottom;

        left = 1.0f;
        right = 0.0f;
        top = 1.0f;
        bottom = 0.0f;

        float screenWidth = Screen.width;
        float screenHeight = Screen.height;
        if (HiAREngine.ContentRotate90)
        {
            screenWidth = Screen.height;
            screenHeight = Screen.width;
        }

        //边界偏移
        float screenScale = screenWidth * 1.0f / screenHeight;
        float textureScale = textureWidth * 1.0f / textureHeight;

        float bias = 1.0f;
        // Same crop as initRender. For a 1920x1080 screen and a 640x480 texture, newFy = 1440 and
        // bias = (1 - 1080/1440)/2 = 0.125, so v runs from 0.125 to 0.875. That shows the middle
        // 75% of the height, which matches the projection factor of 1.333.
        if (screenScale > textureScale)
        {
            float newFy = (textureHeight * screenWidth * 1f / textureWidth);
            bias = (1 - (screenHeight * 1f / newFy)) / 2;
            top = 1.0f - bias;
            bottom = bias;
        }
        else if (screenScale < textureScale)
        {
            float newFx = (textureWidth * screenHeight * 1f / textureHeight);
            bias = (1 - (screenWidth * 1f / newFx)) / 2;
            left = 1.0f - bias;
            right = bias;
        }

        // Without flipX the left vertices get u = 0, as in an unmirrored image; with flipX they
        // get u = 1, which mirrors it. The v values follow the same pattern with flipY.
        float tempLeft = flipX ? left : right;
        float tempRight = flipX ? right : left;
        float tempTop = flipY ? top : bottom;
        float tempBottom = flipY ? bottom : top;

        // Moves each end inward by a quarter of the span, keeping the middle half. For v from
        // 0.875 to 0.125 the span is 0.75, giving 0.6875 to 0.3125. This works in either direction
        // because a negative span also moves both ends inward.
        if (useSpliteScreen && spliteFullScreen) {
            if (HiAREngine.ContentRotate90)
            {

                var span = (tempTop - tempBottom);
                tempTop -= span / 4;
                tempBottom += span / 4;

            }
            else {

                var span = (tempLeft - tempRight);
                tempLeft -= span / 4;
                tempRight += span / 4;
            }
        }


        //设置uv坐标
        m.uv = new Vector2[]{new Vector2(tempLeft, tempTop),
                     new Vector2(tempRight, tempTop),
                     new Vector2(tempRight, tempBottom),
                     new Vector2(tempLeft, tempBottom)};

        LogUtil.Log("v1: " + tempTop + " v2: " + tempBottom + " u1: " + tempLeft + " u2: " + tempRight);

        //设置三角形顶点索引
        m.triangles = new int[] { 2, 1, 0, 3, 2, 0 };

        return m;
    }

    // 计算背景图像由相机32位颜色值获取格式为RGBA时的最佳比例尺
    // 如果背景图像为1920x1080，最佳比例尺为8，即将图像缩小8倍时，RGBA的值获取-对应4个32位颜色值
    void structureColor32ForCloud(int w, int h)
    {
        // For 1920x1080 the short side 1080 halves to 540 (ratio 2), then 270 (ratio 4), and stops
        // below 480, so the small texture is 480x270.
        int bestRatio = calculateBestRatio(w, h, 240);
        int casualW = w / bestRatio;
        int casualH = h / bestRatio;
        _smallCameraTexture = new Texture2D(casualW, casualH, TextureFormat.ARGB32, false);
    }
    // 依次获取宽高的二倍，直到min（宽，高） / 2^n - bestEdge * 2 小于 0 时，返回计算出的比率
    public int calculateBestRatio(int imgWidth, int imgHeight, int bestEdge)
    {
        // Halves the shorter side while it is at least twice bestEdge, so the result is a power of
        // two. The reduced side ends between bestEdge and twice bestEdge when it starts at
        // bestEdge or more; a short side below twice bestEdge gives 1.
        int ratio = 1;
        int short_side = imgWidth > imgHeight ? imgHeight : imgWidth;
        while (short_side >= bestEdge * 2)
        {
            short_side /= 2;
            ratio *= 2;
        }
        return ratio;
    }
    /// <summary>
    /// 获取摄像头配置。
    /// </summary>
    /// <returns>摄像头配置信息。</returns>
    public string getCameraConfig(HiAREngine.DeviceDirection CameraDirection, HiAREngine.DeviceMode CameraMode)
    {
        string cameraConfig;
        // Picks a per-platform option string. Android adds the quoted temporary cache path, iOS
        // rebuilds its string from direction and mode, and unlisted platforms get an empty string.
        switch (Application.platform)
        {
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.OSXPlayer:
                cameraConfig = cameraConfigMacOSX;
                break;
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsEditor:
                cameraConfig = cameraConfigWindows;
                break;
            case RuntimePlatform.Android:
                cameraConfig = cameraConfigAndroid + " -cachedir=\"" + Application.temporaryCachePath + "\"";
                break;
            case RuntimePlatform.IPhonePlayer:
                setiOSCameraOption(CameraDirection, CameraMode);
                cameraConfig = cameraConfigiOS;
                break;
            default:
                cameraConfig = "";
                break;
        }
        return cameraConfig;
    }
    /// <summary>
    /// 设置iOS平台的摄像头设置选项。
    /// </summary>
    /// <param name="CameraDirection">摄像头方向，前摄像头或后摄像头。</param>
    /// <param name="CameraMode">摄像头模式，优质识别、极速识别、均衡模式。</param>
    void setiOSCameraOption(HiAREngine.DeviceDirection CameraDirection, HiAREngine.DeviceMode CameraMode)
    {
        // Reset on each call so that options from an earlier call do not pile up. Quality mode
        // gives high, speed mode gives medium, and any other mode keeps 480p.
        cameraConfigiOS = "-preset=480p";
        if (CameraMode == HiAREngine.DeviceMode.MODE_OPTIMIZE_QUALITY)
        {
            cameraConfigiOS = "-preset=high";
        }
        else if (CameraMode == HiAREngine.DeviceMode.MODE_OPTIMIZE_SPEED)
        {
            cameraConfigiOS = "-preset=medium";
        }
        //前置摄像头
        if (CameraDirection == HiAREngine.DeviceDirection.CAMERA_FRONT)
        {
            cameraConfigiOS += "  -position=front";
        }
    }
    /// <summary>
    /// 摄像头模式，优质识别、极速识别、均衡模式和摄像头方向
    /// </summary>
    private string cameraConfigMacOSX = "-width=640 -height=480";
    private string cameraConfigiOS = "-preset=480p";
    private string cameraConfigWindows = "-devNum=1 -flipV";
    private string cameraConfigAndroid = "";
    /// <summary>
    /// 判断Andriod摄像头是否开启
    /// </summary>
    private bool isAndroidCameraOpen = false;
    /// <summary>
    /// 开启Andriod摄像头
    /// </summary>
    /// <param name="CameraDirection">摄像头方向</param>
    /// <param name="CameraMode">工作模式</param>
    public void openAndroidCamera(HiAREngine.DeviceDirection CameraDirection, HiAREngine.DeviceMode CameraMode)
    {
        LogUtil.LogError("openAndroidCamera1");
        // The flag makes repeated calls open the camera only once. Facing is 1 for the front
        // camera and 0 otherwise, and the mode enum's integer value is passed to startPreview.
        if (!isAndroidCameraOpen)
        {
            LogUtil.LogError("openAndroidCamera");
            int cameraFacing = (CameraDirection == HiAREngine.DeviceDirection.CAMERA_FRONT) ? 1 : 0;
            NativeAndroidPlugin.openCamera(cameraFacing);
            int cameraMode = (int)CameraMode;
            NativeAndroidPlugin.startPreview(cameraMode);
            isAndroidCameraOpen = true;
        }
    }
    public void closeAndroidCamera()
    {
        LogUtil.LogError("closeAndroidCamera1");
        // Closes in the reverse order of opening: preview first, then the camera. The flag makes
        // extra calls do nothing.
        if (isAndroidCameraOpen)
        {
            LogUtil.LogError("closeAndroidCamera");
            NativeAndroidPlugin.stopPreview();
            NativeAndroidPlugin.closeCamera();
            isAndroidCameraOpen = false;
        }
    }
    /// <summary>
    /// 启动背景摄像头。
    /// </summary>
    /// <param name="CameraDirection">摄像头方向，前摄像头或后摄像头。</param>
    /// <param name="CameraMode">摄像头模式，优质识别、极速识别、均衡模式。</param>
    /// <returns>成功返回true，失败返回false。</returns>
    public bool startBackgroundCamera(HiAREngine.DeviceDirection CameraDirection, HiAREngine.DeviceMode CameraMode)
    {
        // Computed first because on iOS this call also sets cameraConfigiOS.
        string cameraConfig = getCameraConfig(CameraDirection, CameraMode);
        // 加载Resources/cameradata目录下相机参数文件
        TextAsset textAsset = Resources.Load("cameradata/" + cameraParam, typeof(TextAsset)) as TextAsset;
        // A missing parameter asset fails before any Android camera is opened.
        if (textAsset == null)
        {
            return false;
        }
        if (Application.platform == RuntimePlatform.Android)
        {
            openAndroidCamera(CameraDirection,CameraMode);
        }
        // The parameter bytes and their length are passed together with the near and far planes to
        // the native start, whose result is returned.
        byte[] cameraParaBytes = textAsset.bytes;
        // 启动背景摄像头
        return HiARPlugin.hiarStartBackgroundCamera(cameraConfig, cameraParaBytes, cameraParaBytes.Length, NearPlane, FarPlane);
    }
    /// <summary>
    /// 消除相机背景
    /// </summary>
    public void DestroyCameraBackground()
    {
        // In the editor objects are removed with DestroyImmediate, while players use the deferred
        // Destroy. Every field is set to null, so a repeat call does nothing and a later
        // initRender builds the quad again.
        bool isApplicationEditor = Application.isEditor;
        if (_cameraColor32Array != null)
            _cameraColor32Array = null;

        if (_cameraMaterial != null)
        {
            if (isApplicationEditor)
            {
                Object.DestroyImmediate(_cameraMaterial);
            }
            else
            {
                Object.Destroy(_cameraMaterial);
            }
            _cameraMaterial = null;
        }

        if (_cameraTexture != null)
        {
            if (isApplicationEditor)
            {
                Object.DestroyImmediate(_cameraTexture);
            }
            else
            {
                Object.Destroy(_cameraTexture);
            }
            _cameraTexture = null;
        }


        if (_smallCameraTexture != null)
        {
            if (isApplicationEditor)
            {
                Object.DestroyImmediate(_smallCameraTexture);
            }
            else
            {
                Object.Destroy(_smallCameraTexture);
            }
            _smallCameraTexture = null;
        }
        if (_cameraBgMesh != null)
        {
            if (isApplicationEditor)
            {
                Object.DestroyImmediate(_cameraBgMesh);
            }
            else
            {
                Object.Destroy(_cameraBgMesh);
            }
            _cameraBgMesh = null;
        }
        Resources.UnloadUnusedAssets();
    }
    /// <summary>
    /// Static copies written by initRender: the fitted array before rotation and flips, and the
    /// final matrix. They are shared regardless of instance.
    /// </summary>
    public static float[] originProjectMatrix;

    public static Matrix4x4 projectMatrix;

}
