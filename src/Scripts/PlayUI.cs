/*
 * Builds the play scene for the chosen level and weather, then drives its in-game screens. Awake
 * keeps only the selected level object and applies one of four environment presets: skybox, light,
 * particles, terrain textures, ambient audio and road texture. It also sets the level's time
 * budget, restores the sound state and advances the control scheme once. Player starts the TimeCo
 * countdown after the bus leaves its first stop. Pause, game over and level complete freeze play
 * with a near-zero time scale and swap panels. The payout on completion comes from the seconds
 * still left on the clock.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
public class PlayUI : MonoBehaviour
{
    /// <summary>
    /// One root object per level, indexed by level number minus one; Awake activates the chosen
    /// entry and destroys every entry still inactive.
    /// </summary>
    public GameObject[] Levels;
    public GameObject PlayPanel, PausePanel, LevelCompletePanel, GameOverPanel, OnStopSlider, LeavesParticles, RainParticles, SnowParticles, NextBtn;
    /// <summary>
    /// Lamp objects in pairs per bus: entries 0–1 for bus 1, 2–3 for bus 2 and 4–5 for bus 3; only
    /// the Night preset turns a pair on.
    /// </summary>
    public GameObject[] HeadLights;
    public GameObject TimerImage;
    public Text timerText, GameOverText,InThisLevelDollersEarnText,PreviousDollersText,TotalDollersNowText;
    public Material RainyskyBox, ShinyskyBox,NightSkyBox,RoadMaterial;
    public Light Directlght;
    public Terrain tr;
    public Texture2D[] SnowTextureForTerrain, GrassTextureForTerrain;
    public Transform LeftBtn,Race, Brake;
    Vector3 temprace;
    [HideInInspector]
    public Slider slider;
    public Texture GreenRoadTex, SnowRoadTex;
    public Sprite SoundOnSprite, SoundOffSprite,Arrows,Tilt,Steering;
    public Button SoundButton, ChangeControlBtn;
    public AudioSource WindAndSnowSfx, RainStormSfx, NightSfx;
    /// <summary>
    /// LevelTime holds the remaining seconds: set in Awake, counted down by TimeCo and multiplied
    /// by 10 for the payout in OnLevelComplete.
    /// </summary>
    int LevelToPlay,LevelTime,InThisLevelDollersEarnInt,PreviousDollersInt,TotalDollers;
    void Awake()
    {
        // Resets the time scale, because pause, game over and level complete leave it near zero
        // and the scene can be reloaded from those screens.
        Time.timeScale = 1f;
        LevelToPlay = GameManager.LevelNumberToPlay;
        slider = OnStopSlider.GetComponent<Slider>();
        // LevelToPlay is 1-based, so level 1 maps to index 0; activating it first keeps the chosen
        // level out of the destroy loop below.
        Levels[LevelToPlay - 1].SetActive(true);
        foreach(GameObject o in Levels)
        {
            if(!o.activeInHierarchy)
            Destroy(o);
        }
        // Exactly one preset runs; an environment string matching none of the four leaves skybox,
        // particles, terrain and audio as they were authored.
        if (GameManager.Envirnment.Equals("Shiny"))
        {
			RenderSettings.skybox = ShinyskyBox;
			Directlght.intensity = 1f;
            LeavesParticles.SetActive(true);
            Destroy(RainParticles);
            Destroy(SnowParticles);
            // Terrain layers are rebuilt from the grass textures, one splat prototype per texture
            // in array order, replacing whatever the terrain data held.
            SplatPrototype[] splatPrototypesGR = new SplatPrototype[GrassTextureForTerrain.Length];

            for (int a = 0; a < GrassTextureForTerrain.Length; a++)
            {
                splatPrototypesGR[a] = new SplatPrototype();
                splatPrototypesGR[a].texture = GrassTextureForTerrain[a];
            }
            tr.terrainData.splatPrototypes = splatPrototypesGR;
            WindAndSnowSfx.GetComponent<AudioSource>().Play();
            Destroy(RainStormSfx);
            // RoadMaterial is a shared material reference, so the texture change applies to every
            // renderer using it, not to one instance.
            RoadMaterial.SetTexture("_MainTex", GreenRoadTex);
        }
        else if (GameManager.Envirnment.Equals("Night"))
        {
            RenderSettings.skybox = NightSkyBox;
            RenderSettings.ambientIntensity = 0.3f;
            // CurrentBus selects which headlight pair to light; any value other than 1, 2 or 3
            // lights none.
            if (GameManager.CurrentBus==1)
            {
                HeadLights[0].SetActive(true);
                HeadLights[1].SetActive(true);
            }
            else if (GameManager.CurrentBus == 2)
            {
                HeadLights[2].SetActive(true);
                HeadLights[3].SetActive(true);
            }
            else if (GameManager.CurrentBus == 3)
            {
                HeadLights[4].SetActive(true);
                HeadLights[5].SetActive(true);
            }
            // The sun is switched off, so the night look relies on the dark skybox, the 0.3
            // ambient intensity and the headlights.
            Directlght.intensity = 0f;
            Destroy(LeavesParticles);
            Destroy(RainParticles);
            Destroy(SnowParticles);
            SplatPrototype[] splatPrototypesGR = new SplatPrototype[GrassTextureForTerrain.Length];

            for (int a = 0; a < GrassTextureForTerrain.Length; a++)
            {
                splatPrototypesGR[a] = new SplatPrototype();
                splatPrototypesGR[a].texture = GrassTextureForTerrain[a];
            }
            tr.terrainData.splatPrototypes = splatPrototypesGR;

            NightSfx.Play();
            // The GameObjects of the unused audio sources are removed, so they cannot play later
            // in the scene.
            Destroy(WindAndSnowSfx.gameObject);
            Destroy(RainStormSfx.gameObject);
            RoadMaterial.SetTexture("_MainTex", GreenRoadTex);
        }
        else if (GameManager.Envirnment.Equals("Storm"))
        {
			RenderSettings.skybox = RainyskyBox;
			RenderSettings.ambientIntensity = 0.8f;
			Directlght.intensity = 0.2f;
            LeavesParticles.SetActive(true);
            RainParticles.SetActive(true);
            Destroy(SnowParticles);
            SplatPrototype[] splatPrototypesGR = new SplatPrototype[GrassTextureForTerrain.Length];

            for (int a = 0; a < GrassTextureForTerrain.Length; a++)
            {
                splatPrototypesGR[a] = new SplatPrototype();
                splatPrototypesGR[a].texture = GrassTextureForTerrain[a];
            }
            tr.terrainData.splatPrototypes = splatPrototypesGR;

            RainStormSfx.Play();
            Destroy(WindAndSnowSfx.gameObject);
            Destroy(NightSfx.gameObject);
            RoadMaterial.SetTexture("_MainTex", GreenRoadTex);
        }
        else if (GameManager.Envirnment.Equals("Snow"))
        {
			// Snow reuses the sunny skybox with dim light, while the terrain and the road switch
			// to the snow textures.
			RenderSettings.skybox = ShinyskyBox;
			Directlght.intensity = 0.1f;
            LeavesParticles.SetActive(true);
            SnowParticles.SetActive(true);
            Destroy(RainParticles);
            SplatPrototype[] splatPrototypesSNOW = new SplatPrototype[SnowTextureForTerrain.Length];

            for (int a = 0; a < SnowTextureForTerrain.Length; a++)
            {
                splatPrototypesSNOW[a] = new SplatPrototype();
                splatPrototypesSNOW[a].texture = SnowTextureForTerrain[a];
            }
            tr.terrainData.splatPrototypes = splatPrototypesSNOW;

            WindAndSnowSfx.Play();
            Destroy(RainStormSfx.gameObject);
            Destroy(NightSfx.gameObject);
            RoadMaterial.SetTexture("_MainTex", SnowRoadTex);
        }


        // Levels 1–14 get 100 seconds and levels 15–20 get 150; for example, level 16 reaches the
        // 150 branch. A level outside 1–20 leaves LevelTime at its default 0, so TimeCo would end
        // at once.
        if(LevelToPlay== 1)
        {
            LevelTime = 100;
        }
        else if (LevelToPlay == 1)
        {
            LevelTime = 100;
        }
        else if (LevelToPlay == 2)
        {
            LevelTime = 100;
        }
        else if (LevelToPlay == 3)
        {
            LevelTime = 100;
        }
        else if (LevelToPlay == 4)
        {
            LevelTime = 100;
        }
        else if (LevelToPlay == 5)
        {
            LevelTime = 100;
        }
        else if (LevelToPlay == 6)
        {
            LevelTime = 100;
        }
        else if (LevelToPlay == 7)
        {
            LevelTime = 100;
        }
        else if (LevelToPlay == 8)
        {
            LevelTime = 100;
        }
        else if (LevelToPlay == 9)
        {
            LevelTime = 100;
        }
        else if (LevelToPlay == 10)
        {
            LevelTime = 100;
        }
        else if (LevelToPlay == 11)
        {
            LevelTime = 100;
        }
        else if (LevelToPlay == 12)
        {
            LevelTime = 100;
        }
        else if (LevelToPlay == 13)
        {
            LevelTime = 100;
        }
        else if (LevelToPlay == 14)
        {
            LevelTime = 100;
        }
        else if (LevelToPlay == 15)
        {
            LevelTime = 150;
        }
        else if (LevelToPlay == 16)
        {
            LevelTime = 150;
        }
        else if (LevelToPlay == 17)
        {
            LevelTime = 150;
        }
        else if (LevelToPlay == 18)
        {
            LevelTime = 150;
        }
        else if (LevelToPlay == 19)
        {
            LevelTime = 150;
        }
        else if (LevelToPlay == 20)
        {
            LevelTime = 150;
        }

        temprace = Race.transform.position;
		// Mirrors the stored sound preference into the global listener pause and the button icon.
		if (GameManager.Instance.GetSound())
		{
			AudioListener.pause = false;
			SoundButton.GetComponent<Image>().sprite = SoundOnSprite;
		}
		else
		{
			AudioListener.pause = true;
			SoundButton.GetComponent<Image>().sprite = SoundOffSprite;
		}
        // Called once at load, so each scene start advances the steering mode one step from the
        // current RCC_Settings flags.
        ChangeControls();

    }
	public void OnPause()
	{
		AdsManager.Instance.ShowUnityAdd();
		PausePanel.SetActive(true);
		PlayPanel.SetActive(false);
		// A tiny but non-zero time scale stalls physics and scaled-time waits until OnResume
		// restores 1.
		Time.timeScale = 0.0001f;
		if (GameObject.FindGameObjectWithTag("StartStop") != null || GameObject.FindGameObjectWithTag("FinalStop") != null)
		{
			StopCoroutine("TimerCo");
		}
	}
    public void OnResume()
    {
        StartCoroutine("TimerCo");
        Time.timeScale = 1f;
        PausePanel.SetActive(false);
        PlayPanel.SetActive(true);
    }
    public void OnLevelComplete()
    {
		AdsManager.Instance.ShowUnityAdd();
		Time.timeScale = 0.0001f;
        // Pays 10 per second left on the clock: with 37 seconds remaining, 370 is added to the
        // stored TotalDollers, which reads as 0 if it was never saved.
        InThisLevelDollersEarnInt = LevelTime*10;
        PreviousDollersInt = PlayerPrefs.GetInt("TotalDollers");
        // The assignment inside the call also stores the new total in TotalDollers, so the text
        // below shows the same value that was saved.
        PlayerPrefs.SetInt("TotalDollers",TotalDollers= PreviousDollersInt+ InThisLevelDollersEarnInt);
        InThisLevelDollersEarnText.text = InThisLevelDollersEarnInt.ToString();
        PreviousDollersText.text = PreviousDollersInt.ToString();
        TotalDollersNowText.text = TotalDollers.ToString();

        // Level 20 is the last, so the Next button is hidden; for any other level, GameManager is
        // asked to unlock using the current level number.
        if (LevelToPlay == 20)
        {
            NextBtn.SetActive(false);
        }

        else
        {
            GameManager.Instance.UnlockLevel(LevelToPlay);
            
        }

        LevelCompletePanel.SetActive(true);
        PlayPanel.SetActive(false);
    }
	public void OnGameOver()
	{
		AdsManager.Instance.ShowHeyzappadd();
		// Stops the countdown so it cannot call OnGameOver again; the string form only stops a
		// TimeCo started on this same component, which is how Player starts it.
		StopCoroutine("TimeCo");
        Time.timeScale = 0.0001f;
        GameOverPanel.SetActive(true);
        PlayPanel.SetActive(false);
    }
    public void OnNext()
    {
        // The static flag survives the scene load that follows.
        GameManager.FromNextLevel = true;
        SceneManager.LoadScene("Main");
    }
    public void OnRestart()
    {
        SceneManager.LoadScene("Play");
    }
    public void OnMain()
    {
        SceneManager.LoadScene("Loading");
    }
    /// <summary>
    /// Ticks once per scaled second. The post-decrement shows the value before it drops: from 100,
    /// the first tick shows 100 and leaves 99, and the last tick shows 1 and leaves 0. A near-zero
    /// time scale stalls these waits.
    /// </summary>
    public IEnumerator TimeCo()
    {
        while (LevelTime > 0)
        {
            yield return new WaitForSeconds(1f);
            timerText.text = (LevelTime--).ToString("0");
        }
        // Running out of time is a loss; the reason text is set before OnGameOver shows the panel.
        GameOverText.text = "Time Is Over";
        OnGameOver();
    }
    /// <summary>
    /// Cycles the steering mode on each call: neither flag set goes to steering wheel, wheel goes
    /// to accelerometer, and accelerometer goes back to neither. The button sprite shows the next
    /// mode in the cycle, and the Race and Brake buttons are re-anchored to suit. If both flags are
    /// set, no branch matches and nothing changes.
    /// </summary>
    public void ChangeControls()
    {
        
        if (!RCC_Settings.Instance.useSteeringWheelForSteering && !RCC_Settings.Instance.useAccelerometerForSteering)
        {
            RCC_Settings.Instance.useSteeringWheelForSteering = true;
            ChangeControlBtn.GetComponent<Image>().sprite = Tilt;
            RCC_Settings.Instance.useAccelerometerForSteering = false;
            // Wheel layout: both pedals are anchored bottom-right, 75 units in from the right
            // edge, with Race 200 units above Brake.
            Race.GetComponent<RectTransform>().anchorMax = new Vector2(1, 0);
            Race.GetComponent<RectTransform>().anchorMin = new Vector2(1, 0);
            Race.GetComponent<RectTransform>().pivot = new Vector2(1, 0f);
            Race.GetComponent<RectTransform>().anchoredPosition = new Vector2(-75f, 200f);
            Brake.GetComponent<RectTransform>().anchorMax = new Vector2(1, 0);
            Brake.GetComponent<RectTransform>().anchorMin = new Vector2(1, 0);
            Brake.GetComponent<RectTransform>().pivot = new Vector2(1f, 0f);
            Brake.GetComponent<RectTransform>().anchoredPosition = new Vector2(-75f, 0f);
        }
        else if (RCC_Settings.Instance.useSteeringWheelForSteering && !RCC_Settings.Instance.useAccelerometerForSteering)
        {
            Debug.Log("TIltOn");
            ChangeControlBtn.GetComponent<Image>().sprite = Arrows;
            RCC_Settings.Instance.useAccelerometerForSteering = true;
            RCC_Settings.Instance.useSteeringWheelForSteering = false;
            // Tilt layout: Race stays bottom-right but lower, at 25 units up, while Brake moves to
            // the bottom-left corner, 75 units in.
            Race.GetComponent<RectTransform>().anchorMax = new Vector2(1f, 0f);
            Race.GetComponent<RectTransform>().anchorMin = new Vector2(1f, 0f);
            Race.GetComponent<RectTransform>().pivot = new Vector2(1, 0f);
            Race.GetComponent<RectTransform>().anchoredPosition = new Vector2(-75f, 25f);
            Brake.GetComponent<RectTransform>().anchorMax = new Vector2(0f, 0f);
            Brake.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 0f);
            Brake.GetComponent<RectTransform>().pivot = new Vector2(0f, 0f);
            Brake.GetComponent<RectTransform>().anchoredPosition = new Vector2(75f, 0f);
        }
        else if (!RCC_Settings.Instance.useSteeringWheelForSteering && RCC_Settings.Instance.useAccelerometerForSteering)
        {
            ChangeControlBtn.GetComponent<Image>().sprite = Steering;
            RCC_Settings.Instance.useSteeringWheelForSteering = false;
            RCC_Settings.Instance.useAccelerometerForSteering = false;
            // Same pedal layout as the steering-wheel mode: both buttons bottom-right, with Race
            // above Brake.
            Race.GetComponent<RectTransform>().anchorMax = new Vector2(1, 0);
            Race.GetComponent<RectTransform>().anchorMin = new Vector2(1, 0);
            Race.GetComponent<RectTransform>().pivot = new Vector2(1, 0f);
            Race.GetComponent<RectTransform>().anchoredPosition = new Vector2(-75f, 200f);
            Brake.GetComponent<RectTransform>().anchorMax = new Vector2(1, 0);
            Brake.GetComponent<RectTransform>().anchorMin = new Vector2(1, 0);
            Brake.GetComponent<RectTransform>().pivot = new Vector2(1f, 0f);
            Brake.GetComponent<RectTransform>().anchoredPosition = new Vector2(-75f, 0f);
        }
    }
	/// <summary>
	/// Flips the saved sound preference and applies it at once through the global listener pause,
	/// keeping the button icon in step.
	/// </summary>
	public void SoundOnOff()
	{
		if (GameManager.Instance.GetSound())
		{
			AudioListener.pause = true;
			SoundButton.GetComponent<Image>().sprite = SoundOffSprite;
			GameManager.Instance.SoundOnOrOff(false);
		}
		else
		{
			AudioListener.pause = false;
			SoundButton.GetComponent<Image>().sprite = SoundOnSprite;
			GameManager.Instance.SoundOnOrOff(true);
		}
	}
}
