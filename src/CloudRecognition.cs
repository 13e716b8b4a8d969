/*
 * Connects cloud image recognition to the background camera's reduced texture. Start registers
 * OnCloudReco as the KeyManager cloud callback, starts RecognizeManager and finds the HiAREngine.
 * After that, LateUpdate submits SmallTexture every frame while automatic mode is on.
 * TiggerCloudReco is the manual path, and subclasses override OnCloudReco and createGameObject.
 */
using branerix;
using UnityEngine;

public class CloudRecognition : MonoBehaviour
{
    private HiAREngine engine;

    public bool AutoCloudReco
    {
        get { return autoReco; }
        set { autoReco = value; }
    }

    public void Start()
    {

        KeyManager.Instance().actionCloud = OnCloudReco;
        RecognizeManager.Instance().start();

        // LateUpdate reads engine, so a HiAREngine must exist in the scene.
        engine = FindObjectOfType<HiAREngine>();
        KeyManager.Instance().initKeyManager();
    }

    public void RegisterCloudRecoEventHandler(ICloudRecoEventHandler eventHandler)
    {
        RecognizeManager.Instance().RegisterCloudRecoEventHandler(eventHandler);
    }

    public void LateUpdate()
    {
        // Submits only while no local key is recognised, the engine's recognition flag is set and
        // automatic mode is on.
        if (!KeyManager.Instance().hasLocalReco && engine.recognition && this.autoReco) {
            RecognizeManager.Instance().recogonize(BackgroundCamera.Instance().SmallTexture);
        }
    }

    public void TiggerCloudReco()
    {
        // Does nothing without network access or an auth token; it also ignores manual calls while
        // automatic mode is on.
        if (Application.internetReachability == NetworkReachability.NotReachable ||
            string.IsNullOrEmpty(AuthResult.getToken()))
            return;
        if (autoReco)
            return;
        RecognizeManager.Instance().do_recogonize(BackgroundCamera.Instance().SmallTexture);
    }

  
    public virtual void OnCloudReco(RecoResult recoResult)
    {
    }

    public virtual GameObject createGameObject(RecoResult recoResult)
    {
        return null;
    }

    /// <summary>
    /// gameObject must carry a Target component. A known key sets the target size to the key size
    /// divided by 100 (500 becomes 5), activates the object and returns true; an unknown id changes
    /// nothing and returns false.
    /// </summary>
    public bool bindingGameObject(GameObject gameObject, string keyId)
    {
        Target target = gameObject.GetComponent<Target>();
        IKEY key = KeyManager.Instance().getKeyFromID(keyId);

        if (key != null)
        {
            target.PixelWidth = key.Width / 100f;
            target.PixelHeight = key.Height / 100f;
            gameObject.SetActive(true);
            target.Recokey = key;
            return true;
        }
        return false;
    }
  
    public bool autoReco = true;
}
