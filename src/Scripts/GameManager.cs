/*
 * Stores level unlock flags and the sound setting in PlayerPrefs, and holds static fields that any
 * script can read.
 */
using UnityEngine;

public class GameManager
{
    public static GameManager Instance = new GameManager();
    public static int LevelNumberToPlay, CurrentBus;
    public static string Envirnment;
    public static bool FromNextLevel;

    public bool GetLevel(int i)
    {
        // Level 0 always counts as unlocked; any other level needs key Level{i} set to 1.
        return i == 0 || PlayerPrefs.GetInt("Level" + i) == 1;
    }

    public void UnlockLevel(int i)
    {
        PlayerPrefs.SetInt("Level" + i, 1);
    }

    public bool GetSound()
    {
        return PlayerPrefs.GetInt("Sound", 1) == 1;
    }

    public void SoundOnOrOff(bool on)
    {
        PlayerPrefs.SetInt("Sound", on ? 1 : 0);
    }
}
