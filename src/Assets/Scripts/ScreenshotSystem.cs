/*
 * Tracks screenshot files in a Screenshots folder under the streaming assets path and saves new
 * captures under the next unused numbered name. The constructor creates the folder if needed and
 * records existing files matching the pattern. TakeScreenshot picks a name, captures to it and
 * records it at once, so a second call in the same frame gets a new name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using StarTaker.Utility;
using UnityEngine;

namespace StarTaker {
  public class ScreenshotSystem
  {
    private ScreenshotSystem()
    {
      if (!Directory.Exists(m_screenshotsFolderPath))
        Directory.CreateDirectory(m_screenshotsFolderPath);

      m_screenshotPaths = Directory.GetFiles(m_screenshotsFolderPath).Where(filename => Regex.Match(filename, c_screenshotFileRegexPattern).Success).ToList();
    }

    public static ScreenshotSystem Create()
    {
      return new ScreenshotSystem();
    }

    public ReadOnlyCollection<string> ScreenshotPaths
    {
      get { return m_screenshotPaths.AsReadOnly(); }
    }

    public void TakeScreenshot()
    {
      var path = GetNextScreenshotPath();
      Application.CaptureScreenshot(path);
      m_screenshotPaths.Add(path);
    }

    private string GetNextScreenshotPath()
    {
      // Starts at the number of known files and counts up to the first unused name. With
      // screenshot_0 and screenshot_2 known, it tries 2, finds it taken and returns screenshot_3.
      for (var index = m_screenshotPaths.Count; ; ++index)
      {
        var path = Path.Combine(m_screenshotsFolderPath, c_screenshotFileFormatString.FormatInvariant(index));
        if (!m_screenshotPaths.Contains(path))
          return path;
      }
    }

    private List<string> m_screenshotPaths = new List<string>();

    private const string c_screenshotFileRegexPattern = @"screenshot_\d+.png$";
    private const string c_screenshotFileFormatString = "screenshot_{0}.png";

    private static string m_screenshotsFolderPath = Path.Combine(Application.streamingAssetsPath, "Screenshots");
  }
}
