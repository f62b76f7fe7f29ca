/*
 * A named layer of tiles; the constructor stores the given list itself, so later changes to it
 * show through Tiles.
 */
using System.Collections.Generic;
using ClipperLib;
using Newtonsoft.Json;
using StarTaker.Utility;
using TiledSharp;
using UnityEngine;

namespace StarTaker
{
    public class TileLayer
    {
        public TileLayer(string name, List<Tile> tiles)
        {
            Name = name;
            Tiles = tiles;
        }

        public string Name { get; private set; }
        public List<Tile> Tiles { get; private set; }
    }
}
