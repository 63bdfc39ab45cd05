/*
 * Points the Cinemachine virtual camera on this object at the ship singleton's transform for both
 * Follow and LookAt, once at Start; without a ship it only logs a warning.
 */
using Cinemachine;
using UnityEngine;

public class CameraFollowShip : MonoBehaviour
{
    private CinemachineVirtualCamera vcam;

    void Awake()
    {
        vcam = GetComponent<CinemachineVirtualCamera>();
    }

    void Start()
    {
        if (ShipController.Instance != null)
        {
            vcam.Follow = ShipController.Instance.transform;
            vcam.LookAt = ShipController.Instance.transform;
        }
        else
        {
            Debug.LogWarning("CameraFollowShip: 找不到 ShipController.Instance");
        }
    }
}
