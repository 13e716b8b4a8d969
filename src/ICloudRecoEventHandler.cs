/*
 * Callbacks for a cloud recognition run: one when it starts, one with its CloudRecoResult.
 */
using branerix;
public interface ICloudRecoEventHandler
{
    void OnCloudStart();

    void OnCloudComplete(CloudReco.CloudRecoResult result);
}
