/*
 * Callbacks reporting a bundle load's start URL, its progress value, completion, or the exception
 * that ended it.
 */
using System;

public interface ILoadBundleEventHandler
{
    void OnLoadBundleStart(string url);
    void OnLoadBundleProgress(float progress);
    void OnLoadBundleComplete();
    void OnLoadBundleError(Exception error);
}
