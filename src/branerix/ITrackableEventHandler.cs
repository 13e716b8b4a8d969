using UnityEngine;

namespace branerix
{
    /// <summary>
    /// 关于扫描识别物体的添加和移除相关的可自定义的内容，将在这个类型中进行实现。
    /// </summary>
    public interface ITrackableEventHandler
    {
        /// <summary>
        /// 当捕捉到扫描图片时，系统会自动调用这个方法
        /// </summary>
        void OnTargetFound(RecoResult recoResult);

        /// <summary>
        /// 当捕捉图片时，系统会自动调用这个方法，这个方法会在OnTargetFound之后调用
        /// </summary>
        /// <param name="recoResult"></param>
        void OnTargetTracked(RecoResult recoResult, Matrix4x4 pose);

        /// <summary>
        /// 当跟踪的图片丢失时，调用此此方法
        /// </summary>
        void OnTargetLost(RecoResult recoResult);

    }
}
