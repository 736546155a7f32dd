/// <summary>
/// Holds a single helper that returns the given integer unchanged.
/// </summary>
class Module {
  public static int Identity(int value) {
    return value;
  }
}
