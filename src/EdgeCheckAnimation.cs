using UnityEngine;

/// <summary>
/// While enabled, a wave of the edge colour grows from the centre of the screen and fades, over
/// and over, to show that recognition is looking for a target.
/// </summary>
public class EdgeCheckAnimation : MonoBehaviour
{
    public Texture2D waveTexture;
    public Color EdgeColor = new Color(0, 1, 1, 1);
    public float period = 1.5f;

    private float phase = 0;

    void OnEnable()
    {
        phase = 0;
    }

    void Update()
    {
        phase = (phase + Time.deltaTime / period) % 1f;
    }

    void OnGUI()
    {
        if (waveTexture == null)
            return;
        float size = Mathf.Min(Screen.width, Screen.height) * phase;
        GUI.color = new Color(EdgeColor.r, EdgeColor.g, EdgeColor.b, EdgeColor.a * (1 - phase));
        GUI.DrawTexture(new Rect((Screen.width - size) * 0.5f, (Screen.height - size) * 0.5f, size, size), waveTexture);
        GUI.color = Color.white;
    }
}
