/*
 * Sets up the attached Camera to draw 3D content over the background. It removes layer 30 from its
 * culling mask and inverts face culling while it renders when exactly one of the horizontal or
 * vertical flips is set.
 */
using UnityEngine;

public class HiARCamera : MonoBehaviour
{
    static string LogTag = "ZalraVikCamera ==";
    Camera c;

    /// <summary>
    /// 设置相机参数。
    /// </summary>
    public bool initCamera(float nearClipPlane, float farClipPlane, Matrix4x4 projectionMatrix, ref bool opticalOut)
    {
        // Stores the camera used by clearCamera, so initCamera must run first.
        c = gameObject.GetComponent<Camera>();

        c.orthographic = false;//相机不使用正交投影
        c.nearClipPlane = nearClipPlane;
        c.farClipPlane = farClipPlane;
        c.projectionMatrix = projectionMatrix;
        // Clearing only depth keeps colour already in the buffer beneath the 3D content.
        c.clearFlags = CameraClearFlags.Depth;   // NOTE: requires camera set to "Clear Flags: Depth only"
        c.transform.position = new Vector3(0, 0, 0);
        c.transform.rotation = new Quaternion(0, 0, 0, 1);   //视角变换矩阵
        c.transform.localScale = new Vector3(1, 1, 1);

        int cullingMask = c.cullingMask;    //相机剔除掩码
        // OR-ing in the layer 30 bit and then subtracting it clears the bit whether or not it was
        // set.
        c.cullingMask = (cullingMask | (1 << 30)) - (1 << 30);//去掉第30层（背景层）

        // Returns true on every path and does not write opticalOut.
        return true;
    }
    /// <summary>
    /// 摄像机渲染前调用
    /// </summary>
    void OnPreRender()
    {
        // A single mirror reverses triangle winding, so culling is inverted for this camera's
        // render only. OnPostRender restores it so other cameras are unaffected.
        if (HiAREngine.ContentFlipH && !HiAREngine.ContentFlipV || !HiAREngine.ContentFlipH && HiAREngine.ContentFlipV)
        {
            GL.invertCulling = true;
        }
    }
   
    void OnPostRender()
    {
        if (HiAREngine.ContentFlipH && !HiAREngine.ContentFlipV || !HiAREngine.ContentFlipH && HiAREngine.ContentFlipV)
        {
            GL.invertCulling = false;
        }
    }

    public void LateUpdate()
    {
        // Resets the scale to one every frame after Update.
        transform.localScale = Vector3.one;
    }
    // 相机背景数据变化比识别数据频率要低，可能无法刷新，所以在识别图被移动的情况下无法清除
    // 需要增加空转一帧，清除一次识别的数据
    public void clearCamera() {
        // Stays SolidColor until initCamera runs again.
        c.clearFlags = CameraClearFlags.SolidColor;
    }
   
}
