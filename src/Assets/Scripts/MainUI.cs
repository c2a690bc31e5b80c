/*
 * Drives the menu scene's panel flow from the main screen to bus selection, level selection,
 * environment selection and then a loading screen for the "Play" scene. Start restores saved
 * state: level button locks, the bought flags of buses 2 and 3, the sound setting, the money
 * balance and the environment locks. It then shows bus 1. GameManager static fields carry the
 * chosen bus, level and environment into the next scene. PlayerPrefs holds the money and the
 * purchase flags, and every purchase writes them straight away.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MainUI : MonoBehaviour
{
    /// <summary>
    /// Panels set in the Inspector; OnBack and the selection handlers hide one panel and show
    /// another to move through the menu.
    /// </summary>
    public GameObject LoadingPanel;
    public GameObject MainPanel;
    public GameObject LevelSlectionPanel;
    public GameObject EnvirnmentSelectionPanel;
    public GameObject BusSelectionPanel;
    /// <summary>
    /// Bus models; SelectBus keeps exactly one of them active for the preview.
    /// </summary>
    public GameObject Bus1, Bus2, Bus3;

    public GameObject Level4BuyText, Level7BuyText;
    public GameObject SelectBtn, Bus2UnlockImage, Bus2UnlockBtn, Bus3UnlockImage, Bus3UnlockBtn;

    public GameObject EarnMore;


    public Sprite SoundOnSprite;
    public Sprite SoundOffSprite;
    public Button SoundButton;
    public Button Bus1Btn, Bus2Btn, Bus3Btn;
    public Button NightEnvBtn, RainEnvBtn, SnowEnvBtn;
    /// <summary>
    /// Indexed from zero, so LevelButtons[3] and LevelButtons[6] are the fourth and seventh levels,
    /// which are tied to buying buses 2 and 3.
    /// </summary>
    public Button[] LevelButtons;
    public Slider LoadingSlider;
    public Text MainTotalDollersText;
    public Text BusTotalDollersText;

   

    /// <summary>
    /// Runs once when the menu loads; the sound, money and bus preview are restored here before the
    /// player can touch anything.
    /// </summary>
    void Start()
    {
        
        AdsManager.Instance.isinterstitialclicked = false;
        // A button is interactable only while GameManager.Instance.GetLevel for its index returns
        // true.
        for (int i = 0; i < LevelButtons.Length; i++)
        {
            if (GameManager.Instance.GetLevel(i))
            {
                LevelButtons[i].GetComponent<Button>().interactable = true;
            }
            else
            {
                LevelButtons[i].GetComponent<Button>().interactable = false;
                
            }

				
        }
        // Runs after the loop, so the bus 2 flag overrides whatever the loop set for
        // LevelButtons[3].
        if (PlayerPrefs.HasKey("Bus2BuyOrNot"))
        {
            if (PlayerPrefs.GetString("Bus2BuyOrNot").Equals("Yes"))
            {
                LevelButtons[3].interactable = true;
                Level4BuyText.SetActive(false);
            }
            else
            {
                LevelButtons[3].interactable = false;
                Level4BuyText.SetActive(true);
            }
        }
        else
        {
            // First run: the key is created as "No" and LevelButtons[3] keeps the state the loop
            // gave it; SelectBus and BuyBus read this key later.
            PlayerPrefs.SetString("Bus2BuyOrNot", "No");
        }

        if (PlayerPrefs.HasKey("Bus3BuyOrNot"))
        {
            if (PlayerPrefs.GetString("Bus3BuyOrNot").Equals("Yes"))
            {
                LevelButtons[6].interactable = true;
                Level7BuyText.SetActive(false);
            }
            else
            {
                LevelButtons[6].interactable = false;
                Level7BuyText.SetActive(true);
            }
        }
        else
        {
            PlayerPrefs.SetString("Bus3BuyOrNot", "No");
        }

        // Resets the time scale in case the player returned from a paused game scene.
        Time.timeScale = 1;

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



        // Set by another scene to skip the main screen; it is cleared first so that a later load
        // of the menu opens normally.
        if (GameManager.FromNextLevel)
        {
            GameManager.FromNextLevel = false;
            Debug.Log("fromNexct");
            OnPlayPressed();
        }

        // Both money labels always show the same saved balance.
        if (PlayerPrefs.HasKey("TotalDollers"))
        {
            MainTotalDollersText.text = PlayerPrefs.GetInt("TotalDollers").ToString();
            BusTotalDollersText.text = MainTotalDollersText.text;
           
        }
        else
        {
            // A new player starts with 100 dollars, so the first bus purchase, at 1000, is out of
            // reach.
            PlayerPrefs.SetInt("TotalDollers", 100);
            MainTotalDollersText.text = PlayerPrefs.GetInt("TotalDollers").ToString();
            BusTotalDollersText.text = MainTotalDollersText.text;
            
            
        }

        // The environment buttons unlock on GetLevel(2), GetLevel(4) and GetLevel(9); the child
        // Text stays visible only while a button is locked.
        if (GameManager.Instance.GetLevel(2))
        {
            NightEnvBtn.interactable = true;
			NightEnvBtn.GetComponentInChildren<Text>().enabled = false;

        } else {
            NightEnvBtn.interactable = false;
			NightEnvBtn.GetComponentInChildren<Text>().enabled = true;

        }



        if (GameManager.Instance.GetLevel(4))
        {
            RainEnvBtn.interactable = true;
			RainEnvBtn.GetComponentInChildren<Text>().enabled = false;
        } else {
            RainEnvBtn.interactable = false;
			RainEnvBtn.GetComponentInChildren<Text>().enabled = true;
        }



        if (GameManager.Instance.GetLevel(9))
        {
            SnowEnvBtn.interactable = true;
			SnowEnvBtn.GetComponentInChildren<Text>().enabled = false;
        } else {
            SnowEnvBtn.interactable = false;
			SnowEnvBtn.GetComponentInChildren<Text>().enabled = true;
        }


        // Ensures a valid GameManager.CurrentBus even if the player never picks a bus.
        SelectBus(1);
    }

    public void OnBack()
    {
        AdsManager.Instance.ShowStartApp();
        // Checks the deepest panel first, so each press moves back exactly one step: level to bus,
        // environment to level, bus to main.
        if (LevelSlectionPanel.activeInHierarchy)
        {
            LevelSlectionPanel.SetActive(false);
            BusSelectionPanel.SetActive(true);
        }
        else if (EnvirnmentSelectionPanel.activeInHierarchy)
        {
            LevelSlectionPanel.SetActive(true);
            EnvirnmentSelectionPanel.SetActive(false);
        }
        else if (BusSelectionPanel.activeInHierarchy)
        {
            MainPanel.SetActive(true);
            BusSelectionPanel.SetActive(false);
        }
    }

    //Main UI Manager
    public void OnPlayPressed()
    {
        BusSelectionPanel.SetActive(true);
        MainPanel.SetActive(false);
        
    }

    /// <summary>
    /// Stores the level chosen by the button's argument for the game scene, then moves on to
    /// choosing an environment.
    /// </summary>
    public void OnLevelSelected(int leveltoplay)
    {
        GameManager.LevelNumberToPlay = leveltoplay;
        LevelSlectionPanel.SetActive(false);
        EnvirnmentSelectionPanel.SetActive(true);
    }


    /// <summary>
    /// Three loaders race here: the async load, an interstitial ad after 2 seconds, and a forced
    /// load after 5 seconds.
    /// </summary>
    public void OnEnvirnmentSelected(string env)
    {
        GameManager.Envirnment = env;
        LoadingPanel.SetActive(true);
        StartCoroutine("LoadPlay");
        StartCoroutine("LoadInterstial");
        // Loads the scene synchronously after 5 seconds, whatever state the async load is in.
        Invoke("LoadIfAdNotShow", 5);
    }

    /// <summary>
    /// Loads "Play" in the background and holds it back from activating until the load is ready and
    /// the interstitial flag is set.
    /// </summary>
    IEnumerator LoadPlay()
    {
        AsyncOperation ao = Application.LoadLevelAsync("Play");
        // With activation held, Unity stops reporting progress at 0.9, which is why 0.9 counts as
        // fully loaded below.
        ao.allowSceneActivation = false;

        while (!ao.isDone)
        {

            // Scales 0 to 0.9 onto 0 to 1; for example, a progress of 0.45 gives 0.5, and the
            // slider shows 50.
            float progress = Mathf.Clamp01(ao.progress / 0.9f);
            LoadingSlider.value = progress * 100f;

            // Both conditions must hold; the flag was reset to false in Start, so it has to be set
            // again after the menu opens.
            if (ao.progress >= 0.9f && AdsManager.Instance.isinterstitialclicked)
                ao.allowSceneActivation = true;

            yield return null;
        }
    }

    /// <summary>
    /// Called by name through Invoke, so renaming it would break the 5 second fallback silently.
    /// </summary>
    void LoadIfAdNotShow()
    {
        Application.LoadLevel("Play");
    }

    /// <summary>
    /// The 2 second delay gives the loading panel time to appear before the ad shows.
    /// </summary>
    IEnumerator LoadInterstial()
    {
        yield return new WaitForSeconds(2f);
        AdsManager.Instance.ShowInterstitial();
    }

    /// <summary>
    /// Toggles the state GameManager holds and keeps the button sprite and AudioListener.pause
    /// matched to it.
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

    /// <summary>
    /// Moves from bus selection to level selection.
    /// </summary>
    public void aftertaxiselected()
    {
        LevelSlectionPanel.SetActive(true);
        BusSelectionPanel.SetActive(false);
    }

    /// <summary>
    /// Bus numbers other than 1, 2 or 3 only set GameManager.CurrentBus and leave the preview as it
    /// was.
    /// </summary>
    public void SelectBus(int busno)
    {
        GameManager.CurrentBus = busno;

        // The chosen bus's button is disabled to mark it as current, and the other two are
        // enabled.
        if (busno == 1)
        {
            Bus1.SetActive(true);
            Bus1Btn.interactable = false;
            Bus2Btn.interactable = true;
            Bus3Btn.interactable = true;

            Bus2.SetActive(false);
            Bus3.SetActive(false);
            SelectBtn.SetActive(true);
            Bus3UnlockImage.SetActive(false);
            Bus2UnlockBtn.SetActive(false);

        }
        else if (busno == 2)
        {
            Bus2.SetActive(true);
            Bus2Btn.interactable = false;
            Bus1Btn.interactable = true;
            Bus3Btn.interactable = true;

            Bus1.SetActive(false);
            Bus3.SetActive(false);

            // SelectBtn appears only for a bought bus; otherwise the matching unlock control
            // replaces it.
            if (PlayerPrefs.GetString("Bus2BuyOrNot").Equals("Yes"))
            {
                SelectBtn.SetActive(true);
                Bus2UnlockBtn.SetActive(false);
                Bus3UnlockImage.SetActive(false);
            }
            else
            {
                SelectBtn.SetActive(false);
                Bus2UnlockBtn.SetActive(true);
                Bus3UnlockImage.SetActive(false);
            }

        }
        else if (busno == 3)
        {
            Bus3.SetActive(true);
            Bus3Btn.interactable = false;
            Bus2Btn.interactable = true;
            Bus1Btn.interactable = true;

            Bus2.SetActive(false);
            Bus1.SetActive(false);

            if (PlayerPrefs.GetString("Bus3BuyOrNot").Equals("Yes"))
            {
                SelectBtn.SetActive(true);
                Bus2UnlockBtn.SetActive(false);
                Bus3UnlockImage.SetActive(false);
            }
            else
            {
                SelectBtn.SetActive(false);
                Bus3UnlockImage.SetActive(true);
                Bus2UnlockBtn.SetActive(false);
            }
        }

    }

    /// <summary>
    /// Bus 2 costs 1000 and bus 3 costs 1500; for example, a balance of 1200 buys bus 2 and leaves
    /// 200, but it cannot buy bus 3.
    /// </summary>
    public void BuyBus(int busno)
    {
        if (busno.Equals(2))
        {
            // The balance is read again from PlayerPrefs instead of a cached field, so the check
            // always uses the saved amount.
            if (PlayerPrefs.GetInt("TotalDollers") >= 1000)
            {
                PlayerPrefs.SetInt("TotalDollers", PlayerPrefs.GetInt("TotalDollers") - 1000);
                BusTotalDollersText.text = PlayerPrefs.GetInt("TotalDollers").ToString();
                PlayerPrefs.SetString("Bus2BuyOrNot", "Yes");
                MainTotalDollersText.text = BusTotalDollersText.text;
                LevelButtons[3].interactable = true;
                Level4BuyText.SetActive(false);
                Bus2UnlockBtn.SetActive(false);
                SelectBtn.SetActive(true);
            }
            else
            {
                // Not enough money: shows the EarnMore notice briefly and changes nothing.
                StartCoroutine("EarnMoreDollers");
            }
        }
        else if (busno.Equals(3))
        {
            if (PlayerPrefs.GetInt("TotalDollers") >= 1500)
            {
                PlayerPrefs.SetInt("TotalDollers", PlayerPrefs.GetInt("TotalDollers") - 1500);
                BusTotalDollersText.text = PlayerPrefs.GetInt("TotalDollers").ToString();
                PlayerPrefs.SetString("Bus3BuyOrNot", "Yes");
                MainTotalDollersText.text = BusTotalDollersText.text;
                LevelButtons[6].interactable = true;
                Level7BuyText.SetActive(false);
                Bus3UnlockBtn.SetActive(false);
                SelectBtn.SetActive(true);
            }
            else
            {
                StartCoroutine("EarnMoreDollers");
            }

        }
    }

    /// <summary>
    /// Shows the notice for 2 seconds; several quick failed purchases start overlapping coroutines,
    /// and the first one to finish hides the notice.
    /// </summary>
    IEnumerator EarnMoreDollers()
    {
        Debug.Log("In");
        EarnMore.SetActive(true);
        yield return new WaitForSeconds(2f);
        EarnMore.SetActive(false);
    }

    /// <summary>
    /// Opens the game's store page in the platform's browser or store app.
    /// </summary>
    public void RateUs()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.examplestudio.hill.bus.simulator.game");
    }

    public void MoreGames()
    {
        Application.OpenURL("https://play.google.com/store/apps/developer?id=Example+Studio");
    }
}
