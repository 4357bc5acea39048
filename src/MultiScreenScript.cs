using UnityEngine;

/// <summary>
/// The canvas's reference resolution, in the units of the UI's anchored positions.
/// </summary>
public class MultiScreenScript : MonoBehaviour {

    public static MultiScreenScript instance = null;

    public Vector2 referenceResolution = new Vector2(720, 1280);

    void Awake()
    {
        instance = this;
    }
}
