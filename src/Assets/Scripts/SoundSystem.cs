/*
 * Loads the music and sound effect clips named in the sound configuration. Music plays on one
 * looping Music object, and effects play on an AudioSource attached to the object a sound belongs
 * to. Create blocks while each file loads, then wires configured event names to player events, so
 * Game.Instance.Player and the scene's player object must already exist. Clips that fail to load,
 * unknown events and events naming an unloaded sound are logged and skipped. PlayMusic relies on
 * the Music object that Create makes last, and Cleanup destroys it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using StarTaker.Utility;
using UnityEngine;

namespace StarTaker
{
  public class SoundSystem
  {
    private SoundSystem()
    {
    }

    public static SoundSystem Create(Configuration.Sound config)
    {
      var soundSystem = new SoundSystem();      

      foreach (var music in config.Music)
      {
        var www = new WWW(Path.Combine(m_musicFolderPath, music.Value));
        while (!www.isDone)
          Thread.Sleep(50);

        // Requests a non-3D clip that is streamed; sound effects below are loaded fully instead.
        var newClip = www.GetAudioClip(false, true);
        if (newClip == null)
        {
          Debug.LogWarning("Failed to load music track '{0}' from 'Music' folder.".FormatInvariant(music.Value));
          continue;
        }

        soundSystem.m_music.Add(music.Key, newClip);
      }

      foreach (var sound in config.Sounds)
      {
        var www = new WWW(Path.Combine(m_soundsFolderPath, sound.Value));
        while (!www.isDone)
          Thread.Sleep(50);

        var newClip = www.GetAudioClip(false, false);
        if (newClip == null)
        {
          Debug.LogWarning("Failed to load sound '{0}' from 'Sounds' folder.".FormatInvariant(sound.Value));
          continue;
        }

        soundSystem.m_sounds.Add(sound.Key, newClip);
      }

      // Only event names starting with player- map to an object. Of those, only jumped and walk
      // attach handlers, so other player- names pass these checks but do nothing.
      foreach (var eventName_SoundName in config.Events)
      {
        var eventName = eventName_SoundName.Key;
        var eventGameObject = GetGameObjectForEvent(eventName);
        if (eventGameObject == null)
        {
          Debug.LogWarning("Unrecognized sound event '{0}'.".FormatInvariant(eventName));
          continue;
        }

        var soundName = eventName_SoundName.Value;
        if (!soundSystem.m_sounds.ContainsKey(soundName))
        {
          Debug.LogWarning("No sound found with name '{0}'.".FormatInvariant(soundName));
          continue;
        }

        AddSoundEventHandler(soundSystem, eventName, eventGameObject, soundName);
      }

      soundSystem.m_musicGameObject = new GameObject("Music");
      var audioComponent = soundSystem.m_musicGameObject.AddComponent<AudioSource>();
      audioComponent.loop = true;

      return soundSystem;
    }

    public void Cleanup()
    {
      UnityEngine.Object.Destroy(m_musicGameObject);
    }

    public void PlayMusic(string music)
    {
      if (!m_music.ContainsKey(music))
      {
        Debug.LogWarning("Attempting to play music track '{0}', which has not been loaded (did you forget to specify it in the configuration file?).".FormatInvariant(music));
        return;
      }

      AudioSource audio = m_musicGameObject.GetComponent<AudioSource>();
      if (audio == null)
      {
        Debug.LogError("Failed to get audio source from main Music game object!");
        return;
      }

      audio.clip = m_music[music];
      audio.Play();
    }

    /// <summary>
    /// Each object keeps one AudioSource, made on first use, so a new effect replaces whatever that
    /// object was playing. On the player, a jump sound cuts off a looping walk sound.
    /// </summary>
    public void PlaySoundEffect(GameObject gameObject, string sound, bool loop = false)
    {
      if (!m_sounds.ContainsKey(sound))
      {
        Debug.LogWarning("Attempting to play sound '{0}', which has not been loaded (did you forget to specify it in the configuration file?).".FormatInvariant(sound));
        return;
      }

      AudioSource audio = gameObject.GetComponent<AudioSource>();
      if (audio == null)
        audio = gameObject.AddComponent<AudioSource>();
      audio.loop = loop;
      audio.clip = m_sounds[sound];

      audio.Play();
    }

    private static void AddSoundEventHandler(SoundSystem soundSystem, string eventName, GameObject eventGameObject, string sound)
    {
      if (eventName.StartsWith(c_playerPrefix))
      {
        eventName = eventName.Substring(c_playerPrefix.Length);

        switch (eventName)
        {
          case "jumped":
            Game.Instance.Player.JumpStarted += (object sender, EventArgs args) => soundSystem.PlaySoundEffect(eventGameObject, sound);
            break;
          case "walk":
            Game.Instance.Player.WalkStarted += (object sender, EventArgs args) => soundSystem.OnPlayerWalkStarted(eventGameObject, sound, sender, args);
            Game.Instance.Player.WalkEnded += (object sender, EventArgs args) => soundSystem.OnPlayerWalkEnded(eventGameObject, sound, sender, args);
            break;
        }
      }
    }

    /// <summary>
    /// Stops any clip playing on the object, not only the walk sound.
    /// </summary>
    private void OnPlayerWalkEnded(GameObject gameObject, string sound, object sender, EventArgs e)
    {
      var audioSource = gameObject.GetComponent<AudioSource>();
      if ((audioSource != null) && (audioSource.isPlaying))
      {
        audioSource.Stop();
      }
    }

    /// <summary>
    /// The looping walk sound starts only while physics reports the player on the floor.
    /// </summary>
    private void OnPlayerWalkStarted(GameObject gameObject, string sound, object sender, EventArgs e)
    {
      if (Game.Instance.Physics.PlayerIsOnFloor())
        PlaySoundEffect(gameObject, sound, true);
    }

    private static GameObject GetGameObjectForEvent(string eventName)
    {
      if (eventName.StartsWith(c_playerPrefix))
        return Game.Instance.Scene.GetPlayerGameObject();

      return null;
    }

    private const string c_playerPrefix = "player-";

    /// <summary>
    /// Folder URLs under the streaming assets path, built once when the type is first used.
    /// </summary>
    private static string m_musicFolderPath = Path.Combine("file://" + Application.streamingAssetsPath, "Music");
    private static string m_soundsFolderPath = Path.Combine("file://" + Application.streamingAssetsPath, "Sounds");

    private Dictionary<string, AudioClip> m_music = new Dictionary<string, AudioClip>();
    private Dictionary<string, AudioClip> m_sounds = new Dictionary<string, AudioClip>();
    private GameObject m_musicGameObject;
  }
}
