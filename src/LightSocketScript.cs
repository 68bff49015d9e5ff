/*
 * A light socket grabs a dynamic light bulb that enters its trigger, fixes the bulb in place, and
 * switches it on or off when LightController calls Power. When Power runs, the sprite and the
 * connection line's colour change with it, if a connection is set. A highlight sprite fades in
 * while selected and fades out otherwise. After seating a bulb, the socket asks the
 * LightController to re-send power, so the new bulb takes on the current light state.
 */
using UnityEngine;
using UnityEngine.UI;

public class LightSocketScript : MonoBehaviour
{
    Rigidbody2D rb2d;
    PlayerActions playerActions;
    PlayerState playerState;
    LightController Lights;
    PolygonCollider2D lightArea;
    Transform dynEnv;
    public float plugInForce = 100;

    public GameObject bulbInside;
    public Vector2 bulbOffset;

    public float coolDownTime;
    float coolDown;
    public bool global;

    public bool selected;

    SpriteRenderer spriteRenderer;

    [Header("Sprites")]
    public Sprite onSprite;
    public Sprite offSprite;

    public Color connectionOn;
    public Color connectionOff;

    public float highlightSpeed = 7;
    public Vector3 highlightOffset;

    GameObject highlight;
    public float alphaT;
    float maxAlpha;
    float minAlpha = 0;

    public Transform connection;

    void Start()
    {
        rb2d = GetComponent<Rigidbody2D>();

        playerActions = GameObject.Find("Player").GetComponent<PlayerActions>();
        playerState = GameObject.Find("Player").GetComponent<PlayerState>();

        Lights = GameObject.Find("GlobalLightManager").GetComponent<LightController>();

        spriteRenderer = GetComponent<SpriteRenderer>();
        highlight = transform.Find("Highlight").gameObject;

        // The highlight's authored alpha becomes the peak for the fade, and then the highlight is
        // hidden.
        maxAlpha = highlight.GetComponent<SpriteRenderer>().color.a;

        highlight.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, minAlpha);
    }

    void Update()
    {
        LerpHighlight();

        // Counts down by frame time. Once it drops below zero, the next frame clamps it to 0.
        if (coolDown > 0)
        {
            coolDown -= Time.deltaTime;
        }

        else if (coolDown < 0)
        {
            coolDown = 0;
        }

    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(transform.position, (Vector2)transform.position + bulbOffset);
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        // Accepts only an empty socket and an object tagged Light_Bulb with a dynamic Rigidbody2D,
        // so a bulb already seated is never grabbed twice.
        if (bulbInside == null && coll.gameObject.tag == "Light_Bulb" && coll.gameObject.GetComponent<Rigidbody2D>() != null && coll.gameObject.GetComponent<Rigidbody2D>().bodyType == RigidbodyType2D.Dynamic)
        {
            BulbIn(coll.gameObject);
        }
    }

    void BulbIn(GameObject bulb)
    {
        // Disables only the first CircleCollider2D on the bulb, then removes gravity and motion
        // and freezes the body.
        bulb.GetComponents<CircleCollider2D>()[0].enabled = false;
        bulb.GetComponent<Rigidbody2D>().gravityScale = 0;
        bulb.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        bulb.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeAll;

        // Places the bulb at bulbOffset from the socket, the same offset the yellow gizmo line
        // shows.
        bulb.transform.position = (Vector2)transform.position + bulbOffset;
        bulb.transform.eulerAngles = new Vector3(0, 0, 0);

        bulb.GetComponent<BulbController>().Select(false);
        // Takes the bulb out of the player's hands.
        playerActions.pickUp = null;
        bulbInside = bulb;
        bulbInside.GetComponent<BulbController>().SetSocket(gameObject);
        // A global socket receives areOn here, so its new bulb lights at once if the lights are
        // on. A non-global socket's bulb is not powered by this call.
        Lights.Power();

        Select(false);
    }

    public void Power(bool power)
    {
        ChangeColor(power);

        if (power)
        {
            TurnOn();
        }
        else
        {
            TurnOff();
        }
    }

    public void TurnOn()
    {
        if (bulbInside != null)
        {
            bulbInside.GetComponent<BulbController>().TurnOn();
        }
    }

    public void TurnOff()
    {
        if (bulbInside != null)
        {
            bulbInside.GetComponent<BulbController>().TurnOff();
        }
    }

    /// <summary>
    /// Switches the bulb off before dropping the reference, otherwise TurnOff could no longer reach
    /// it.
    /// </summary>
    public void BulbOut()
    {
        TurnOff();

        bulbInside = null;
    }

    void ChangeColor(bool isOn)
    {
        // Without a connection, the sprite is not swapped either.
        if (!connection)
            return;
        connection.GetComponent<LineRenderer>().startColor = (!isOn) ? connectionOff : connectionOn;
        connection.GetComponent<LineRenderer>().endColor = (!isOn) ? connectionOff : connectionOn;
        spriteRenderer.sprite = (!isOn) ? offSprite : onSprite;
    }

    public void Select(bool s)
    {
        selected = s;
    }

    void LerpHighlight()
    {
        // Keeps the highlight at 180 degrees every frame, whatever the socket's own rotation.
        highlight.transform.eulerAngles = new Vector3(0, 0, 180);

        // alphaT moves highlightSpeed per second toward 1 while selected and toward 0 otherwise;
        // at 7, a full fade takes about 0.14 s.
        if (selected)
        {
            if (alphaT < 1)
            {
                alphaT += highlightSpeed * Time.deltaTime;
            }
            else
            {
                alphaT = 1;
            }
        }
        else 
        {
            if (alphaT > 0)
            {
                alphaT -= highlightSpeed * Time.deltaTime;
            }
            else
            {
                alphaT = 0;
            }
        }
        
        // Maps alphaT onto minAlpha to maxAlpha. For example, with maxAlpha 0.8 and alphaT 0.5,
        // the alpha is 0.4.
        highlight.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, minAlpha + alphaT * (maxAlpha - minAlpha));
    }
}
