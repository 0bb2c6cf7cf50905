/// <summary>
/// Returns its integer argument unchanged through the static Identity method.
/// </summary>
class Module
{
  public static int Identity(int value){
    return value;
  }
}
