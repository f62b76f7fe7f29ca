/*
 * Shows or hides its object's sprite and box collider in response to a linked trigger, tracking On
 * and Off with a Stateless state machine. AddComponent checks the object and the initial property,
 * subscribes to the trigger and applies the starting state. SaveToState and LoadFromState
 * round-trip that state by object name.
 */
using System;
using System.Collections.Generic;
using StarTaker.Utility;
using Stateless;
using UnityEngine;

namespace StarTaker
{
  public class OnOffTarget : MonoBehaviour {
    private enum FsmState { On, Off }
    private enum FsmTrigger { On, Off }

    public OnOffTarget(){}

    public Trigger Trigger {get; set;}
    public Dictionary<string, string> Properties {get; set;}

    /// <summary>
    /// Returns null and adds nothing when the initial property, SpriteRenderer or BoxCollider2D is
    /// missing. The initial value must match On or Off exactly, because this Enum.Parse is
    /// case-sensitive and throws otherwise.
    /// </summary>
    public static OnOffTarget AddComponent(GameObject gameObject, Trigger trigger, Dictionary<string, string> properties)
    {
      if (!properties.ContainsKey(c_initialProperty))
      {
        Debug.LogError("Required property '{0}' was not specified.".FormatInvariant(c_initialProperty));
        return null;
      }

      if (gameObject.GetComponent<SpriteRenderer>() == null)
      {
        Debug.LogError("Target must be created as a tile object with a valid sprite.");
        return null;
      }

      if (gameObject.GetComponent<BoxCollider2D>() == null)
      {
        Debug.LogError("Target must be created as a tile object with a valid collision box.");
        return null;
      }

      OnOffTarget target = gameObject.AddComponent<OnOffTarget>();
      target.Trigger = trigger;
      target.Properties = properties;

      // Both events reach the same handler, so any trigger event flips the state. Two TurnedOn
      // events in a row switch the target on and then off again.
      target.Trigger.TurnedOn += target.OnTriggerToggled;
      target.Trigger.TurnedOff += target.OnTriggerToggled;

      var initial = (FsmState)Enum.Parse(typeof(FsmState), target.Properties[c_initialProperty]);
      target.SetupStateMachine(initial);

      return target;
    }

    /// <summary>
    /// Rebuilds the state machine from the saved string and reapplies the visuals. The trigger
    /// subscription made in AddComponent stays in place.
    /// </summary>
    public void LoadFromState(State.Target targetState)
    {
      var initial = (FsmState)Enum.Parse(typeof(FsmState), targetState.State);
      SetupStateMachine(initial);
    }

    public State.Target SaveToState()
    {
      return new State.Target()
      {
        Name = name,
        State = mFsm.State.ToString(),
      };
    }

    public void OnTriggerToggled(object sender, EventArgs args)
    {
      if (mFsm.State == FsmState.Off)
      {
        mFsm.Fire(FsmTrigger.On);
        TurnOn();
      }
      else
      {
        mFsm.Fire(FsmTrigger.Off);
        TurnOff();
      }
    }

    protected virtual void TurnOn()
    {
      gameObject.GetComponent<SpriteRenderer>().enabled = true;
      gameObject.GetComponent<BoxCollider2D>().enabled = true;
    }

    protected virtual void TurnOff()
    {
      gameObject.GetComponent<SpriteRenderer>().enabled = false;
      gameObject.GetComponent<BoxCollider2D>().enabled = false;
    }
    
    private void SetupStateMachine(FsmState initial)
    {
      mFsm = new StateMachine<FsmState, FsmTrigger>(initial);
      mFsm.Configure(FsmState.On).Permit(FsmTrigger.Off, FsmState.Off);
      mFsm.Configure(FsmState.Off).Permit(FsmTrigger.On, FsmState.On);

      if (mFsm.State == FsmState.On)
        TurnOn();
      else
        TurnOff();
    }

    private StateMachine<FsmState, FsmTrigger> mFsm;

    private const string c_initialProperty = "initial";
  }
}
