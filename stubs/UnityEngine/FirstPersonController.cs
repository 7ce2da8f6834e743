// Stand-in for the engine's first-person controller that the walker prefab carried (no part of the
// project's files): W/S or Up/Down walk forward and back along the facing, A/D or Left/Right sideways,
// at a walking pace; "Mouse X" turns the walker and "Mouse Y" tilts its camera. The walker keeps its
// height: no physics character, gravity, collisions, running or jumping.
namespace UnityEngine
{
    public class FirstPersonController : MonoBehaviour
    {
        public Transform view;   // the walker's camera, tilted by "Mouse Y"
        const float Pace = 1.5f, Sensitivity = 15f;   // metres a second, degrees per axis unit
        float turn, tilt;

        void Update()
        {
            float f = (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow) ? 1 : 0) - (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow) ? 1 : 0);
            float s = (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow) ? 1 : 0) - (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow) ? 1 : 0);
            turn += Input.GetAxis("Mouse X") * Sensitivity;
            tilt = Mathf.Clamp(tilt + Input.GetAxis("Mouse Y") * Sensitivity, -80, 80);
            transform.rotation = Quaternion.Euler(0, turn, 0);
            view.localRotation = Quaternion.Euler(-tilt, 0, 0);
            transform.position += (transform.forward * f + transform.right * s) * (Pace * Time.deltaTime);
        }
    }
}
