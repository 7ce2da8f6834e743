/*
 * Orbits, zooms and pans a camera around a target transform from mouse and keyboard input, and
 * runs two scripted moves: a timed turn to a given yaw and pitch, and a glide of the target to a
 * new point. Init reads the starting distance and angles from the camera's current placement.
 * LateUpdate turns input into desired angles and distance, eases toward them and places the camera
 * at the target minus its forward vector times the distance. Update drives the scripted moves,
 * which share curtime and suspend input handling while movedir or movefocus is set.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/CameraOrbit")]
public class CameraOrbit : MonoBehaviour
{

    public Transform target;
    public float distance = 5f;
    public float maxDistance = 50f;
    public float minDistance = 0.1f;
    public float xSpeed = 200f;
    public float ySpeed = 200f;
    public int yMinLimit = -180;
    public int yMaxLimit = 180;
    public int zoomRate = 2;
    public float minPanSpeed = 0.02f;
    public float maxPanSpeed = 0.5f;
    /// <summary>
    /// Recomputed from currentDistance, so panning moves the target further per mouse unit when the
    /// camera is farther out.
    /// </summary>
    private float panSpeed;
    public float zoomDampening = 4.0f;

    public bool ShowControlCube;
    public bool panning;
    public GameObject ControlCubePrefab;

    /// <summary>
    /// xDeg is yaw about the world Y axis and yDeg is pitch about X, matching
    /// Quaternion.Euler(yDeg, xDeg, 0) used throughout.
    /// </summary>
    private float xDeg = 0f;
    private float yDeg = 0f;
    /// <summary>
    /// currentDistance eases toward desiredDistance, which takes the zoom input and is clamped to
    /// [minDistance, maxDistance].
    /// </summary>
    private float currentDistance;
    private float desiredDistance;
    private Quaternion currentRotation;
    private Quaternion desiredRotation;
    private Quaternion rotation;
    private Vector3 position;
    private bool cameramoving;

    private bool movefocus;
    private bool movedir;
    private float movetime;
    private Vector3 TargetDirection;
    private Vector3 newtarget;

    private float curtime;

    void Awake()
    {
        // One cube instance is made here, and only when ShowControlCube is set; ControlCubePrefab
        // must then be assigned.
        if (ShowControlCube)
        {
            Instantiate(ControlCubePrefab);
        }
    }

    void Start() { Init(); }

    void OnEnable() { Init(); }

    /// <summary>
    /// Postion fix problem when enables external script.
    /// </summary>
    public void Init()
    {
        // Without a target, an empty object at the world origin becomes the orbit centre.
        if (!target)
        {
            GameObject go = new GameObject("Cam Target");
            go.transform.position = Vector3.zero;
            target = go.transform;
        }

        transform.LookAt(target);

        // Measured after LookAt, target minus forward times distance equals the current position,
        // so the first LateUpdate does not jump the camera.
        distance = Vector3.Distance(transform.position, target.position);
        currentDistance = distance;
        desiredDistance = distance;

        //be sure to grab the current rotations as starting points.
        position = transform.position;
        rotation = transform.rotation;
        currentRotation = transform.rotation;
        desiredRotation = transform.rotation;

        // The angles are unsigned, so the yaw takes its sign from the right axis and the pitch
        // (positive looking down) from the forward axis.
        xDeg = Vector3.Angle(Vector3.right, transform.right) * -Mathf.Sign(transform.right.z);
        yDeg = Vector3.Angle(Vector3.up, transform.up) * -Mathf.Sign(transform.forward.y);
        // Pan speed scales linearly from minPanSpeed at minDistance to maxPanSpeed at maxDistance;
        // with the defaults and a distance of 5 it is 0.48 * 4.9 / 49.9 + 0.02 ≈ 0.067.
        panSpeed = (((maxPanSpeed - minPanSpeed) * ((currentDistance - minDistance) / (maxDistance - minDistance))) + minPanSpeed);
    }

    void Update()
    {
        if (movedir) //Go towards Direction Vector
        {
            //calculate the rotations:
            if (curtime == 0)
            {
                // On the first frame of a turn (curtime still 0 from GoDirection),
                // TargetDirection.x becomes yaw and .y pitch, and the start rotation is captured
                // once so the Lerp runs between fixed ends.
                xDeg = TargetDirection.x;
                yDeg = TargetDirection.y;
                yDeg = ClampAngle(yDeg, yMinLimit, yMaxLimit);
                desiredRotation = Quaternion.Euler(yDeg, xDeg, 0);
                currentRotation = transform.localRotation;
            }

            curtime += Time.deltaTime;
            // Quaternion.Lerp clamps its factor, so once curtime / movetime reaches 1 the camera
            // sits exactly on the desired rotation; with movetime 0.5 the turn takes about half a
            // second.
            rotation = Quaternion.Lerp(currentRotation, desiredRotation, curtime / movetime);
            transform.localRotation = rotation;
            position = target.position - (rotation * Vector3.forward * currentDistance);
            transform.position = position;
            // Ending the turn resets curtime and syncs both rotations so LateUpdate resumes from
            // the final orientation; xDeg and yDeg already hold the new angles.
            if (curtime / movetime > 1) { movedir = false; desiredRotation = transform.localRotation; currentRotation = transform.localRotation; curtime = 0; }
        }

        if (movefocus) //go towards new Target
        {
            curtime += Time.deltaTime;
            // Vector3.Lerp also clamps its factor, so once curtime passes 1 / 0.6 ≈ 1.67 seconds
            // the target equals newtarget exactly and the equality test below ends the glide.
            target.position = Vector3.Lerp(target.position, newtarget, curtime * 0.6f);
            transform.LookAt(target);

            if (target.position == newtarget)
            {
                movefocus = false;
                // The camera itself does not move during a glide, so the distance is re-read from
                // where it stands.
                distance = Vector3.Distance(transform.position, target.position);
                currentDistance = distance;
                desiredDistance = distance;

                //be sure to grab the current rotations as starting points.
                position = transform.position;
                rotation = transform.rotation;
            }
        }
    }

    /// <summary>
    /// Starts a timed turn to yaw TDirection.x and pitch TDirection.y (pitch clamped to the y
    /// limits) lasting mtime seconds; Update does the work.
    /// </summary>
    public void GoDirection(Vector3 TDirection, float mtime)
    {
        movedir = true;
        curtime = 0;
        TargetDirection = TDirection;
        movetime = mtime;
    }

    /// <summary>
    /// Only go's position at call time is copied, so later moves of go are not followed.
    /// </summary>
    public void TargetMe(GameObject go)
    {
        newtarget = go.transform.position;
        movefocus = true;
        curtime = 0;
    }

    // Main functionality of reacting to input from mouse .
    void LateUpdate()
    {
        // When FGUI.LOCKMOUSE or Toolset.TransformDragging is set, no input is read and both
        // motion flags are cleared.
        if (!FGUI.LOCKMOUSE)
        {
            if (!Toolset.TransformDragging)
            {
                if (!movefocus && !movedir)
                {
                    // F focuses the current selection only when no GUI control has keyboard focus;
                    // Toolset.ForceFocus is cleared even without a selection.
                    if (Input.GetKey(KeyCode.F) && GUIUtility.keyboardControl == 0)
                    {
                        if (Toolset.SelectionExists)
                        {
                            newtarget = Toolset.SelectionPosition;
                            movefocus = true;
                            curtime = 0;
                        }
                        Toolset.ForceFocus = false;
                    }
                    if (!Toolset.OverPanel)
                    {
                        //If middle mouse with left alt and left control, or left mouse with an alt key, zoom the camera . 
                        if (((Input.GetMouseButton(2) && (Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.LeftControl)))// middle mouse
                            ||
                            ((Input.GetMouseButton(0) && (Input.GetKey(KeyCode.LeftAlt))))  //LMB + LEFTALT 
                            ||
                            ((Input.GetMouseButton(0) && Input.GetKey(KeyCode.RightAlt)))))  //LMB + RIGHTALT
                        {
                            // Drag zoom is proportional to distance; with zoomRate 2 the step is
                            // Mouse Y * 4 * deltaTime * 0.25 * |distance|, so Mouse Y of 1 for 0.1
                            // s at distance 5 cuts desiredDistance by 0.5.
                            desiredDistance -= Input.GetAxis("Mouse Y") * (zoomRate * 2) * Time.deltaTime * zoomRate * 0.125f * Mathf.Abs(desiredDistance);
                            cameramoving = true;
                            panning = false;
                        }
                        else if ((Input.GetMouseButton(0)) && (!Input.GetKey(KeyCode.LeftControl)) && (!Input.GetKey(KeyCode.RightControl))) //LMB
                        // Otherwise, without a control key, orbit the camera .
                        {
                            // The angles accumulate; only the pitch is clamped, yaw is not.
                            xDeg += Input.GetAxis("Mouse X") * xSpeed * 0.02f;
                            yDeg -= Input.GetAxis("Mouse Y") * ySpeed * 0.02f;
                            yDeg = ClampAngle(yDeg, yMinLimit, yMaxLimit);

                            desiredRotation = Quaternion.Euler(yDeg, xDeg, 0);
                            currentRotation = transform.rotation;

                            rotation = Quaternion.Lerp(currentRotation, desiredRotation, Time.deltaTime * zoomDampening);
                            transform.rotation = rotation;

                            cameramoving = true;
                            panning = false;
                        }
                            // otherwise if middle mouse is selected, pan the camera .
                        else if ((Input.GetMouseButton(2)) ||                  //Middle Mouse
                            ((Input.GetMouseButton(0) && (Input.GetKey(KeyCode.LeftControl)))) || //LMB + LEFTCONTROL
                            ((Input.GetMouseButton(0) && (Input.GetKey(KeyCode.RightControl))))) //LMB + RIGHTCONTROL
                        {
                            // Panning moves the target, not the camera; the placement step below
                            // then carries the camera along.
                            panSpeed = (((maxPanSpeed - minPanSpeed) * ((currentDistance - minDistance) / (maxDistance - minDistance))) + minPanSpeed);
                            // Copying the camera rotation makes the target's local right the
                            // camera's right, and the vertical step uses the camera's up in world
                            // space, so the drag follows the screen.
                            target.rotation = transform.rotation;
                            target.Translate(Vector3.right * -Input.GetAxis("Mouse X") * panSpeed);
                            target.Translate(transform.up * -Input.GetAxis("Mouse Y") * panSpeed, Space.World);

                            cameramoving = true;
                            panning = true;
                        }
                        else { panning = false; cameramoving = false; }
                    }
                }
                else { cameramoving = false; panning = false; }

                // Smoothing and placement run whether or not the pointer is over a panel, but not
                // during a scripted move.
                if (!movefocus && !movedir)
                {
                    // While panning the rotation is left as is, so the last value of rotation
                    // places the camera.
                    if (!panning)
                    {
                        desiredRotation = Quaternion.Euler(yDeg, xDeg, 0);
                        currentRotation = transform.rotation;

                        rotation = Quaternion.Lerp(currentRotation, desiredRotation, Time.deltaTime * zoomDampening);
                        transform.rotation = rotation;
                    }

                    // Scroll zoom is proportional too: a scroll of 0.1 with zoomRate 2 at distance
                    // 5 gives 5 - 0.1 * 2 * 5 = 4, then the clamp applies.
                    desiredDistance -= Input.GetAxis("Mouse ScrollWheel") * zoomRate * Mathf.Abs(desiredDistance);
                    desiredDistance = Mathf.Clamp(desiredDistance, minDistance, maxDistance);

                    currentDistance = Mathf.Lerp(currentDistance, desiredDistance, Time.deltaTime * zoomDampening);

                    // Using rotation rather than transform.rotation keeps camera and target
                    // exactly currentDistance apart along the smoothed direction.
                    position = target.position - (rotation * Vector3.forward * currentDistance);
                    transform.position = position;
                }
            }
            else { cameramoving = false; panning = false; }
        }
        else { cameramoving = false; panning = false; }

        // Published every frame, so other code sees whether input moved the camera this frame.
        if (cameramoving) { Toolset.CameraMove = true; }
        else { Toolset.CameraMove = false; }
    }


    /// <summary>
    /// Wraps once by 360 beyond ±360 and then clamps; -370 becomes -10 and stays -10 with limits of
    /// ±180, while 400 becomes 40.
    /// </summary>
    private static float ClampAngle(float angle, float min, float max)
    {
        if (angle < -360F)
            angle += 360F;
        if (angle > 360F)
            angle -= 360F;
        return Mathf.Clamp(angle, min, max);
    }
}
