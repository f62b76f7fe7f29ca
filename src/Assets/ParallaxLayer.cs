/*
 * Holds one parallax image layer read from the map: name, sprite, offsets and speed.
 * AddAsComponent copies what ParallaxSystem needs onto a real component.
 */
using UnityEngine;

namespace StarTaker {
  
  public class ParallaxLayer : MonoBehaviour {
    public ParallaxLayer(string name, Sprite sprite, float offsetX, float offsetY, float parallaxSpeed) {
      Name = name;
      Sprite = sprite;
      OffsetX = offsetX;
      OffsetY = offsetY;
      OriginalPosition = new Vector2(offsetX, offsetY);
      ParallaxSpeed = parallaxSpeed;
    }

    public string Name { get; private set; }
    public Sprite Sprite { get; private set; }
    public float OffsetX { get; private set; }
    public float OffsetY { get; private set; }
    public Vector2 OriginalPosition { get; private set; }
    public float ParallaxSpeed { get; private set; }
    
    /// <summary>
    /// Only OriginalPosition and ParallaxSpeed are copied to the new component; name, sprite and
    /// offsets stay on this instance.
    /// </summary>
    public ParallaxLayer AddAsComponent(GameObject go) {
      ParallaxLayer parallaxLayer = go.AddComponent<ParallaxLayer>();
      parallaxLayer.OriginalPosition = this.OriginalPosition;
      parallaxLayer.ParallaxSpeed = ParallaxSpeed;
      return parallaxLayer;
    }
  }
}
