/*
 * Defines cloud recognition states and a manager contract to start, stop, read and update them.
 */
namespace branerix
{
    public enum CloudRecoStatus { START=0, FREE=1,RECOGNIZING=2, RECOGNIZED=3  , STOP=4}
    public interface IRecognizeManager
    {
        void start();

        CloudRecoStatus getStatus();

        void updateStatus(CloudRecoStatus cloudStatus);

        void stop();
    }
}
