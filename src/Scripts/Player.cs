/*
 * Runs the bus's route for a level, starting from the level's start point. Trigger callbacks
 * detect holding still inside the first stop, passengers boarding, driving off-road and holding
 * still inside the final stop. A dwell counter shared by both stops fills PlayUI's slider;
 * reaching 50 opens the doors, freezes the bus and switches to the stop camera. Boarding ends once
 * every passenger has touched the bus, or after 15 seconds. That reveals the final stop and starts
 * PlayUI's countdown; dwelling at the final stop stops the countdown and reports completion a
 * second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class Player : MonoBehaviour
{
    /// <summary>
    /// Indexed by level number minus one, matching PlayUI.Levels.
    /// </summary>
    public Transform[] LevelBusStartingPoint;
    PlayUI playui;
    /// <summary>
    /// StopStay counts physics steps spent inside a stop trigger; PassengersInBus counts boarded
    /// passengers against Passenger.Length.
    /// </summary>
    int StopStay = 0,PassengersInBus;
    GameObject[] Passenger;
    GameObject StartStop, FinalStop;
GameObject[]tempdoor1,tempdoor2;
    void Start()
    {
        transform.position = LevelBusStartingPoint[GameManager.LevelNumberToPlay - 1].transform.position;
        transform.rotation = LevelBusStartingPoint[GameManager.LevelNumberToPlay - 1].transform.rotation;
        playui = (PlayUI)FindObjectOfType(typeof(PlayUI));
        // Tag lookups only find active objects, so these run before FinalStop is hidden below; it
        // is later shown again through the stored reference.
        Passenger = GameObject.FindGameObjectsWithTag("Passenger");
        Debug.Log(Passenger.Length);
        StartStop = GameObject.FindGameObjectWithTag("StartStop");
        FinalStop = GameObject.FindGameObjectWithTag("FinalStop");
        FinalStop.SetActive(false);
        tempdoor1 = GameObject.FindGameObjectsWithTag("D1");
        tempdoor2 = GameObject.FindGameObjectsWithTag("D2");



        // Passenger colliders start disabled, so no one can board before the bus has dwelled at
        // the first stop.
        foreach (GameObject a in Passenger)
        {
            a.GetComponent<BoxCollider>().enabled = false;
        }
    }
    public void OnTriggerEnter(Collider other)
    {
        // Boarding only counts while the first stop is still active; each passenger is counted
        // once because its collider is turned off and it is hidden.
        if (StartStop.activeInHierarchy && other.gameObject.CompareTag("Passenger"))
        {
            other.GetComponent<BoxCollider>().enabled = false;
            other.gameObject.SetActive(false);
            PassengersInBus++;
            // When the last passenger boards, the 15-second fallback is cancelled and departure
            // starts right away.
            if(PassengersInBus==Passenger.Length)
            {
                StopCoroutine("BackToBUsIfPassengersNotRide");
                StartCoroutine("WaitAndShowStop");
            }

		}
        // Touching any Offroad trigger ends the level as a loss.
        if (other.gameObject.CompareTag("Offroad"))
        {
            playui.GameOverText.text = "No Shortcuts";
            playui.OnGameOver();
        }

    }
    /// <summary>
    /// Closes the doors and waits two seconds, then hands control back: it releases the frozen
    /// rigidbody, restores the main camera, swaps the first stop for the final one and starts the
    /// countdown.
    /// </summary>
    IEnumerator WaitAndShowStop()
    {
        foreach(GameObject door in tempdoor1)
        {
            door.GetComponent<Animator>().SetBool("IsDoorOpen", false);
        }
        foreach (GameObject door in tempdoor2)
        {
            door.GetComponent<Animator>().SetBool("IsDoorOpen", false);
        }
        GetComponent<AudioSource>().Play();
        yield return new WaitForSeconds(2f);
        GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>().enabled = true;
        GameObject.FindGameObjectWithTag("StopCamera").GetComponent<Camera>().enabled = false;
        StartStop.SetActive(false);
        FinalStop.SetActive(true);
        playui.PlayPanel.SetActive(true);
        playui.TimerImage.SetActive(true);
        // Started on playui rather than here, so that PlayUI's own StopCoroutine("TimeCo") and the
        // call at the final stop below can stop it; string-named coroutines are only stopped by
        // the component that started them.
        playui.StartCoroutine("TimeCo");
    }
    /// <summary>
    /// Runs once per physics step while the bus is inside a trigger, so 50 steps is about one
    /// second at a 0.02 s fixed step and scales with the physics rate.
    /// </summary>
    public void OnTriggerStay(Collider other)
    {
        if (other.gameObject.CompareTag("StartStop"))
        {
            StopStay++;
            if (!playui.OnStopSlider.activeInHierarchy)
            {
                playui.OnStopSlider.SetActive(true);
            }
            playui.slider.value = StopStay;
            if (StopStay == 50)
            {
                GetComponent<AudioSource>().Play();
                // Disabling the stop's collider keeps later stay calls from counting again;
                // StopStay is reset below for the next stop.
                other.GetComponent<BoxCollider>().enabled = false;
                foreach (GameObject door in tempdoor1)
                {
                    door.GetComponent<Animator>().SetBool("IsDoorOpen", true);
                }
                foreach (GameObject door in tempdoor2)
                {
                    door.GetComponent<Animator>().SetBool("IsDoorOpen", true);
                }
                StopStay = 0;
                playui.slider.value = 0;
                playui.OnStopSlider.SetActive(false);
                foreach (GameObject a in Passenger)
                {
                    
                    a.GetComponent<BoxCollider>().enabled = true;
                    a.GetComponent<MoveTowardsBus>().PassengersWalk();
                }
                playui.PlayPanel.SetActive(false);

                // Clears the pressed state of every on-screen RCC control, so none stays reported
                // as pressed while the panel is hidden.
                RCC_UIController[] rcc = (RCC_UIController[])FindObjectsOfType(typeof(RCC_UIController));
                foreach (RCC_UIController controller in rcc)
                {
                    controller.pressing = false;
                }
                // Freezing position holds the bus at the stop while passengers walk to it;
                // rotation is left free.
                GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePosition;
                GameObject.FindGameObjectWithTag("StopCamera").GetComponent<Camera>().enabled = true;
                GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>().enabled = false;
                // Fallback: after 15 seconds the bus departs even if some passengers have not
                // boarded.
                StartCoroutine("BackToBUsIfPassengersNotRide");
            }
        }
        else if (other.gameObject.CompareTag("FinalStop"))
        {
            StopStay++;
            if (!playui.OnStopSlider.activeInHierarchy)
            {
                playui.OnStopSlider.SetActive(true);
            }
            playui.slider.value = StopStay;
            if (StopStay == 50)
            {
                GetComponent<AudioSource>().Play();
                other.GetComponent<BoxCollider>().enabled = false;
                foreach (GameObject door in tempdoor1)
                {
                    door.GetComponent<Animator>().SetBool("IsDoorOpen", true);
                }
                foreach (GameObject door in tempdoor2)
                {
                    door.GetComponent<Animator>().SetBool("IsDoorOpen", true);
                }
                // Stopping the countdown first freezes LevelTime at the seconds left, which
                // OnLevelComplete turns into the payout.
                playui.StopCoroutine("TimeCo");
                StopStay = 0;
                playui.slider.value = 0;
                playui.OnStopSlider.SetActive(false);
                GameObject[] tempPass = GameObject.FindGameObjectsWithTag("TwrdsMe");
                playui.PlayPanel.SetActive(false);
                RCC_UIController[] rcc = (RCC_UIController[])FindObjectsOfType(typeof(RCC_UIController));
                foreach (RCC_UIController controller in rcc)
                {
                    controller.pressing = false;
                }
                GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePosition;
                GameObject.FindGameObjectWithTag("StopCamera").GetComponent<Camera>().enabled = true;
                GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>().enabled = false;
                // Each passenger reappears at the bus door with its collider off, so it cannot
                // count as boarding. It then walks to a random TwrdsMe target; integer
                // Random.Range excludes its upper bound, so any index from 0 to Length-1 can be
                // picked.
                foreach (GameObject a in Passenger)
                {
                    a.transform.position = GameObject.FindGameObjectWithTag("BusDoor").transform.position;
                    a.GetComponent<BoxCollider>().enabled = false;
                    a.SetActive(true);
                    a.GetComponent<MoveTowardsBus>().NewTarget(tempPass[Random.Range(0, tempPass.Length)].transform);
                }
                // Waits one scaled second before the completion screen.
                StartCoroutine("LevelCmplt");
            }
        }
    }
    /// <summary>
    /// Leaving a stop before the count reaches 50 cancels the dwell: the slider is hidden and the
    /// count starts over on re-entry.
    /// </summary>
    public void OnTriggerExit(Collider other)
    {
        if (other.gameObject.CompareTag("StartStop") || other.gameObject.CompareTag("FinalStop"))
        {
            if (StopStay < 50)
            {
                if (playui.OnStopSlider.activeInHierarchy)
                {
                    playui.OnStopSlider.SetActive(false);
                }
                StopStay = 0;
            }
        }
    }
    IEnumerator BackToBUsIfPassengersNotRide()
    {
        yield return new WaitForSeconds(15f);
        StartCoroutine("WaitAndShowStop");
    }
    IEnumerator LevelCmplt()
    {
        yield return new WaitForSeconds(1f);
        playui.OnLevelComplete();
    }
}
