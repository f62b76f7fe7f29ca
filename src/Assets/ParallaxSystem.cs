/*
 * Shifts parallax layer objects as the camera moves. Setup stores the map size and scene and
 * subscribes to CameraMoved, and each event places every layer at its original position minus its
 * distance from the map centre, scaled by the layer's speed and 0.01.
 */
using System;

using UnityEngine;

namespace StarTaker {
  public class ParallaxSystem {
    private int m_mapWidth;
    private int m_mapHeight;
    private Scene m_scene;

    private ParallaxSystem() { }

    public static ParallaxSystem Create() {
      return new ParallaxSystem();
    }

    public void Setup(Scene scene) {
      m_mapWidth = scene.Map.Width;
      m_mapHeight = scene.Map.Height;
      m_scene = scene;

      // Each call adds another subscription, so repeated Setup calls would run the handler more
      // than once per move.
      CameraMovement.Instance.CameraMoved += OnCameraMoved;
    }

    private void OnCameraMoved(object sender, EventArgs e) {
      // The halving is integer division, so a width of 25 gives a centre of 12.
      float distanceX = (m_mapWidth / 2) - CameraMovement.Position().x;
      float distanceY = (m_mapHeight / 2) - CameraMovement.Position().y;

      foreach(GameObject go in m_scene.ParallaxLayers) {
        ParallaxLayer layer = go.GetComponent<ParallaxLayer>();

        // For example, centre x 20, camera x 30 and speed 50 give offset -10 * 50 * 0.01 = -5, so
        // the layer sits 5 units right of its original x.
        float offsetX = distanceX * layer.ParallaxSpeed * 0.01f;
        float offsetY = distanceY * layer.ParallaxSpeed * 0.01f;

        Vector2 newPosition = new Vector2(layer.OriginalPosition.x - offsetX, layer.OriginalPosition.y - offsetY);
        go.transform.position = newPosition;
      }
    }
  }
}
