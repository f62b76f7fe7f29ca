/*
 * Drives the player's sprite animation from movement events. Setup attaches an animations manager
 * to the player's game object, starts the idle loop, and subscribes to the player's move-start and
 * move-end events, which switch the loop to run and back to idle. Setup must run before any move
 * event can fire.
 */
using System;
using UnityEngine;

namespace StarTaker
{
	public class AnimationSystem
	{
		private AnimationSystem()
		{
		}

		public static AnimationSystem Create(Configuration.Animation config)
		{
			return new AnimationSystem();
		}

		public void Setup(Player player, GameObject gameObject)
		{
			m_playerAnimationsManager = AnimationsManager.AddAnimationsManager(gameObject, player.AnimationFile, Game.Instance.Scene.GetPlayerSortingLayer(), 0);
			m_playerAnimationsManager.AnimateLoop(c_playerIdleAnimation);

			player.MoveStarted += OnPlayerMoveStarted;
			player.MoveEnded += OnPlayerMoveEnded;
		}

		private void OnPlayerMoveEnded(object sender, EventArgs e)
		{
			m_playerAnimationsManager.AnimateLoop(c_playerIdleAnimation);
		}

		private void OnPlayerMoveStarted(object sender, EventArgs e)
		{
			m_playerAnimationsManager.AnimateLoop(c_playerRunAnimation);
		}

		private AnimationsManager m_playerAnimationsManager;

		private const string c_playerIdleAnimation = "Idle";
		private const string c_playerRunAnimation = "Run";
	}
}
