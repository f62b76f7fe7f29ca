// Replacement for the TiledSharp TMX reader (not served by NuGet here): reads what StarTaker's Map reads from a Tiled
// map: embedded tilesets with their tiles' properties, collision groups and animations, CSV tile layers, image layers
// and object groups (basic, tile and polygon objects). Image paths are resolved against the map's folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TiledSharp
{
    public enum OrientationType
    {
        Orthogonal,
        Isometric,
        Staggered,
        Hexagonal
    }

    public enum TmxObjectType
    {
        Basic,
        Polygon,
        Polyline,
        Ellipse,
        Point
    }

    public class PropertyDict : Dictionary<string, string>
    {
        public PropertyDict(XElement properties)
        {
            foreach (var property in properties?.Elements("property") ?? Enumerable.Empty<XElement>())
            {
                this[(string)property.Attribute("name")] = (string)property.Attribute("value") ?? property.Value;
            }
        }
    }

    public class TmxMap
    {
        public TmxMap(string filename)
        {
            var map = XDocument.Load(filename).Root;
            var folder = Path.GetDirectoryName(Path.GetFullPath(filename));
            Version = (string)map.Attribute("version");
            Orientation = Enum.Parse<OrientationType>((string)map.Attribute("orientation"), true);
            Width = (int)map.Attribute("width");
            Height = (int)map.Attribute("height");
            TileWidth = (int)map.Attribute("tilewidth");
            TileHeight = (int)map.Attribute("tileheight");
            Properties = new PropertyDict(map.Element("properties"));
            Tilesets = map.Elements("tileset").Select(tileset => new TmxTileset(tileset, folder)).ToList();
            Layers = map.Elements("layer").Select(layer => new TmxLayer(layer)).ToList();
            ImageLayers = map.Elements("imagelayer").Select(layer => new TmxImageLayer(layer, folder)).ToList();
            ObjectGroups = map.Elements("objectgroup").Select(group => new TmxObjectGroup(group)).ToList();
        }

        public string Version { get; }
        public OrientationType Orientation { get; }
        public int Width { get; }
        public int Height { get; }
        public int TileWidth { get; }
        public int TileHeight { get; }
        public PropertyDict Properties { get; }
        public List<TmxTileset> Tilesets { get; }
        public List<TmxLayer> Layers { get; }
        public List<TmxImageLayer> ImageLayers { get; }
        public List<TmxObjectGroup> ObjectGroups { get; }
    }

    public class TmxImage
    {
        public TmxImage(XElement image, string folder)
        {
            Source = Path.Combine(folder, (string)image.Attribute("source"));
            Width = (int?)image.Attribute("width");
            Height = (int?)image.Attribute("height");
        }

        public string Source { get; }
        public int? Width { get; }
        public int? Height { get; }
    }

    public class TmxTileset
    {
        public TmxTileset(XElement tileset, string folder)
        {
            // An external tileset, one with a source attribute, throws here, unlike TiledSharp,
            // which loads the referenced tileset file.
            if (tileset.Attribute("source") != null)
            {
                throw new NotSupportedException("Only embedded tilesets are read.");
            }

            FirstGid = (int)tileset.Attribute("firstgid");
            TileWidth = (int)tileset.Attribute("tilewidth");
            TileHeight = (int)tileset.Attribute("tileheight");
            Spacing = (int?)tileset.Attribute("spacing") ?? 0;
            Margin = (int?)tileset.Attribute("margin") ?? 0;
            Image = new TmxImage(tileset.Element("image"), folder);
            Tiles = tileset.Elements("tile").Select(tile => new TmxTilesetTile(tile)).ToDictionary(tile => tile.Id);
        }

        public int FirstGid { get; }
        public int TileWidth { get; }
        public int TileHeight { get; }
        public int Spacing { get; }
        public int Margin { get; }
        public TmxImage Image { get; }
        public Dictionary<int, TmxTilesetTile> Tiles { get; }
    }

    public class TmxTilesetTile
    {
        public TmxTilesetTile(XElement tile)
        {
            Id = (int)tile.Attribute("id");
            Properties = new PropertyDict(tile.Element("properties"));
            AnimationFrames = (tile.Element("animation")?.Elements("frame") ?? Enumerable.Empty<XElement>())
                .Select(frame => new TmxAnimationFrame((int)frame.Attribute("tileid"), (int)frame.Attribute("duration"))).ToList();
            ObjectGroups = tile.Elements("objectgroup").Select(group => new TmxObjectGroup(group)).ToList();
        }

        public int Id { get; }
        public PropertyDict Properties { get; }
        public List<TmxAnimationFrame> AnimationFrames { get; }
        public List<TmxObjectGroup> ObjectGroups { get; }
    }

    public class TmxAnimationFrame
    {
        public TmxAnimationFrame(int id, int duration)
        {
            Id = id;
            Duration = duration;
        }

        public int Id { get; }
        public int Duration { get; }
    }

    public class TmxLayer
    {
        private const uint c_flipFlags = 0xE0000000;

        public TmxLayer(XElement layer)
        {
            Name = (string)layer.Attribute("name");
            var width = (int)layer.Attribute("width");
            var data = layer.Element("data");
            // Only CSV data is read here, unlike TiledSharp, which also reads base64 data and
            // plain tile elements.
            if ((string)data.Attribute("encoding") != "csv")
            {
                throw new NotSupportedException("Only CSV tile layers are read.");
            }

            // The three high flip bits are masked off and lost, unlike TiledSharp, which keeps
            // them on each tile as horizontal, vertical and diagonal flip flags.
            Tiles = data.Value.Split(',').Select((gid, index) => new TmxLayerTile((int)(uint.Parse(gid.Trim(), CultureInfo.InvariantCulture) & ~c_flipFlags), index % width, index / width)).ToList();
        }

        public string Name { get; }
        public List<TmxLayerTile> Tiles { get; }
    }

    public class TmxLayerTile
    {
        public TmxLayerTile(int gid, int x, int y)
        {
            Gid = gid;
            X = x;
            Y = y;
        }

        public int Gid { get; }
        public int X { get; }
        public int Y { get; }
    }

    public class TmxImageLayer
    {
        public TmxImageLayer(XElement layer, string folder)
        {
            Name = (string)layer.Attribute("name");
            OffsetX = (double?)layer.Attribute("offsetx") ?? 0;
            OffsetY = (double?)layer.Attribute("offsety") ?? 0;
            Image = new TmxImage(layer.Element("image"), folder);
            Properties = new PropertyDict(layer.Element("properties"));
        }

        public string Name { get; }
        public double OffsetX { get; }
        public double OffsetY { get; }
        public TmxImage Image { get; }
        public PropertyDict Properties { get; }
    }

    public class TmxObjectGroup
    {
        public TmxObjectGroup(XElement group)
        {
            Name = (string)group.Attribute("name");
            Properties = new PropertyDict(group.Element("properties"));
            Objects = group.Elements("object").Select(obj => new TmxObject(obj)).ToList();
        }

        public string Name { get; }
        public PropertyDict Properties { get; }
        public List<TmxObject> Objects { get; }
    }

    public class TmxObject
    {
        public TmxObject(XElement obj)
        {
            Id = (int?)obj.Attribute("id") ?? 0;
            Name = (string)obj.Attribute("name") ?? string.Empty;
            Type = (string)obj.Attribute("type") ?? (string)obj.Attribute("class");
            X = (double?)obj.Attribute("x") ?? 0;
            Y = (double?)obj.Attribute("y") ?? 0;
            Width = (double?)obj.Attribute("width") ?? 0;
            Height = (double?)obj.Attribute("height") ?? 0;
            Properties = new PropertyDict(obj.Element("properties"));
            var gid = (uint?)obj.Attribute("gid");
            // The gid is kept as read, flip bits included, unlike layer tiles above and
            // TiledSharp, which separates them.
            Tile = gid.HasValue ? new TmxLayerTile((int)gid.Value, (int)X, (int)Y) : null;

            ObjectType = TmxObjectType.Basic;
            Points = new List<TmxObjectPoint>();
            foreach (var shape in new[] { TmxObjectType.Polygon, TmxObjectType.Polyline, TmxObjectType.Ellipse, TmxObjectType.Point })
            {
                var element = obj.Element(shape.ToString().ToLowerInvariant());
                if (element != null)
                {
                    ObjectType = shape;
                    Points = ((string)element.Attribute("points") ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries)
                        .Select(point => point.Split(','))
                        .Select(xy => new TmxObjectPoint(double.Parse(xy[0], CultureInfo.InvariantCulture), double.Parse(xy[1], CultureInfo.InvariantCulture))).ToList();
                }
            }
        }

        public int Id { get; }
        public string Name { get; }
        public string Type { get; }
        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }
        public PropertyDict Properties { get; }
        public TmxLayerTile Tile { get; }
        public TmxObjectType ObjectType { get; }
        public List<TmxObjectPoint> Points { get; }
    }

    public class TmxObjectPoint
    {
        public TmxObjectPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }
    }
}
