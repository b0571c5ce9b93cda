/*
 * On a left click, casts a ray from the main camera through the cursor up to distance. If it hits
 * any collider, it sends the NavMeshAgent there and moves the marker to the hit point.
 */
using UnityEngine;

using UnityEngine.AI;

public class GoToPoint : MonoBehaviour
{
    public NavMeshAgent navmesh;
    public GameObject marker;
    public float distance = 50f;


    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit, distance))
            {
                navmesh.SetDestination(hit.point);
                marker.transform.position = hit.point;
            }
        }
    }
}
