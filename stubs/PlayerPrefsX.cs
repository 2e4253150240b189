// Stand-in for the PlayerPrefsX helper: int arrays and bools kept as PlayerPrefs strings.
using System.Linq;
using UnityEngine;

public static class PlayerPrefsX
{
    public static int[] GetIntArray(string key)
    {
        var value = PlayerPrefs.GetString(key);
        return value == string.Empty ? new int[0] : value.Split(',').Select(int.Parse).ToArray();
    }

    public static void SetIntArray(string key, int[] value) => PlayerPrefs.SetString(key, string.Join(",", value));

    public static bool GetBool(string key) => PlayerPrefs.GetString(key) == "1";

    public static void SetBool(string key, bool value) => PlayerPrefs.SetString(key, value ? "1" : "0");
}
