/*
 * Runs the game end to end through Host. Each test starts from a fresh main menu, taps buttons by
 * object name, teleports the bus with Drive and moves time on with Engine.Run. It then checks
 * scene objects, private script fields read by reflection, PlayerPrefs and the captured console
 * output. The constructor resets the shared static state (console writer, PlayerPrefs,
 * GameManager.FromNextLevel, RCC settings) before the scenes are built, and parallel runs are
 * disabled because every test uses that same state.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    /// <summary>
    /// Receives all console output, including the ad and OpenURL lines the tests search for.
    /// </summary>
    StringWriter log = new StringWriter();

    /// <summary>
    /// xUnit builds a new instance per test, so this reset runs before each one; Host.Start comes
    /// last so the menu reads cleared progress.
    /// </summary>
    public GameTests()
    {
        Console.SetOut(log);
        PlayerPrefs.DeleteAll();
        GameManager.FromNextLevel = false;
        RCC_Settings.Instance = new RCC_Settings();
        Host.Start();
    }

    static T Find<T>()
    {
        // Goes through object because T has no constraint; null when no such object exists.
        return (T)(object)UnityEngine.Object.FindObjectOfType(typeof(T));
    }

    static object Field(object script, string name)
    {
        // Non-public instance fields only; a public or misspelled name makes GetField return null
        // and the call throw.
        return script.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(script);
    }

    static bool DoorsOpen => GameObject.FindGameObjectWithTag("D1").GetComponent<Animator>().GetBool("IsDoorOpen");

    /// <summary>
    /// Rebuilds the menu so it reads progress a test wrote through GameManager or PlayerPrefs; the
    /// frame lets the load take effect.
    /// </summary>
    static void Reload()
    {
        SceneManager.LoadScene("Main");
        Engine.Frame();
    }

    /// <summary>
    /// Taps from Play down to the environment button, named by object, e.g. "Shiny" or
    /// "NightEnvBtn", then waits the 5 seconds the loading test shows is needed. Tap results are
    /// ignored, so a locked level or environment leaves the flow short and null is returned.
    /// </summary>
    static PlayUI StartLevel(int level, string environment, int bus = 1)
    {
        Host.Tap("Play");
        Host.Tap($"Bus{bus}Btn");
        Host.Tap("SelectBtn");
        Host.Tap($"LevelButtons[{level - 1}]");
        Host.Tap(environment);
        Engine.Run(5);
        return Find<PlayUI>();
    }

    static void Board()
    {
        // The boarding test sees all passengers aboard after 1 second, a frame and 5 more, so 6
        // seconds covers it.
        Host.Drive("StartStop");
        Engine.Run(6);
    }

    static void DropOff()
    {
        Host.Drive("FinalStop");
        Engine.Run(2.1f);
    }

    /// <summary>
    /// Fresh progress means 100 dollars, only level 1 open and every environment locked with its
    /// hint showing.
    /// </summary>
    [Fact]
    public void MenuOpensWithFreshProgress()
    {
        var menu = Find<MainUI>();
        Assert.True(menu.MainPanel.activeInHierarchy);
        Assert.Equal("100", menu.MainTotalDollersText.text);
        Assert.True(menu.LevelButtons[0].interactable);
        Assert.All(menu.LevelButtons.Skip(1), b => Assert.False(b.interactable));
        Assert.All(new[] { menu.NightEnvBtn, menu.RainEnvBtn, menu.SnowEnvBtn }, b => Assert.True(!b.interactable && b.GetComponentInChildren<Text>().enabled));
        Assert.True(menu.Bus1.activeSelf);
        Assert.Equal(1, GameManager.CurrentBus);
        Assert.Same(menu.SoundOnSprite, menu.SoundButton.GetComponent<Image>().sprite);
    }

    [Fact]
    public void EnvironmentsOpenAfterLevels3And5And10()
    {
        // UnlockLevel takes the zero-based button index, so 2, 4 and 9 open levels 3, 5 and 10.
        // Unlocks accumulate: at i = 1 the expected interactable states are [true, true, false]
        // and hints [false, false, true].
        var opened = new[] { 2, 4, 9 };
        for (int i = 0; i < 3; i++)
        {
            GameManager.Instance.UnlockLevel(opened[i]);
            Reload();
            var buttons = new[] { Find<MainUI>().NightEnvBtn, Find<MainUI>().RainEnvBtn, Find<MainUI>().SnowEnvBtn };
            Assert.Equal(Enumerable.Range(0, 3).Select(b => b <= i), buttons.Select(b => b.interactable));
            Assert.Equal(Enumerable.Range(0, 3).Select(b => b > i), buttons.Select(b => b.GetComponentInChildren<Text>().enabled));
        }
    }

    [Fact]
    public void PlayOpensBusSelection()
    {
        Host.Tap("Play");
        Assert.True(Find<MainUI>().BusSelectionPanel.activeSelf);
        Assert.False(Find<MainUI>().MainPanel.activeSelf);
    }

    [Fact]
    public void SelectingABusShowsItAndItsButton()
    {
        var menu = Find<MainUI>();
        Host.Tap("Play");
        Host.Tap("Bus2Btn");
        // Bus 2 isn't owned, so choosing it hides SelectBtn and shows its unlock button; bus 1
        // brings SelectBtn back.
        Assert.True(menu.Bus2.activeSelf && !menu.Bus1.activeSelf && !menu.SelectBtn.activeSelf && menu.Bus2UnlockBtn.activeSelf);
        Host.Tap("Bus3Btn");
        Assert.True(menu.Bus3.activeSelf && !menu.Bus2.activeSelf && menu.Bus3UnlockImage.activeSelf && !menu.Bus2UnlockBtn.activeSelf);
        Host.Tap("Bus1Btn");
        Assert.True(menu.Bus1.activeSelf && menu.SelectBtn.activeSelf && !menu.Bus3UnlockImage.activeSelf);
        Assert.Equal(1, GameManager.CurrentBus);
    }

    [Fact]
    public void BuyingABusTakesItsPriceOrAsksToEarnMore()
    {
        var menu = Find<MainUI>();
        Host.Tap("Play");
        Host.Tap("Bus2Btn");
        // 100 dollars can't buy bus 2 at 1000, so EarnMore shows for about 2 seconds and nothing
        // is taken. With 2500, bus 2 leaves 1500 and bus 3 at 1500 leaves 0; each purchase opens
        // level 4 or 7.
        Host.Tap("Bus2UnlockBtn");
        Assert.True(menu.EarnMore.activeSelf);
        Assert.Equal(100, PlayerPrefs.GetInt("TotalDollers"));
        Engine.Run(2);
        Assert.False(menu.EarnMore.activeSelf);
        PlayerPrefs.SetInt("TotalDollers", 2500);
        Host.Tap("Bus2UnlockBtn");
        Assert.Equal("1500", menu.BusTotalDollersText.text);
        Assert.Equal("1500", menu.MainTotalDollersText.text);
        Assert.True(menu.LevelButtons[3].interactable && !menu.Level4BuyText.activeSelf);
        Assert.True(menu.SelectBtn.activeSelf);
        Host.Tap("Bus3Btn");
        // Bus3Btn has just shown Bus3UnlockImage, the parent of this button, so Tap can reach it.
        Host.Tap("Bus3UnlockBtn");
        Assert.Equal(0, PlayerPrefs.GetInt("TotalDollers"));
        Assert.True(menu.LevelButtons[6].interactable && !menu.Level7BuyText.activeSelf);
        Assert.Equal("Yes", PlayerPrefs.GetString("Bus2BuyOrNot"));
        Assert.Equal("Yes", PlayerPrefs.GetString("Bus3BuyOrNot"));
        Assert.True(menu.SelectBtn.activeSelf);
    }

    [Fact]
    public void SelectOpensLevelsAndOnlyUnlockedOnesCanBeTapped()
    {
        Host.Tap("Play");
        Host.Tap("SelectBtn");
        Assert.True(Find<MainUI>().LevelSlectionPanel.activeSelf);
        Assert.False(Host.Tap("LevelButtons[1]"));
        Assert.True(Host.Tap("LevelButtons[0]"));
    }

    [Fact]
    public void LevelsFourAndSevenNeedTheirBus()
    {
        // Levels 4 and 7 are unlocked but only bus 2 is owned, so level 7 stays locked behind its
        // buy text.
        GameManager.Instance.UnlockLevel(3);
        GameManager.Instance.UnlockLevel(6);
        PlayerPrefs.SetString("Bus2BuyOrNot", "Yes");
        Reload();
        var menu = Find<MainUI>();
        Assert.True(menu.LevelButtons[3].interactable);
        Assert.False(menu.Level4BuyText.activeSelf);
        Assert.False(menu.LevelButtons[6].interactable);
        Assert.True(menu.Level7BuyText.activeSelf);
    }

    [Fact]
    public void LevelOpensEnvironmentsAndOnlyUnlockedOnesCanBeTapped()
    {
        Host.Tap("Play");
        Host.Tap("SelectBtn");
        Host.Tap("LevelButtons[0]");
        Assert.True(Find<MainUI>().EnvirnmentSelectionPanel.activeSelf);
        Assert.False(Host.Tap("NightEnvBtn"));
    }

    [Fact]
    public void EnvironmentShowsLoadingAndAnAdThenLoadsTheLevel()
    {
        Host.Tap("Play");
        Host.Tap("SelectBtn");
        Host.Tap("LevelButtons[0]");
        Host.Tap("Shiny");
        // From the environment tap: loading panel at once, the ad and a full slider by 2 seconds,
        // and the play scene at 5 seconds but not at 4.9.
        Assert.True(Find<MainUI>().LoadingPanel.activeSelf);
        Engine.Run(2);
        Assert.Contains("Ad: interstitial", log.ToString());
        Assert.Equal(100, Find<MainUI>().LoadingSlider.value);
        Engine.Run(2.9f);
        Assert.Null(Find<PlayUI>());
        Engine.Run(0.1f);
        Assert.NotNull(Find<PlayUI>());
        Assert.Equal(1, GameManager.LevelNumberToPlay);
        Assert.Equal("Shiny", GameManager.Envirnment);
    }

    [Fact]
    public void BackGoesOnePanelBackWithAnAd()
    {
        var menu = Find<MainUI>();
        Host.Tap("Play");
        Host.Tap("SelectBtn");
        Host.Tap("LevelButtons[0]");
        // Each Back hits the shown panel's copy and logs one ad; splitting on the ad text gives
        // one more piece than occurrences.
        Host.Tap("Back");
        Assert.True(menu.LevelSlectionPanel.activeSelf && !menu.EnvirnmentSelectionPanel.activeSelf);
        Host.Tap("Back");
        Assert.True(menu.BusSelectionPanel.activeSelf && !menu.LevelSlectionPanel.activeSelf);
        Host.Tap("Back");
        Assert.True(menu.MainPanel.activeSelf && !menu.BusSelectionPanel.activeSelf);
        Assert.Equal(3, log.ToString().Split("Ad: StartApp").Length - 1);
    }

    [Fact]
    public void SoundChoiceIsKeptFromMenuToLevel()
    {
        var menu = Find<MainUI>();
        // Muting in the menu carries into the level; unmuting from the pause panel restores sound
        // and GameManager reports it on.
        Host.Tap("SoundButton");
        Assert.True(AudioListener.pause);
        Assert.Same(menu.SoundOffSprite, menu.SoundButton.GetComponent<Image>().sprite);
        var level = StartLevel(1, "Shiny");
        Assert.True(AudioListener.pause);
        Assert.Same(level.SoundOffSprite, level.SoundButton.GetComponent<Image>().sprite);
        Host.Tap("Pause");
        Host.Tap("SoundButton");
        Assert.False(AudioListener.pause);
        Assert.Same(level.SoundOnSprite, level.SoundButton.GetComponent<Image>().sprite);
        Assert.True(GameManager.Instance.GetSound());
    }

    [Fact]
    public void RateUsAndMoreGamesOpenTheStore()
    {
        Host.Tap("RateUs");
        Host.Tap("MoreGames");
        Assert.Contains("OpenURL https://play.google.com/store/apps/details?id=", log.ToString());
        Assert.Contains("OpenURL https://play.google.com/store/apps/developer?id=", log.ToString());
    }

    [Theory]
    [InlineData("Shiny", 1, "ShinyskyBox", "WindAndSnowSfx", "GreenRoadTex")]
    [InlineData("NightEnvBtn", 2, "NightSkyBox", "NightSfx", "GreenRoadTex")]
    [InlineData("RainEnvBtn", 1, "RainyskyBox", "RainStormSfx", "GreenRoadTex")]
    [InlineData("SnowEnvBtn", 1, "ShinyskyBox", "WindAndSnowSfx", "SnowRoadTex")]
    public void LevelStartsAtItsPointWithItsEnvironment(string environment, int bus, string sky, string sound, string road)
    {
        // Unlocking indices 2 to 9 opens every environment. Level 3 is Levels[2]; the other roots
        // stay hidden, so exactly one StartStop is found and the bus sits at
        // LevelBusStartingPoint[2].
        for (int i = 2; i < 10; i++)
        {
            GameManager.Instance.UnlockLevel(i);
        }
        PlayerPrefs.SetString("Bus2BuyOrNot", "Yes");
        Reload();
        var level = StartLevel(3, environment, bus);
        Assert.True(level.Levels[2].activeSelf);
        Assert.Single(GameObject.FindGameObjectsWithTag("StartStop"));
        Assert.Equal(Find<Player>().LevelBusStartingPoint[2].position, Find<Player>().transform.position);
        Assert.Equal(100, Field(level, "LevelTime"));
        Assert.Equal(sky, RenderSettings.skybox.name);
        Assert.True(((AudioSource)typeof(PlayUI).GetField(sound).GetValue(level)).isPlaying);
        Assert.Equal(road, level.RoadMaterial.GetTexture("_MainTex").name);
        // Snow swaps terrain and road textures but keeps the shiny sky; night lights only
        // headlights 2 and 3.
        Assert.Equal(environment == "SnowEnvBtn" ? level.SnowTextureForTerrain : level.GrassTextureForTerrain, level.tr.terrainData.splatPrototypes.Select(s => s.texture));
        Assert.Equal(environment == "RainEnvBtn", level.RainParticles.activeSelf);
        Assert.Equal(environment == "NightEnvBtn" ? new[] { false, false, true, true, false, false } : new bool[6], level.HeadLights.Select(h => h.activeSelf));
    }

    [Fact]
    public void LevelsFifteenToTwentyHave150Seconds()
    {
        GameManager.Instance.UnlockLevel(14);
        Reload();
        // Index 14 is level 15, which gets 150 seconds instead of 100.
        Assert.Equal(150, Field(StartLevel(15, "Shiny"), "LevelTime"));
    }

    [Fact]
    public void ChangeControlsCyclesWheelTiltArrows()
    {
        var level = StartLevel(1, "Shiny");
        var icon = level.ChangeControlBtn.GetComponent<Image>();
        var brake = level.Brake.GetComponent<RectTransform>();
        // Modes cycle wheel, accelerometer, neither, wheel, with icons Tilt, Arrows, Steering; the
        // brake moves from x 75 to -75 between the second and third.
        Assert.True(RCC_Settings.Instance.useSteeringWheelForSteering);
        Assert.Same(level.Tilt, icon.sprite);
        Host.Tap("ChangeControlBtn");
        Assert.True(RCC_Settings.Instance.useAccelerometerForSteering && !RCC_Settings.Instance.useSteeringWheelForSteering);
        Assert.Same(level.Arrows, icon.sprite);
        Assert.Equal(new Vector2(75f, 0f), brake.anchoredPosition);
        Assert.Equal(new Vector2(-75f, 25f), level.Race.GetComponent<RectTransform>().anchoredPosition);
        Host.Tap("ChangeControlBtn");
        Assert.False(RCC_Settings.Instance.useAccelerometerForSteering || RCC_Settings.Instance.useSteeringWheelForSteering);
        Assert.Same(level.Steering, icon.sprite);
        Assert.Equal(new Vector2(-75f, 0f), brake.anchoredPosition);
        Host.Tap("ChangeControlBtn");
        Assert.True(RCC_Settings.Instance.useSteeringWheelForSteering);
    }

    [Fact]
    public void PassengersBoardAtTheStartStop()
    {
        var level = StartLevel(1, "Shiny");
        // The slider shows after 1 second, the doors open a frame later with the stop camera on,
        // and the bus can't move. Five seconds on, all three passengers are aboard and gone from
        // the scene, doors shut, the final stop appears and the timer has started.
        Host.Drive("StartStop");
        Engine.Run(1);
        Assert.True(level.OnStopSlider.activeSelf);
        Assert.False(DoorsOpen);
        Engine.Frame();
        Assert.True(DoorsOpen);
        Assert.True(GameObject.FindGameObjectWithTag("StopCamera").GetComponent<Camera>().enabled);
        Assert.False(Host.Drive("Respawn"));
        Engine.Run(5);
        Assert.Equal(3, Field(Find<Player>(), "PassengersInBus"));
        Assert.Empty(GameObject.FindGameObjectsWithTag("Passenger"));
        Assert.False(DoorsOpen);
        Assert.NotNull(GameObject.FindGameObjectWithTag("FinalStop"));
        Assert.True(level.TimerImage.activeSelf && level.PlayPanel.activeSelf);
        Assert.True((int)Field(level, "LevelTime") < 100);
    }

    [Fact]
    public void LeavingTheStopEarlyEmptiesTheSlider()
    {
        var level = StartLevel(1, "Shiny");
        // Leaving after half a second resets StopStay to 0, so 0.9 seconds back at the stop
        // doesn't open the doors, though 1.4 seconds were spent there in all.
        Host.Drive("StartStop");
        Engine.Run(0.5f);
        Host.Drive("Respawn");
        Engine.Frame();
        Assert.False(level.OnStopSlider.activeSelf);
        Assert.Equal(0, Field(Find<Player>(), "StopStay"));
        Host.Drive("StartStop");
        Engine.Run(0.9f);
        Assert.False(DoorsOpen);
    }

    [Fact]
    public void PassengersLeftBehindAfter15Seconds()
    {
        StartLevel(1, "Shiny");
        // A passenger at zero speed never arrives; the final stop is still missing at 16 seconds
        // but shows by 19, with two passengers aboard.
        GameObject.FindGameObjectsWithTag("Passenger")[0].GetComponent<MoveTowardsBus>().Speed = 0;
        Host.Drive("StartStop");
        Engine.Run(16);
        Assert.Null(GameObject.FindGameObjectWithTag("FinalStop"));
        Engine.Run(3);
        Assert.NotNull(GameObject.FindGameObjectWithTag("FinalStop"));
        Assert.Equal(2, Field(Find<Player>(), "PassengersInBus"));
    }

    [Fact]
    public void DropOffCompletesTheLevelAndPays()
    {
        var level = StartLevel(1, "Shiny");
        Board();
        DropOff();
        // Pay is ten dollars per second left: 95 seconds earns 950, giving 1050. Finishing level 1
        // unlocks index 1.
        int left = (int)Field(level, "LevelTime");
        Assert.All(GameObject.FindGameObjectsWithTag("Passenger"), p => Assert.True(p.transform.position.x > 2));
        Assert.True(level.LevelCompletePanel.activeSelf && level.NextBtn.activeSelf);
        Assert.Equal((left * 10).ToString(), level.InThisLevelDollersEarnText.text);
        Assert.Equal("100", level.PreviousDollersText.text);
        Assert.Equal((100 + left * 10).ToString(), level.TotalDollersNowText.text);
        Assert.Equal(100 + left * 10, PlayerPrefs.GetInt("TotalDollers"));
        Assert.True(GameManager.Instance.GetLevel(1));
    }

    [Fact]
    public void LastLevelHasNoNext()
    {
        GameManager.Instance.UnlockLevel(19);
        Reload();
        var level = StartLevel(20, "Shiny");
        Board();
        DropOff();
        Assert.True(level.LevelCompletePanel.activeSelf);
        Assert.False(level.NextBtn.activeSelf);
    }

    [Fact]
    public void TimeRunsOut()
    {
        var level = StartLevel(1, "Shiny");
        Board();
        // Boarding used part of the 100 seconds, so 101 more runs the clock out.
        Engine.Run(101);
        Assert.Equal("Time Is Over", level.GameOverText.text);
        Assert.True(level.GameOverPanel.activeSelf);
    }

    [Fact]
    public void DrivingOffroadEndsTheGame()
    {
        var level = StartLevel(1, "Shiny");
        // One frame in the Offroad box ends the game and swaps the play panel for the game over
        // panel.
        Host.Drive("Offroad");
        Engine.Frame();
        Assert.Equal("No Shortcuts", level.GameOverText.text);
        Assert.True(level.GameOverPanel.activeSelf && !level.PlayPanel.activeSelf);
    }

    [Fact]
    public void PauseHoldsTheTimeUntilResume()
    {
        var level = StartLevel(1, "Shiny");
        Board();
        Host.Tap("Pause");
        Assert.Contains("Ad: Unity Ads", log.ToString());
        Assert.True(level.PausePanel.activeSelf);
        int left = (int)Field(level, "LevelTime");
        // While paused, LevelTime holds through 10 seconds; after Resume, 2 seconds cost exactly
        // 2.
        Engine.Run(10);
        Assert.Equal(left, Field(level, "LevelTime"));
        Host.Tap("Resume");
        Engine.Run(2);
        Assert.Equal(left - 2, Field(level, "LevelTime"));
        Assert.True(level.PlayPanel.activeSelf && !level.PausePanel.activeSelf);
    }

    [Fact]
    public void NextRestartAndMainLeaveTheLevel()
    {
        StartLevel(1, "Shiny");
        Host.Drive("Offroad");
        Engine.Frame();
        // Restart and Main act on the next frame; Main here is the pause panel's copy, the only
        // active one. Next returns to bus selection.
        Host.Tap("Restart");
        Engine.Frame();
        Assert.False(Find<PlayUI>().GameOverPanel.activeSelf);
        Assert.Equal(1, Field(Find<PlayUI>(), "LevelToPlay"));
        Host.Tap("Pause");
        Host.Tap("Main");
        Engine.Frame();
        Assert.True(Find<MainUI>().MainPanel.activeSelf);
        StartLevel(1, "Shiny");
        Board();
        DropOff();
        Host.Tap("NextBtn");
        Engine.Frame();
        Assert.True(Find<MainUI>().BusSelectionPanel.activeSelf);
    }
}
