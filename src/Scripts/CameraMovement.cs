/*
 * Keeps the main camera centred on a followed transform. Initialize must run first to attach the
 * component to the main camera; after that, each LateUpdate copies the target's x and y, keeps z
 * at -10, and raises CameraMoved.
 */
using System;
using UnityEngine;
using StarTaker.Utility;

namespace StarTaker
{
	public class CameraMovement : MonoBehaviour
	{
		private CameraMovement()
		{
		}

		public event EventHandler CameraMoved;

		public static CameraMovement Instance
		{
			get
			{
				return m_instance;
			}
		}

		public static void Initialize()
		{
			m_instance = Camera.main.gameObject.AddComponent<CameraMovement>();
		}

		public static void Follow(Transform follow)
		{
			m_instance.m_follow = follow;
		}

		public static Vector2 Position()
		{
			return m_instance.transform.position;
		}

		/// <summary>
		/// LateUpdate runs after every behaviour's Update, so the target's position for this frame
		/// is already final.
		/// </summary>
		private void LateUpdate()
		{
			if (m_follow != null)
			{
				var position = m_follow.transform.position;
				this.transform.position = new Vector3(position.x, position.y, -10);
				CameraMoved.Raise(this);
			}
		}

		private Transform m_follow = null;

		private static CameraMovement m_instance = null;
	}
}
