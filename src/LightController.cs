/*
 * Keeps one global lights-on/off state and pushes it to the light and electro sockets in the
 * scene, checks each frame whether every socket holds a lit bulb, and counts fast repeated
 * switches. Start gathers the sockets and applies the first state. Update reads the Switch input
 * and calls Switch, which toggles areOn and runs UpdateLight, which then calls Power. Enough fast
 * toggles call Flicker, which sends enemies away. When every bulb is lit, the camera pans to the
 * door once, and the Interact button inside the door hands the door's next scene to the Game
 * Manager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LightController : MonoBehaviour
{
    [Header("LIGHTS")]
    [Tooltip("Die wichtigste Variable im Spiel! Ist das Licht an oder aus?")]
    public bool areOn;
    /// <summary>
    /// Every socket found under AllLightSockets; staticLightSockets holds only those among them
    /// whose global flag is set.
    /// </summary>
    List<LightSocketScript> lightSockets;
    List<ElectroSocketScript> electroSockets;
    List<LightSocketScript> staticLightSockets;

    [Space(5)]
    [Tooltip("Die Maximale Zeit in Sekunden, die zwischen 2 Switches erfolgen darf, um timesSwitched hochzuzählen")]
    public float maxFlickerTime = 0.2f;  //Wie viel Zeit darf zwischen switches vergehen
    [Tooltip("Wie oft man hin und her flickern muss, um die Flicker Aktion auszulösen")]
    public int enoughTimes = 5;            //Wie oft muss flicker ausgeführt werden
    /// <summary>
    /// True only while the Switch axis reads exactly 0, so holding the button toggles once and a
    /// new toggle needs a release first.
    /// </summary>
    bool buttonUp = true;
    /// <summary>
    /// Makes the camera pan to the door happen only the first time every bulb is lit.
    /// </summary>
    bool won = false;

    private bool startCounting;
    private float countSinceSwitch;
    private int timesSwitched;

    private Transform dynEnv;
    private Transform allElectroSockets;
    private Transform allLightSockets;
    private Transform staticLight;
    private PlayerState playerState;
    private GameObject player;
    private SpriteRenderer spotlightSprite;

    public bool InDoor;

    public bool GetPower()
    {
        return areOn;
    }

    void Start()
    {
        

        allElectroSockets = GameObject.Find("AllElectroSockets").transform;
        allLightSockets = GameObject.Find("AllLightSockets").transform;

        player = GameObject.Find("Player");
        playerState = player.GetComponent<PlayerState>();

        lightSockets = new List<LightSocketScript>();
        staticLightSockets = new List<LightSocketScript>();

        // Only children that have a child named Light_Socket are collected, in child order.
        foreach (Transform lSocketDaddy in allLightSockets)
        {
            Transform lSocketTransform = lSocketDaddy.Find("Light_Socket");
            if (lSocketTransform != null)
            {
                lightSockets.Add(lSocketTransform.GetComponent<LightSocketScript>());
                if (lightSockets[lightSockets.Count - 1].global) staticLightSockets.Add(lightSockets[lightSockets.Count - 1]);
            }
        }
        UpdateLight();
    }

    void Update()
    {

        //Spotlight des Spielers an und ausstellen
        if (player.transform.Find("Spotlight"))
            player.transform.Find("Spotlight").gameObject.SetActive(!areOn);

        // Needs at least two AudioSources on the main camera; the second one plays only while the
        // lights are on.
        Camera.main.GetComponents<AudioSource>()[1].enabled = areOn;

        int counter = 0;
        foreach (LightSocketScript lightSocket in lightSockets)
        {
            if (lightSocket.bulbInside != null)
            {
                
                if (lightSocket.bulbInside.GetComponent<BulbController>().isOn)
                {
                    counter++;
                }
            }
        }
        // With no sockets collected, 0 equals 0, so this branch runs on the first frame.
        if(counter == lightSockets.Count && !won)
        {
            won = true;
            Camera.main.gameObject.GetComponent<CameraControler>().PanTo(GameObject.Find("Door").transform, 3);
            print("Win");
        }
        if(counter == lightSockets.Count && InDoor && Input.GetButton("Interact"))
        {
            print(counter + " / " + lightSockets.Count);
            // The scene name comes from the door the player is touching, read through
            // PlayerState.collidingDoor.
            GameObject.Find("Game Manager").SendMessage("Win", player.GetComponent<PlayerState>().collidingDoor.GetComponent<DoorScript>().nextScene);
        }

        if (Input.GetAxis("Switch") == 0)
        {
            buttonUp = true;
        }
        // Fires only on an exact axis value of 1, and buttonUp limits it to once per press.
        if (Input.GetAxis("Switch") == 1 && buttonUp)
        {
            buttonUp = false;

            Switch();

        }
        if (startCounting == true)
        {
            countSinceSwitch += Time.deltaTime;
        }

        //Nach x Sekunden (Editor) wird der Zähler wieder auf Null gesetzt.
        if (countSinceSwitch >= maxFlickerTime)
        {
            // A gap of maxFlickerTime or more with no switch clears the streak and stops the
            // timer.
            countSinceSwitch = 0f;
            startCounting = false;
            timesSwitched = 0;
        }
    }


    /// <summary>
    /// The timer starts at 0, so the first press counts as 1. With maxFlickerTime 0.2 and
    /// enoughTimes 5, the fifth press that each comes within 0.2 s of the one before runs Flicker.
    /// </summary>
    void Switch()
    {
        startCounting = true;

        if (countSinceSwitch < maxFlickerTime)
        {
                countSinceSwitch = 0f;
                timesSwitched += 1;
        }

        if (timesSwitched >= enoughTimes)
        {
            print("Flicker");
            Flicker();
        }

        // The toggle runs after Flicker, so the press that triggers a flicker also switches the
        // lights.
        areOn = !areOn;
        UpdateLight();
    }

    /// <summary>
    /// Sends GoAway to every object tagged Enemy and clears the streak, so the next flicker needs a
    /// full new run of presses.
    /// </summary>
    void Flicker()
    {
        for (int i = 0; i < GameObject.FindGameObjectsWithTag("Enemy").Length; i++)
        {
            GameObject.FindGameObjectsWithTag("Enemy")[i].SendMessage("GoAway");
        }

        countSinceSwitch = 0f;
        startCounting = false;
        timesSwitched = 0;
    }

    void UpdateLight()
    {
        foreach (LightSocketScript lightSocket in staticLightSockets)
        {
            lightSocket.Power(areOn);
        }

        if (areOn)
        {

            for (int l = 0; l < lightSockets.Count; l++)
            {
                if (lightSockets[l].global)
                {
                    lightSockets[l].Power(true);
                }
            }

        }
        else
        {
            for (int l = 0; l < lightSockets.Count; l++)
            {
                // TurnOff only switches off the bulbs. Socket sprites and connection colours keep
                // their last state.
                lightSockets[l].TurnOff();
            }
        }
        //Prüfe alle Electrosockets mit Power
        Power();
    }

    /// <summary>
    /// Public because LightSocketScript.BulbIn calls it. It re-sends areOn to electro sockets in
    /// G_OUT mode and to the global light sockets.
    /// </summary>
    public void Power()
    {
        foreach (Transform electroSocketBase in allElectroSockets)
        {
            if (electroSocketBase.gameObject.GetComponent<ElectroSocketScript>().socketMode == ElectroSocketScript.SocketMode.G_OUT)
                electroSocketBase.SendMessage("Power", areOn);
        }
        foreach (LightSocketScript lightSocket in staticLightSockets)
        {
            print(lightSocket.gameObject.name);
            lightSocket.Power(areOn);
        }
    }
}
