/*
 * Click-to-move player: a click on the given layers sets the NavMeshAgent destination and moves
 * the marker there. Because the agent does not move the transform, OnAnimatorMove copies
 * agent.nextPosition each animator step. The walk animation follows a smoothed local velocity.
 */
using UnityEngine;
using UnityEngine.AI;

public class Player : MonoBehaviour
{
    public GameObject marker;

    private BoxCollider collider;
    private Rigidbody rb;
    public LayerMask layer;
    private Animator anim;
    private NavMeshAgent agent;
    public float distance = 50f;

    private Vector2 smoothDeltaPosition = Vector2.zero;
    private Vector2 velocity = Vector2.zero;

    // Start is called before the first frame update
    void Start()
    {
        collider = GetComponent<BoxCollider>();
        anim = GetComponent<Animator>();
        agent = GetComponent<NavMeshAgent>();
        // The agent keeps simulating but leaves the transform alone, so the position changes only
        // in OnAnimatorMove.
        agent.updatePosition = false;
    }

    // Update is called once per frame
    public bool canMove = true;
    void Update()
    {
        // Clicks are ignored while canMove is false.
        if (Input.GetMouseButtonDown(0) && canMove)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit, distance, layer))
            {
                agent.SetDestination(hit.point);
                marker.transform.position = hit.point;
                anim.SetBool("walking", true);
            }
        }

        NavigationAnimation();
    }

    /// <summary>
    /// Projects the agent's next step onto the local right and forward axes and filters it with
    /// factor deltaTime/0.15, capped at 1; at 60 fps that is about 0.11 per frame. The player walks
    /// while the speed is above 0.5 and it is farther than the agent radius from the goal.
    /// </summary>
    private void NavigationAnimation()
    {
        Vector3 worldDeltaPosition = agent.nextPosition - transform.position;

        float dx = Vector3.Dot(transform.right, worldDeltaPosition);
        float dy = Vector3.Dot(transform.forward, worldDeltaPosition);
        Vector2 deltaPosition = new Vector2(dx, dy);

        float smooth = Mathf.Min(1.0f, Time.deltaTime / 0.15f);
        smoothDeltaPosition = Vector2.Lerp(smoothDeltaPosition, deltaPosition, smooth);

        if (Time.deltaTime > 1e-5f) velocity = smoothDeltaPosition / Time.deltaTime;

        bool shouldMove = velocity.magnitude > 0.5f && agent.remainingDistance > agent.radius;

        anim.SetBool("walking", shouldMove);
    }
    void OnAnimatorMove()
    {
        transform.position = agent.nextPosition;
    }

    public void DisableCollisions()
    {
        collider.enabled = false;
    }

    public void EnableCollisions()
    {
        collider.enabled = true;
    }
}
