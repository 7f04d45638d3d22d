// Stand-in for the game's assemblies, which can't run here: the mod's entry, logging, assets and the
// helpers it calls, with only the members that the mod and its host call.
using System;
using System.Collections.Generic;
using UnityEngine;

public interface IModApi
{
    void InitMod(Mod _modInstance);
}

public class Mod
{
}

public static class Log
{
    public static void Out(string _text)
    {
        Console.WriteLine(_text);
    }
}

/// <summary>
/// The asset bundles: what the host registers under a path is what LoadAsset gives for it.
/// </summary>
public static class DataLoader
{
    public static readonly Dictionary<string, UnityEngine.Object> Assets = new Dictionary<string, UnityEngine.Object>();

    public static T LoadAsset<T>(string _path, bool _ignoreDlcEntitlements) where T : UnityEngine.Object
    {
        UnityEngine.Object asset;
        return Assets.TryGetValue(_path, out asset) ? asset as T : null;
    }
}

public static class GameUtils
{
    public static Transform FindDeepChild(Transform _parent, string _name)
    {
        foreach (Transform child in _parent.children)
        {
            Transform found = child.name == _name ? child : FindDeepChild(child, _name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }
}

public static class StringExtensions
{
    public static bool ContainsCaseInsensitive(this string _text, string _value)
    {
        return _text.IndexOf(_value, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}

public static class GameObjectExtensions
{
    public static T GetOrAddComponent<T>(this GameObject _gameObject) where T : Component, new()
    {
        return _gameObject.GetComponent<T>() ?? _gameObject.AddComponent<T>();
    }
}

public class DynamicProperties
{
    public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

    public bool Contains(string _name)
    {
        return this.Values.ContainsKey(_name);
    }

    public string GetString(string _name)
    {
        string value;
        return this.Values.TryGetValue(_name, out value) ? value : "";
    }

    public bool GetBool(string _name)
    {
        bool value;
        return bool.TryParse(this.GetString(_name), out value) && value;
    }
}

public class PlayerAction
{
    public string Binding;
}

public class PlayerActionsPermanent
{
    public PlayerAction Activate = new PlayerAction();
}

/// <summary>
/// The local player's key bindings: Activate is bound to E, the permanent Activate to nothing.
/// </summary>
public class PlayerActionsLocal
{
    public PlayerAction Activate = new PlayerAction { Binding = "E" };

    public PlayerActionsPermanent PermanentActions = new PlayerActionsPermanent();
}

public static class XUiUtils
{
    public enum EmptyBindingStyle
    {
        EmptyString
    }

    public enum DisplayStyle
    {
        Plain
    }

    public static string GetBindingXuiMarkupString(PlayerAction _action, EmptyBindingStyle _emptyStyle, DisplayStyle _displayStyle)
    {
        return _action.Binding ?? "";
    }
}

namespace Platform
{
    public class PlatformUserIdentifierAbs
    {
    }

    public static class PlatformManager
    {
        public static PlatformUserIdentifierAbs InternalLocalUserIdentifier;
    }
}
