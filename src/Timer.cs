using UnityEngine;

/// <summary>
/// Counts frame time toward a fixed limit; call Tick once per frame.
/// </summary>
public class Timer {

    private float timePassed;
    private float timeLimit;

    public Timer(float duration)
    {
        timeLimit = duration;
        timePassed = 0;
    }

    //returns true, if specified time has passed
    public bool Tick()
    {
        timePassed += Time.deltaTime;    
        // Stays true after the limit passes; there is no reset.
        return timePassed >= timeLimit;
    }


	
}
