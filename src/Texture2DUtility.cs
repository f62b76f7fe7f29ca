/*
 * Loads an image file into an uncompressed RGBA32, linear, point-filtered texture without mipmaps,
 * returning null and logging the error if reading or decoding throws.
 */
using System;
using System.IO;
using UnityEngine;

namespace StarTaker.Utility
{
    public static class Texture2DUtility
    {
        public static Texture2D LoadTexture(string imagePath)
        {
            var texture = new Texture2D(0, 0);
            try
            {
                var imageFileInBytes = File.ReadAllBytes(imagePath);
                texture.LoadImage(imageFileInBytes);

                // The first decode only learns the image size; the sized texture is then built
                // with the wanted format and the image decoded again.
                var sizeTexture = texture;
                texture = new Texture2D(sizeTexture.width, sizeTexture.height, TextureFormat.RGBA32, false, true);
                UnityEngine.Object.Destroy(sizeTexture);
                texture.filterMode = FilterMode.Point;

                texture.LoadImage(imageFileInBytes);

                return texture;
            }
            catch (Exception e)
            {
                Debug.LogError(
                    "Failed to load texture from image '{0}' with error '{1}'.".FormatInvariant(imagePath, e.Message));
                return null;
            }
        }
    }
}
