/*
 * Spawns guests when number keys are released: key 1 spawns one guest, and keys 2 and 3 spawn two
 * or three guests at a single randomly chosen entrance. Each guest is created at the entrance's
 * position, given a NavMesh destination at one of that entrance's child transforms, and placed
 * under spawnParent. Because the key checks use else-if, only one key release is handled per
 * frame.
 */
using UnityEngine;

public class SpawnTest : MonoBehaviour
{
    public GameObject spawnParent;

    public GameObject guestPrefab;

    /// <summary>
    /// Each entry must have at least one child, since the destination is always taken with
    /// GetChild.
    /// </summary>
    public GameObject[] spawnPoints;

    /// <summary>
    /// Holds only the agent of the most recently spawned guest and is overwritten on every spawn.
    /// </summary>
    private UnityEngine.AI.NavMeshAgent guestAgent;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.GetKeyUp(KeyCode.Alpha1))
        {
            SpawnAndMoveGuest();
        }
        else if(Input.GetKeyUp(KeyCode.Alpha2))
        {
            SpawnAndMoveGuest(2);
        }
        else if(Input.GetKeyUp(KeyCode.Alpha3))
        {
            SpawnAndMoveGuest(3);
        }
    }

    // spawns in a guest then tells it to move to a random spot
    public void SpawnAndMoveGuest(int numberOfGuests)
    {
        // The integer Random.Range excludes its upper bound, so three spawn points give 0, 1 or 2,
        // and every guest in this call shares that entrance.
        int parentIndex = Random.Range(0, spawnPoints.Length);

        for (int i = 0; i < numberOfGuests; i++)
        {
            // A child is drawn separately for each guest, so two guests from one call can get the
            // same destination.
            int childIndex = Random.Range(0, spawnPoints[parentIndex].transform.childCount);

            SpawnGuest(spawnPoints[parentIndex].transform.position,
                spawnPoints[parentIndex].transform.GetChild(childIndex).transform.position);

        }

    }

    // spawns in a guest then tells it to move to a random spot
    public void SpawnAndMoveGuest()
    {
        int parentIndex = Random.Range(0, spawnPoints.Length);

        int childIndex = Random.Range(0, spawnPoints[parentIndex].transform.childCount);        

        SpawnGuest(spawnPoints[parentIndex].transform.position, 
            spawnPoints[parentIndex].transform.GetChild(childIndex).transform.position);
        
    }

    private void SpawnGuest(Vector3 startPos, Vector3 endPos)
    {
        GameObject newGuest = Instantiate(guestPrefab, startPos, Quaternion.identity);
        guestAgent = newGuest.GetComponent<UnityEngine.AI.NavMeshAgent>();
        // The agent gets its destination before it is reparented, and reparenting does not change
        // that target.
        guestAgent.SetDestination(endPos);
        guestAgent.transform.parent = spawnParent.transform;
    }

    private void SpawnGuests()
    {
    }
}
