/*
 * Cycles a sprite renderer through a list of animation frames, each shown for its duration in
 * milliseconds of real time. AddTileAnimator configures the component before Awake runs, Awake
 * prepares the renderer and starts the loop, and LoopAnimation swaps in a new frame list by
 * restarting the coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace StarTaker
{
    public class TiledAnimator : MonoBehaviour
    {
        public List<AnimationFrame> Frames { get; private set; }

        SpriteRenderer m_spriteRenderer;
        Coroutine m_startCoroutine;
        string m_sortingLayer;
        int m_sortingIndex;

        public static TiledAnimator AddTileAnimator(GameObject addTo, List<AnimationFrame> frames, string sortingLayer, int sortingIndex)
        {
            // Deactivating first delays Awake until the frames and sorting values below are set,
            // since AddComponent on an active object runs Awake at once.
            addTo.SetActive(false);

            var tileAnimator = addTo.AddComponent<TiledAnimator>();
            tileAnimator.Frames = frames;
            tileAnimator.m_sortingLayer = sortingLayer;
            tileAnimator.m_sortingIndex = sortingIndex;

            addTo.SetActive(true);

            return tileAnimator;
        }

        void Awake()
        {
            m_spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
            if (m_spriteRenderer == null)
            {
                m_spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
            }

            m_spriteRenderer.sortingLayerName = m_sortingLayer;
            m_spriteRenderer.sortingOrder = m_sortingIndex;

            if (Frames != null && Frames.Count > 0)
            {
                // We want a smooth transition from what was just unloaded and what is being loaded, so initially start off
                // with the first sprite in the frame list as opposed to waiting until Loop() has executed
                m_spriteRenderer.sprite = Frames[0].Sprite;

                m_startCoroutine = StartCoroutine(Loop());
            }
        }

        public void LoopAnimation(List<AnimationFrame> frames)
        {
            // Stopping the old coroutine keeps two loops from writing sprites at the same time.
            if (m_startCoroutine != null)
            {
                StopCoroutine(m_startCoroutine);
            }

            Frames = frames;

            m_startCoroutine = StartCoroutine(Loop());
        }

        IEnumerator Loop()
        {
            // The outer loop repeats the frames indefinitely; an empty list ends the coroutine.
            while (Frames.Count > 0)
            {
                for (int i = 0; i < Frames.Count; ++i)
                {
                    m_spriteRenderer.sprite = Frames[i].Sprite;

                    // Durations are milliseconds: a frame of 250 waits 0.25 seconds, unaffected by
                    // the time scale.
                    yield return new WaitForSecondsRealtime(Frames[i].Duration / 1000f);
                }
            }
        }
    }
}
