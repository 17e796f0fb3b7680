using UnityEngine;

/// <summary>
/// Button3D sends its messages to this object and its children, and the button that flew last is
/// restored when the next one acts.
/// </summary>
public class MenuController : MonoBehaviour
{
    public static MenuController mc;
    public GameObject currentFlyButton;

    void Awake()
    {
        mc = this;
    }

    public void RestoreButton()
    {
        if (currentFlyButton != null)
        {
            currentFlyButton.GetComponent<Button3D>().Restore();
        }
    }
}
