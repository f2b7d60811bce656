/*
 * Routes garden setting edits. An admin's edit is written straight to the config entry and then
 * broadcast. Other players may only edit public entries while editing is unlocked, and their edit
 * goes as a text triple to the server peer through the "FloraGardenEdit" RPC that Start registers,
 * so Start must run before Send. On the server, Receive checks the package, parses the text for
 * the entry's type and broadcasts the result, or stores a per-plant value for known catalogue
 * plants.
 */
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Ellavex.ValhAllFlora
{
  internal static class Shared
  {
    private static CustomRPC edits;

    internal static bool Admin => SynchronizationManager.Instance.PlayerIsAdmin;

    internal static bool Editable => Admin || !Plugin.Locked.Value;

    internal static void Start()
    {
      edits = NetworkManager.Instance.AddRPC("FloraGardenEdit", Receive, null);
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so every entry under "Recipe costs" is public, while
    /// "Garden" entries are public only if they are not strings and are not the Locked, Extended or
    /// Extras switches.
    /// </summary>
    internal static bool Public(ConfigEntryBase entry) => entry is not null &&
      (entry.Definition.Section == "Garden" &&
       entry.SettingType != typeof(string) &&
       entry != Plugin.Locked && entry != Plugin.Extended && entry != Plugin.Extras ||
       entry.Definition.Section == "Recipe costs");

    internal static void Set(ConfigEntryBase entry, object value)
    {
      if (Admin)
      {
        entry.BoxedValue = value;
        Live.Broadcast();
      }
      else if (Editable && Public(entry))
        Send(entry.Definition.Section, entry.Definition.Key, Convert.ToString(value, CultureInfo.InvariantCulture));
    }

    internal static void Send(string section, string key, string text)
    {
      var package = new ZPackage();

      package.Write(section);
      package.Write(key);
      package.Write(text);
      edits.SendPackage(ZNet.instance.GetServerPeer().m_uid, package);
    }

    private static IEnumerator Receive(long sender, ZPackage pkg)
    {
      // Edits are dropped while locked, off the server, from an unknown peer, or when the package
      // is over 4096 bytes.
      if (Plugin.Locked.Value || !ZNet.instance || !ZNet.instance.IsServer() ||
          ZNet.instance.GetPeer(sender) is null || pkg.Size() > 4096) yield break;

      try
      {
        var section = pkg.ReadString();
        var key = pkg.ReadString();
        var text = pkg.ReadString();

        if (section == "Plant")
        {
          // A plant key is accepted only if it equals the Id of an added or native catalogue
          // piece; destroyed pieces are skipped, and the text is capped at 512 characters.
          if (text.Length <= 512 && Catalogue.Added.Keys.Concat(Catalogue.Native.Keys).Any(p => p && Catalogue.Id(p) == key))
            Live.Save(key, text);

          yield break;
        }

        var config = Plugin.Settings.Keys
          .Where(k => k.Section == section && k.Key == key)
          .Select(k => Plugin.Settings[k.Section, k.Key])
          .FirstOrDefault();

        if (!Public(config)) yield break;

        // Text that does not parse for the entry's type, or a float that is infinite or NaN, falls
        // through to the final branch and ends without changing or broadcasting anything.
        if (config.SettingType == typeof(bool) && bool.TryParse(text, out var toggle)) config.BoxedValue = toggle;
        else if (config.SettingType == typeof(int) && int.TryParse(text, out var count)) config.BoxedValue = count;
        else if (config.SettingType == typeof(float) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var scale) &&
                 !float.IsInfinity(scale) && !float.IsNaN(scale)) config.BoxedValue = scale;
        else yield break;

        Live.Broadcast();
      }
      catch (Exception error)
      {
        Plugin.Trace($"Garden edit: {error.Message}");
      }
    }
  }
}
