/*
 * Tracks which chairs are taken through a static instance set in Start. Seat i wraps chairs[i], so
 * a returned index also indexes chairs. AssignSeat claims the first free seat, or returns -1 when
 * none is free. UnAssignSeat releases a seat, and Guest also reads exitPositions and targetGuest
 * through the instance.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Seat
{
    public GameObject seatObject;
    public bool istaken;
}

public class SeatAllocator : MonoBehaviour
{

    public static SeatAllocator instance;
    public GameObject[] chairs;
    [SerializeField] private List<Seat> seats;
    public GameObject[] exitPositions;
    public Guest targetGuest;
    // Start is called before the first frame update
    void Start()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }


        // Seats are appended in chair order, keeping seat and chair indices aligned.
        for (int i = 0; i < chairs.Length; i++)
        {

            seats.Add(new Seat());
            seats[i].seatObject = chairs[i];
            seats[i].istaken = false;

        }
    }

    public int AssignSeat()
    {
      int seat_idx = -1;
      for (int i = 0; i < seats.Count; i++)
      {
        if (!seats[i].istaken)
        {
          seats[i].istaken = true;
          seat_idx = i;
          // Setting i to Count ends the loop after the first free seat is claimed.
          i = seats.Count;
        }
      }

      return seat_idx;
    }

    public void UnAssignSeat(int seat) {
      if (seat < 0) {
        return;
      }
      seats[seat].istaken = false;
    }

    /// <summary>
    /// Claims the first free seat like AssignSeat but returns its position, or null when every seat
    /// is taken.
    /// </summary>
    public Vector3? AssignSeatPosition() 
    {
        int seatIndex = -1;
        for (int i = 0; i < seats.Count; i++)
        {
            if (!seats[i].istaken)
            {
                seats[i].istaken = true;
                seatIndex = i;
                break;
            }
        }

        return seatIndex < 0 ? (Vector3?)null : seats[seatIndex].seatObject.transform.position;
    }
}
