/*
 * Moves and turns the attached camera each frame from input. Holding the middle mouse button turns
 * it with the mouse, and the custom Forward, Side and Up axes fly it at a constant speed in world
 * space.
 */
using UnityEngine;

public class FlyingCamera : MonoBehaviour
{
    [Range(0f, 50f)]
    public float speed = 20f;
    [Range(0f, 1000f)]
    public float mouseSensitivity = 500;

    private Camera m_Camera;

    // Use this for initialization
    void Start ()
    {
        m_Camera = GetComponent<Camera>();

        if (m_Camera == null)
        {
            Debug.LogError("No camera!");
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (Input.GetMouseButton(2))
        {
            RotateFromInput(m_Camera);
        }

        Vector3 dir = m_Camera.transform.forward * Input.GetAxis("Forward") + m_Camera.transform.right * Input.GetAxis("Side");
        // Flattening and normalizing keeps horizontal speed the same however far the camera
        // pitches, and the second normalize keeps diagonal moves at speed.
        dir.y = 0;
        dir = dir.normalized;
        dir += Vector3.up * Input.GetAxis("Up");
        Move(dir.normalized, m_Camera);
    }

    private void RotateFromInput(Camera camToMove)
    {
        float diffH = Input.GetAxis("Mouse X") * mouseSensitivity * Time.deltaTime;
        float diffV = -Input.GetAxis("Mouse Y") * mouseSensitivity * Time.deltaTime;

        // eulerAngles.x lies in 0 to 360, so a pitch between 85 and 275 is past straight down or
        // up and that turn is dropped; for example 80 plus 10 gives 90 and is blocked.
        if (275 > camToMove.transform.eulerAngles.x + diffV && camToMove.transform.eulerAngles.x + diffV > 85)
        {
            diffV = 0;
        }

        camToMove.transform.Rotate(Vector3.up, diffH, Space.World);
        camToMove.transform.Rotate(camToMove.transform.right, diffV, Space.World);
        
    }

    private void Move(Vector3 dir, Camera camToMove)
    {
        camToMove.transform.Translate(dir * speed * Time.deltaTime, Space.World);
    }
}
