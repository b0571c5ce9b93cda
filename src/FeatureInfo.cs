// A feature that a guest can wear, and the greeting that fits it.
[System.Serializable]
public class FeatureInfo {
  public string greeting;
  public int mod_category;
}
