using UnityEngine;

/// <summary>
/// The game's logger: formats its message like string.Format and writes it to the engine's log.
/// </summary>
public static class CLog
{
    public static void Error(string format, params object[] args)
    {
        Debug.LogError(Format(format, args));
    }

    public static void Warn(string format, params object[] args)
    {
        Debug.LogWarning(Format(format, args));
    }

    /// <summary>
    /// A message passed without arguments is written as it is, so braces in it need no escaping.
    /// </summary>
    static string Format(string format, object[] args)
    {
        return args == null || args.Length == 0 ? format : string.Format(format, args);
    }
}
