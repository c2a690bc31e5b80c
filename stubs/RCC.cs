// Stand-in for Realistic Car Controller, an Asset Store package: its settings (one for the whole run)
// and its UI pedal buttons, with only the members that the game uses.
using UnityEngine;

public class RCC_Settings
{
    public static RCC_Settings Instance = new RCC_Settings();
    public bool useSteeringWheelForSteering;
    public bool useAccelerometerForSteering;
}

public class RCC_UIController : MonoBehaviour
{
    public bool pressing;
}
