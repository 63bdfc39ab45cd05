// Stand-in for the Unity engine: Cinemachine's virtual camera as plain fields.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : Behaviour
    {
        public Transform Follow;
        public Transform LookAt;
    }
}
