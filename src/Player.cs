/*
 * Holds the player's movement tuning copied from configuration and a Stateless state machine
 * driven by assignments to Movement. Transitions raise the move events, and the walk and jump
 * flags make sure each start event is paired with its end event. Update polls the physics system's
 * floor check each frame to clear the starting-jump phase, to begin walking once a moving player
 * touches ground, or to end a jump on landing. JumpStarted is the event the physics system
 * subscribes to so it can apply the jump force on its next update.
 */
using System;

using Stateless;

using StarTaker.Configuration;
using StarTaker.Utility;

namespace StarTaker
{
    public class Player
    {
        public const string NAME = "Player"; ///< Globally unique identifier for the player.

        public enum PlayerMovement
        {
            None = 0,
            Left,
            Right,
            ClimbUp,
            ClimbDown,
        }

        public enum PlayerState
        {
            Idle = 0,
            MovingLeft,
            MovingRight,
            ClimbingLadder,
        }

        public event EventHandler MoveStarted;
        public event EventHandler MoveEnded;
        public event EventHandler JumpStarted;
        public event EventHandler JumpEnded;
        public event EventHandler WalkStarted;
        public event EventHandler WalkEnded;

        private StateMachine<PlayerState, PlayerMovement> m_fsm;
        private PlayerMovement m_movement;

        private bool m_isStartingJump;
        private bool m_isJumping; // when in mid-air
        private bool m_isWalking;

        public PlayerMovement Movement
        {
            get
            {
                return m_movement;
            }
            set
            {
                if (m_movement != value)
                {
                    // Fire runs before m_movement is stored, so entry actions still read the
                    // previous Movement value. Every trigger is either permitted or ignored in
                    // every state below, so Fire has no unhandled case. Assigning the value
                    // already held fires nothing.
                    m_fsm.Fire(value);
                    m_movement = value;
                }
            }
        }

        public PlayerState State
        {
            get
            {
                return m_fsm.State;
            }
        }

        public string AnimationFile { get; private set; }
        public float JumpForce { get; private set; }
        public float MaxSpeed { get; private set; }
        public float MoveForce { get; private set; }
        public float ClimbSpeed { get; private set; }
        public bool ClimbingLadder { get; set; } ///< Whether or not the player is climbing a ladder

        public Player(Configuration.Player config)
        {
            AnimationFile = config.AnimationFile;
            JumpForce = config.JumpForce;
            MaxSpeed = config.MaxSpeed;
            MoveForce = config.MoveForce;
            ClimbSpeed = config.ClimbSpeed;

            m_fsm = new StateMachine<PlayerState, PlayerMovement>(PlayerState.Idle);

            // Idle's entry action raises MoveEnded and ends any walk, so moving, then climbing,
            // then stopping all end in the same way.
            m_fsm.Configure(PlayerState.Idle)
                .Ignore(PlayerMovement.None)
                .OnEntry(() => OnMoveEnded()) ///< Stop walking if not already idle
                .Permit(PlayerMovement.Left, PlayerState.MovingLeft)
                .Permit(PlayerMovement.Right, PlayerState.MovingRight)
                .Permit(PlayerMovement.ClimbUp, PlayerState.ClimbingLadder)
                .Permit(PlayerMovement.ClimbDown, PlayerState.ClimbingLadder);

            m_fsm.Configure(PlayerState.MovingLeft)
                .Ignore(PlayerMovement.Left)
                .OnEntry(() => OnMoveStarted())
                .Permit(PlayerMovement.Right, PlayerState.MovingRight)
                .Permit(PlayerMovement.None, PlayerState.Idle)
                .Permit(PlayerMovement.ClimbUp, PlayerState.ClimbingLadder)
                .Permit(PlayerMovement.ClimbDown, PlayerState.ClimbingLadder);

            m_fsm.Configure(PlayerState.MovingRight)
                .Ignore(PlayerMovement.Right)
                .OnEntry(() => OnMoveStarted())
                .Permit(PlayerMovement.Left, PlayerState.MovingLeft)
                .Permit(PlayerMovement.None, PlayerState.Idle)
                .Permit(PlayerMovement.ClimbUp, PlayerState.ClimbingLadder)
                .Permit(PlayerMovement.ClimbDown, PlayerState.ClimbingLadder);

            // When leaving the ladder, switch to the requested movement state
            m_fsm.Configure(PlayerState.ClimbingLadder)
                .Ignore(PlayerMovement.ClimbUp)
                .Ignore(PlayerMovement.ClimbDown)
                .OnEntry(() => OnMoveStarted())
                .Permit(PlayerMovement.None, PlayerState.Idle)
                .Permit(PlayerMovement.Right, PlayerState.MovingRight)
                .Permit(PlayerMovement.Left, PlayerState.MovingLeft);
        }

        /// <summary>
        ///     Commit to a jump action.
        /// </summary>
        public void Jump()
        {
            StartJump();
        }

        public void Update()
        {
            var isOnFloor = Game.Instance.Physics.PlayerIsOnFloor();
            // m_isStartingJump stays set until the first frame where the floor check fails,
            // meaning the player has left the ground. Without this, the landing check below would
            // end the jump on the frames right after Jump while the player is still touching the
            // floor.
            if (m_isStartingJump && !isOnFloor)
            {
                m_isStartingJump = false;
            }

            if (!m_isStartingJump)
            {
                // A player moving left or right who is on the floor with no walk running starts
                // walking. StartWalk also ends any jump, so landing while moving raises JumpEnded
                // and then WalkStarted.
                if (State == PlayerState.MovingLeft || State == PlayerState.MovingRight)
                {
                    if (!m_isWalking && isOnFloor)
                    {
                        StartWalk();
                    }
                }
                else if (m_isJumping && isOnFloor)
                {
                    // Landing while idle or climbing ends the jump without starting a walk.
                    EndJump();
                }
            }
        }

        private void OnMoveStarted()
        {
            MoveStarted.Raise(this);
            // Walking starts on entry only if the player is already grounded. Otherwise Update
            // starts it after the player lands.
            if (Game.Instance.Physics.PlayerIsOnFloor())
            {
                StartWalk();
            }
        }

        private void OnMoveEnded()
        {
            MoveEnded.Raise(this);
            if (m_isWalking)
            {
                EndWalk();
            }
        }

        private void StartJump()
        {
            // Ending the walk first means WalkEnded is raised before JumpStarted, so a walk and a
            // jump are never both active.
            if (m_isWalking)
            {
                EndWalk();
            }

            JumpStarted.Raise(this);
            m_isJumping = true;
            m_isStartingJump = true;
        }

        private void EndJump()
        {
            m_isJumping = false;
            JumpEnded.Raise(this);
        }

        private void StartWalk()
        {
            if (m_isJumping)
            {
                EndJump();
            }

            WalkStarted.Raise(this);
            m_isWalking = true;
        }

        private void EndWalk()
        {
            m_isWalking = false;
            WalkEnded.Raise(this);
        }
    }
}
