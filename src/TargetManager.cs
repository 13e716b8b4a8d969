/*
 * Gathers every ImageTarget and FMTarget in the scene into one branerix.Target list and lets
 * callers remove each target's background image.
 */
using UnityEngine;
using System.Collections.Generic;

public class TargetManager : MonoBehaviour
{
    private List<branerix.Target> targetListForBaseTaget = new List<branerix.Target>();

    public void RemoveAllTargets(){
        targetListForBaseTaget.Clear();
    }

    /// <summary>
    /// Clears the list first so repeated calls do not duplicate entries. Image targets are added
    /// before FM targets, and FindObjectsOfType returns only active objects.
    /// </summary>
    public void FindTargets(){
        RemoveAllTargets();
        branerix.ImageTarget[] targetListForImageTaget = FindObjectsOfType<branerix.ImageTarget>();
        foreach(branerix.ImageTarget imageTarget in targetListForImageTaget)
        {
            targetListForBaseTaget.Add(imageTarget);
        }
        branerix.FMTarget[] fMTargets = FindObjectsOfType<branerix.FMTarget>();
        foreach(branerix.FMTarget fMTarget in fMTargets)
        {
            targetListForBaseTaget.Add(fMTarget);
        }
    }

    /// <summary>
    /// Returns the live list rather than a copy, so a later FindTargets call changes what callers
    /// hold.
    /// </summary>
    public List<branerix.Target> GetTargetList(){
        return targetListForBaseTaget;
    }

    public void RemoveAllTargetsBgImg(){
        FindTargets();
        foreach(branerix.Target target in GetTargetList()){
            target.RemoveBgImg();
            LogUtil.Log("HiAREngine Awake: RemoveBgImg");
        }
    }

}
