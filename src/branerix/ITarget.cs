/*
 * Contract for anything exposing a settable target GameObject.
 */
using UnityEngine;
namespace branerix
{
    public interface ITarget{
         GameObject TargetGameObject { get; set; }
    }
}
