/*
 * Contract for a recognition key that is loaded from a chosen path type and unloaded. It updates
 * its transformation, holds its status and type, and keeps identifiers, content, size, a raw
 * matrix and visibility values.
 */
using System;

namespace  branerix
{
    public interface IKEY
    {
        bool load(KeyPathType pathType);

        void unload();

        /// <summary>
        /// Takes separate callbacks for results from cloud-recognized and dynamically loaded keys,
        /// and returns a bool.
        /// </summary>
        bool UpdateTransformation(Action<RecoResult> actionCloud, Action<RecoResult> actionDynamic);

        void updateTimeStamp();

        KeyStatus Status { get; set; }

        KeyType getType();

        bool Persistent { get; set; }

        bool IsCloudReco { get;set; }

        bool IsDynamicLoad { get; set; }

        int TargetID { get; set; }

        RecoResult M_RecoResult { get; set; }

        string KeyID { get; set; }

        string KeyGroup { get; set; }

        string SourceID { get; set; }

        string Content { get; set; }

        int Width { get; set; }

        int Height { get; set; }

        string Reference { get; set; }

        float[] MatrixRawArray { get; set; }

        int VisibleValue { get; set; }

        bool HasTarget { get; set; }

        string ImgName { get; set; }

        int Previous_visibleValue { get; set; }
    }
}
