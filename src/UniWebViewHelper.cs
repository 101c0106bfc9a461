using UnityEngine;

/// <summary>
/// Static pass-throughs to Unity's Screen size in pixels, read fresh on every access.
/// </summary>
public class UniWebViewHelper
{
    /// <summary>
    /// Gets the screen height.
    /// </summary>
    /// <value>the screen height.</value>
    public static int screenHeight
    {
        get
        {
            return Screen.height;
        }
    }

    /// <summary>
    /// Gets the screen width.
    /// </summary>
    /// <value>the screen width.</value>
    public static int screenWidth
    {
        get
        {
            return Screen.width;
        }
    }
}
