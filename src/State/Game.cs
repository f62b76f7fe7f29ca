/*
 * Save data for the current level, starting portal and per-level target and trigger states, stored
 * as JSON files in a Configuration folder under the streaming assets path. Load and Save take a
 * path relative to that folder and use a custom contract resolver for property names. They rethrow
 * IOException as ArgumentException, while other errors, such as malformed JSON, pass through
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using StarTaker.Utility;
using UnityEngine;

namespace StarTaker.State
{
  public class Game
  {
    public string CurrentLevel {get; set;}
    public string StartingPortal {get; set;}
    public Dictionary<string, Level> Levels {get; set;}

    public static Game Load(string path)
    {
      try
      {
        using (var file = new FileStream(Path.Combine(c_gameSaveFolderPath, path), FileMode.Open, FileAccess.Read))
        using (var reader = new StreamReader(file))
        {
          var serializer = JsonSerializer.Create(new JsonSerializerSettings() { ContractResolver = new DashCasePropertyNamesContractResolver()});
          return serializer.Deserialize<Game>(new JsonTextReader(reader));
        }
      }
      catch (IOException error)
      {
        throw new ArgumentException("Game save file {0} failed to load with error '{1}'.".FormatInvariant(path, error.Message));
      }
    }

    public void Save(string path)
    {
      try
      {
        // FileMode.Create overwrites any existing save with the same name.
        using (var file = new FileStream(Path.Combine(c_gameSaveFolderPath, path), FileMode.Create))
        using (var writer = new StreamWriter(file))
        {
          var serializer = JsonSerializer.Create(new JsonSerializerSettings() { ContractResolver = new DashCasePropertyNamesContractResolver()});
          serializer.Formatting = Formatting.Indented;
          serializer.Serialize(new JsonTextWriter(writer), this);
        }
      }
      catch (IOException error)
      {
        throw new ArgumentException("Game save file {0} failed to save with error '{1}'.".FormatInvariant(path, error.Message));
      }
    }

    private Game(){}

    private static readonly string c_gameSaveFolderPath = Path.Combine(Application.streamingAssetsPath, "Configuration");
  }
}
