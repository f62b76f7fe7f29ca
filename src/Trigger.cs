/*
 * Base for switch-like objects that keep an on/off state machine and raise TurnedOn or TurnedOff
 * when it changes. The machine must be built by Init, from the required "initial" property, or by
 * LoadFromState before Toggle or SaveToState is used; subclasses call Toggle to flip state, and
 * SaveToState records the object name and current state.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Stateless;
using StarTaker.State;
using StarTaker.Utility;
using UnityEngine;

namespace StarTaker
{
    public abstract class Trigger : MonoBehaviour
    {
        protected enum FsmState
        {
            On,
            Off
        }

        protected enum FsmTrigger
        {
            Toggle
        }

        protected StateMachine<FsmState, FsmTrigger> m_fsm;

        const string c_initialProperty = "initial";

        public event EventHandler TurnedOn;
        public event EventHandler TurnedOff;

        public void Init(Dictionary<string, string> properties)
        {
            if (!properties.ContainsKey(c_initialProperty))
            {
                throw new ArgumentException("Required property '{0}' was not specified.".FormatInvariant(c_initialProperty));
            }

            // Enum.Parse is case-sensitive here, so the value must read exactly "On" or "Off";
            // other names throw ArgumentException.
            var initial = (FsmState) Enum.Parse(typeof(FsmState), properties[c_initialProperty]);

            SetupStateMachine(initial);
        }

        public void LoadFromState(State.Trigger triggerState)
        {
            var state = (FsmState) Enum.Parse(typeof(FsmState), triggerState.State);

            SetupStateMachine(state);
        }

        public State.Trigger SaveToState()
        {
            return new State.Trigger
            {
                Name = name,
                State = m_fsm.State.ToString()
            };
        }

        public void TurnOn()
        {
            TurnedOn.Raise(this);
        }
        
        public void TurnOff()
        {
            TurnedOff.Raise(this);
        }

        /// <summary>
        /// Each state permits Toggle to the other, so firing it simply alternates On and Off.
        /// </summary>
        protected void Toggle()
        {
            m_fsm.Fire(FsmTrigger.Toggle);
        }

        void SetupStateMachine(FsmState initial)
        {
            // OnEntry actions run on transitions only, so building the machine in a state raises
            // no event for that initial state.
            m_fsm = new StateMachine<FsmState, FsmTrigger>(initial);

            m_fsm.Configure(FsmState.On)
                .OnEntry(() =>
                {
                    TurnOn();
                })
                .Permit(FsmTrigger.Toggle, FsmState.Off);

            m_fsm.Configure(FsmState.Off)
                .OnEntry(() =>
                {
                    TurnOff();
                })
                .Permit(FsmTrigger.Toggle, FsmState.On);
        }
    }
}
