using UnityEngine;

/// <summary>
/// The swipe control that CameraMover looks up on the camera.
/// </summary>
public class Swiper : MonoBehaviour
{
}
