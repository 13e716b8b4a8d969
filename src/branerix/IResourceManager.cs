/*
 * Contract for downloading and removing keys and bundles, where each download reports success,
 * failure with an exception, and progress through callbacks.
 */
using System;

namespace branerix
{
    public interface IResourceManager
    {
        void downloadKey(string targetID, Action success, Action<Exception> fail, Action<float> progress);

        void removeKey(string targetID);
        
        void clearKeySet();

        void downloadBundle(string keyId, string content, Action success, Action<Exception> fail, Action<float> progress);

        void removeBundle(string targetID);

        void clearBundleSet();

    }

}
