using UnityEngine;

// Spawns a group of guests every spawnDelay seconds: one guest while the player fails, up to
// three while the player does well.
public class CharacterSpawner : MonoBehaviour {
  public float spawnDelay = 10f;

  private GameState state;
  private SpawnTest spawnTester;

  void Start() {
    state = FindObjectOfType<GameState>();
    spawnTester = FindObjectOfType<SpawnTest>();
    SpawnAndReset();
  }

  public void SpawnAndReset() {
    spawnTester.SpawnAndMoveGuest(1 + Mathf.RoundToInt(state.PerformanceScore() * 2));
    Invoke("SpawnAndReset", spawnDelay);
  }
}
