/*
 * Serializable saved state of one on/off target, keyed by object name.
 */
namespace StarTaker.State
{
  public class Target
  {
    public Target(){}

    public string Name {get; set;}
    public string State {get; set;}
  }
}
