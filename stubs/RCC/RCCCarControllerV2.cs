// Stand-in for the RCC car controller and its camera: no driving model. Each FixedUpdate the car settles
// onto the first non-trigger collider under it; the camera follows the car at a fixed offset while enabled.
using UnityEngine;

public class RCCCarControllerV2 : MonoBehaviour
{
    public float speed;
    public WheelCollider FrontLeftWheelCollider, FrontRightWheelCollider, RearLeftWheelCollider, RearRightWheelCollider;

    public void ResetAll()
    {
        speed = 0f;
    }

    void FixedUpdate()
    {
        var body = GetComponent<BoxCollider>();
        RaycastHit hit;
        if (Physics.Raycast(transform.position, Vector3.down, out hit, 1000f, ~0))
        {
            transform.position = hit.point + Vector3.up * (body.size.y / 2f - body.center.y);
        }
    }
}

public class RCCCarCamera : MonoBehaviour
{
    public Transform playerCar;
    public Vector3 offset = new Vector3(0f, 3f, -8f);

    void Update()
    {
        transform.position = playerCar.position + offset;
    }
}
