using UnityEngine;

/// <summary>
/// The main ball. Each touch released on it spends one bullet while any remain.
/// </summary>
public class Toucher : MonoBehaviour
{
    public int bullets;
    public int StartBullets;
    public int PerfectBullets;
    public float firstDelay;

    void OnMouseUp()
    {
        if (bullets > 0)
        {
            bullets--;
            GameController.data.UpdateUIBullets(bullets);
        }
    }
}
