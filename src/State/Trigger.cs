/*
 * Serializable saved state of one trigger: its name and state string.
 */
namespace StarTaker.State
{
  public class Trigger
  {
    public Trigger(){}

    public string Name {get; set;}
    public string State {get; set;}
  }
}
