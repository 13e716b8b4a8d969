/*
 * Contract for sending raw bytes to cloud recognition, with the result delivered through the
 * completion callback.
 */
using System;
using UnityEngine;
namespace branerix
{
    public interface ICloudReco
    {
        void cloudReco(byte[] b, Action<CloudReco.CloudRecoResult> complete);
    }
}
