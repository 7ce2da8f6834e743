/*
 * Draws a navigation cube in a second camera's viewport that turns with the main camera,
 * highlights the face under the mouse and, on a click, asks the main camera's CameraOrbit for a
 * timed turn to a fixed view. Its camera is on only while the main camera is, and
 * Toolset.ControlCube reports whether the mouse is inside its viewport.
 */
using UnityEngine;


public class ControlCube : MonoBehaviour
{
    private GameObject MainCamera;
    private int CubeLayerMask;
    public int CubeRaycastLayer = 9;
    public GameObject Cube;
    private CameraOrbit Script;
    private Rect Area;
    private float xoff;
    public float CamMoveSpeed = 0.5f;
    private Rect localrect = new Rect(0f, 0f, 1f, 1f);
    private Vector3 TargetRot;
    private Color LastCol;
    private GameObject LastGO;


    void Awake()
    {
        // With the default layer 9 the mask is 1 << 9 = 512, so the ray hits only objects on that
        // layer.
        CubeLayerMask = 1 << CubeRaycastLayer;
        // Needs a main-tagged camera carrying CameraOrbit when this wakes.
        MainCamera = Camera.main.gameObject;
        Script = MainCamera.GetComponent<CameraOrbit>();
        Area = camera.rect;
        // xoff keeps the authored viewport x, so stereo mode can double it without compounding
        // each frame.
        xoff = Area.x;
    }

    void Update()
    {
        if (!Toolset.ShowStartGuide)
        {
            //display on if main camera active
            if (MainCamera.camera.enabled && MainCamera.active) { camera.enabled = true; }
            else { camera.enabled = false; }

            if (camera.enabled)
            {
                if (FGUI.stereo) { Area.x = xoff * 2f; }
                else { Area.x = xoff; }
                camera.rect = Area;
                // The inverse of the main camera's rotation makes the cube show the world axes as
                // seen from that camera.
                Cube.transform.localRotation = Quaternion.Inverse(MainCamera.transform.rotation);


                // localrect is the whole viewport in 0–1 units, so this tests whether the mouse
                // lies over this camera's view.
                if (localrect.Contains(camera.ScreenToViewportPoint(Input.mousePosition)))
                {
                    Toolset.ControlCube = true;
                    if (!FGUI.LOCKMOUSE)
                    {
                        RaycastHit hit;
                        Ray ray = camera.ScreenPointToRay(Input.mousePosition);
                        if (Physics.Raycast(ray, out hit, 10f, CubeLayerMask))
                        {
                            // Only a change of face swaps colours: the old face gets its saved
                            // colour back before the new one is saved and highlighted.
                            if (hit.transform.gameObject != LastGO)
                            {
                                if (LastGO != null)
                                    LastGO.renderer.materials[0].color = LastCol;
                                LastGO = hit.transform.gameObject;
                                LastCol = hit.transform.renderer.materials[0].color;
                                hit.transform.renderer.materials[0].color = new Color(1, 0.482f, 0, 1);
                            }

                            if (Input.GetMouseButtonDown(0))
                            {

                             // Each name maps to yaw in x and pitch in y for GoDirection: "up"
                             // gives pitch 90, looking down; "left" gives yaw 90; "ControlCube"
                             // gives yaw -45 and pitch 30. An unmatched name keeps the previous
                             // TargetRot.
                             switch (hit.transform.name)
                                {
                                    case "up":
                                        TargetRot = new Vector3(0, 90, 0);
                                        break;
                                    case "down":
                                        TargetRot = new Vector3(0, -90, 0);
                                        break;
                                    case "left":
                                        TargetRot = new Vector3(90, 0, 0);
                                        break;
                                    case "right":
                                        TargetRot = new Vector3(-90, 0, 0);
                                        break;
                                    case "back":
                                        TargetRot = Vector3.zero;
                                        break;
                                    case "forward":
                                        TargetRot = new Vector3(180, 0, 0);
                                        break;
                                    case "ControlCube":
                                        TargetRot = new Vector3(-45, 30, 0);
                                        break;
                                }
                                // CamMoveSpeed is passed as the turn time in seconds; the default
                                // 0.5 finishes in half a second.
                                Script.GoDirection(TargetRot, CamMoveSpeed);
                            }

                        }
                        else
                        {
                            // Missing the cube also clears the highlight.
                            if (LastGO != null)
                            {
                                LastGO.renderer.materials[0].color = LastCol;
                                LastGO = null;
                            }
                        }
                    }
                }
                else
                {
                    Toolset.ControlCube = false;
                    // Leaving the viewport also gives the highlighted face its colour back.
                    if (LastGO != null)
                    {
                        LastGO.renderer.materials[0].color = LastCol;
                        LastGO = null;
                    }
                }
            }
        }
        else
        {
            // While the start guide shows, the cube camera is kept off.
            camera.enabled = false;
        }

    }
}
