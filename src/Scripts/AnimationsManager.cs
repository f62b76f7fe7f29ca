/*
 * Loads named sprite animations from a map file under the Animations folder and plays them in a
 * loop. AddAnimationsManager fills the name-to-frames dictionary, skipping entries without frames,
 * then attaches a TiledAnimator to the game object. AnimateLoop later looks up a name and hands
 * its frame list to that animator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using StarTaker.Utility;

namespace StarTaker
{
	public class AnimationFrame
	{
		public AnimationFrame(Sprite sprite, int duration)
		{
			Sprite = sprite;
			Duration = duration;
		}

		public Sprite Sprite { get; private set; }
		public int Duration { get; private set; }
	}

	public class AnimationsManager
	{
		public AnimationsManager()
		{
			Animations = new Dictionary<string, List<AnimationFrame>>();
		}

		public Dictionary<string, List<AnimationFrame>> Animations { get; private set; }
		public TiledAnimator Animator { get; private set; }

		private const string c_animationsFolder = "Animations";

		public static AnimationsManager AddAnimationsManager(GameObject gameObject, string animationMapFile, string sortingLayer, int sortingIndex)
		{
			var result = new AnimationsManager();

			var animationMap = Map.Load(Path.Combine(c_animationsFolder, animationMapFile));
			foreach (var animationObject in animationMap.Animations)
			{
				if (animationObject.AnimationFrames == null || animationObject.AnimationFrames.Count == 0)
				{
					Debug.LogWarning("Animation object '{0}' has no animation frames. Skipping.".FormatInvariant(animationObject.Name));
					continue;
				}
				// Dictionary.Add throws ArgumentException if two animation objects in the map
				// share a name.
				result.Animations.Add(animationObject.Name, animationObject.AnimationFrames);
			}

			result.Animator = TiledAnimator.AddTileAnimator(gameObject, null, sortingLayer, sortingIndex);
			return result;
		}

		public void AnimateLoop(string name)
		{
			List<AnimationFrame> animationFrames;
			// An unknown name throws instead of leaving the current loop running; names skipped at
			// load for having no frames end up here too.
			if (!Animations.TryGetValue(name, out animationFrames) || animationFrames == null)
			{
				throw new ArgumentException("Animation '{0}' not found in list of animations".FormatInvariant(name));
			}
			Animator.LoopAnimation(animationFrames);
		}
	}
}
