class Module
{
  /// <summary>
  /// Returns its argument unchanged.
  /// </summary>
  public static int t(int i){
    return i;
  }
}
