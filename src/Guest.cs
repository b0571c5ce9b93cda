/*
 * A guest walks by NavMeshAgent and waits to be greeted after touching the player. It leaves for a
 * random exit on timeout or a wrong greeting. A correct greeting sends it to a chair, and after
 * leaveTimer it frees that seat and leaves. A Death trigger destroys it, and OnDestroy then
 * reports an ungreeted guest and closes an open greeting.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public class Guest : MonoBehaviour
{

  [HideInInspector]
  public List<FeatureInfo> modsInfo = new List<FeatureInfo>();
  public List<Sprite> modsSprites = new List<Sprite>();
  [HideInInspector]
  public bool seen;
  [HideInInspector]
  public bool greeted;
  /// <summary>
  /// Cleared on timeout or on either greeting result; while true, the Player trigger starts a
  /// greeting, and while false, the Death trigger destroys the guest.
  /// </summary>
  private bool waitingToBeGreeted = true;
  [HideInInspector]
  public float greetTimer = 3f;
  [HideInInspector]
  public float leaveTimer = 5f;

  public Sprite Body;
  public Sprite Suit;
  public Sprite Eyes;
  public Sprite Hair;

  private bool greeting;

  private Vector2 smoothDeltaPosition = Vector2.zero;
  private Vector2 velocity = Vector2.zero;
  public Animator anim;
  private GameState state;
  private NavMeshAgent agent;
  private bool timerOn;
  private float timer;
  /// <summary>
  /// -1 means no seat, which UnAssignSeat ignores.
  /// </summary>
  private int seatIndex = -1;
  private bool walking;

  public List<string> CorrectGreetings() {
    return this.modsInfo.Select(x => x.greeting).ToList();
  }

  public void Awake() {
    state = GameObject.Find("GameState").GetComponent<GameState>();
  }

  void Start() {
    greetTimer = state.greetTime;
    leaveTimer = state.leaveTime;
    agent = GetComponent<NavMeshAgent>();
    timerOn = true;
    // Starting at -2 adds two seconds before the greet timeout. With greetTimer 5, the bar's x
    // scale starts at 1-(-2/5) = 1.4 and shrinks to 0.
    timer = -2f;
    anim.SetBool("walking", true);
    walking = true;
  }

  // Update is called once per frame
  void Update() {
    if (timerOn) {
      timer += Time.deltaTime;
      // The first branch is the greet timeout. After a correct greeting, the timer restarts at 0
      // with waitingToBeGreeted false, so only the leaveTimer branch can fire.
      if (timer > greetTimer && waitingToBeGreeted) {
        Debug.Log("Took too long, guest leaving");
        Vector3 newpoint = SeatAllocator.instance.exitPositions[
          Random.Range(0, SeatAllocator.instance.exitPositions.Length)
        ].transform.position;
        GoToPoint(newpoint);
        timerOn = false;
        waitingToBeGreeted = false;
        timer = 0.0f;
      }
      else if (timer > leaveTimer) {
        SeatAllocator.instance.UnAssignSeat(seatIndex);
        Vector3 newpoint = SeatAllocator.instance.exitPositions[
          Random.Range(0, SeatAllocator.instance.exitPositions.Length)
        ].transform.position;
        GoToPoint(newpoint);
        timerOn = false;
        timer = 0.0f;
      }
    }

    if (timerOn && timer < greetTimer && waitingToBeGreeted) {
      // The first child's x scale works as the greeting countdown bar.
      Transform t = transform.GetChild(0);
      t.localScale = new Vector3(
        Mathf.Max(0f, 1 - (timer / greetTimer)),
        t.localScale.y,
        t.localScale.z
      );
    } else {
      Transform t = transform.GetChild(0);
      t.localScale = new Vector3(0f, t.localScale.y, t.localScale.z);
    }

    // Stops the walk animation once the guest is within stoppingDistance plus 0.08.
    if (walking && agent.remainingDistance <= agent.stoppingDistance + 0.08) {
      anim.SetBool("walking", false);
    }

    if (state.currentCharacter == this) {
      state.Portrait.transform.position = Camera.main.WorldToScreenPoint(transform.position);
    }
  }

  private void NavigationAnimation() {
    Vector3 worldDeltaPosition = agent.nextPosition - transform.position;
    float dx = Vector3.Dot(transform.right, worldDeltaPosition);
    float dy = Vector3.Dot(transform.forward, worldDeltaPosition);
    Vector2 deltaPosition = new Vector2(dx, dy);

    float smooth = Mathf.Min(1.0f, Time.deltaTime / 0.15f);
    smoothDeltaPosition = Vector2.Lerp(smoothDeltaPosition, deltaPosition, smooth);

    if (Time.deltaTime > 1e-5f) {
      velocity = smoothDeltaPosition / Time.deltaTime;
    }
    bool shouldMove = velocity.magnitude > 0.5f && agent.remainingDistance > agent.radius;

    anim.SetBool("walking", shouldMove);
  }

  public void SetAgentDestination(Vector3 destination) {
    agent.SetDestination(destination);
    walking = true;
  }

  void OnTriggerEnter(Collider other) {
    Debug.Log("Collided");
    // Touching the player resets the timer, so the greet countdown restarts from 0.
    if (waitingToBeGreeted && other.tag == "Player") {
      timer = 0.0f;
      timerOn = true;
      state.BeginNewGreeting(this);
      SeatAllocator.instance.targetGuest = this;
    } else if (!waitingToBeGreeted && other.tag == "Death") {
      Death();
    }
  }

  public void GreetedCorrectly() {
    // If every seat is taken, seatIndex stays -1 and the guest stays put; it still leaves after
    // leaveTimer.
    seatIndex = SeatAllocator.instance.AssignSeat();
    if (seatIndex >= 0) GoToPoint(SeatAllocator.instance.chairs[seatIndex].transform.position);
    timerOn = true;
    timer = 0.0f;
    waitingToBeGreeted = false;
  }

  public void GreetedIncorrectly()
  {
    Debug.Log("Wrong Greeting guest is leaving");
    Vector3 newpoint = SeatAllocator.instance.exitPositions[
      Random.Range(0, SeatAllocator.instance.exitPositions.Length)
    ].transform.position;
    GoToPoint(newpoint);
    timerOn = false;
    waitingToBeGreeted = false;
    timer = 0.0f;
  }

  /// <summary>
  /// A guest destroyed while shown in the portrait also ends the open greeting.
  /// </summary>
  public void OnDestroy() {
    if (!greeted) {
      state.GuestLeftWithoutGreet();
    }
    if (state.currentCharacter == this) {
      state.EndGreeting();
    }
  }

  public void GoToPoint(Vector3 position) {
    agent.SetDestination(position);
    anim.SetBool("walking", true);
    walking = true;
  }

  public void Death() {
    Debug.Log(gameObject.name + " Just died");
    Destroy(gameObject);
  }
}
