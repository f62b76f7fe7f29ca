/*
 * Serializable saved state of one level's targets and triggers.
 */
using System.Collections.Generic;

namespace StarTaker.State
{
  public class Level
  {
    public Level(){}

    public List<Target> Targets {get; set;}
    public List<Trigger> Triggers {get; set;}
  }
}
