// Stand-in for the Diffusion sharing plug-in's component. The game only keeps a serialized reference
// to it (FacebookController.diffusion) and calls nothing on it, so it is an empty component.
using UnityEngine;

public class Diffusion : MonoBehaviour
{
}
