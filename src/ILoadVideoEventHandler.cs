/*
 * Callbacks reporting a video load's start URL, its progress value, completion, or the exception
 * that ended it.
 */
using System;

public interface ILoadVideoEventHandler
{
    void OnLoadStart(string url);
    void OnLoadProgress(float progress);
    void OnLoadComplete();
    void OnLoadError(Exception error);
}
