/*
 * On a left click, enables the icon image and places it at the mouse's screen position. Update2
 * instead places it at the world hit point of a ray, limited by layer and distance.
 */
using UnityEngine;
using UnityEngine.UI;

public class IconTest : MonoBehaviour
{
    public Image icon;
    public LayerMask layer;
    public float distance = 50f;

    void Start()
    {

    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            var pos = Input.mousePosition;

            icon.enabled = true;
            icon.transform.position = pos;
        }
    }
    void Update2()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit, distance, layer))
            {
                icon.enabled = true;
                icon.transform.position = hit.point;
            }
        }
    }
}
