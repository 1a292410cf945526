/*
 * Each block runs its per-frame logic from the Game's onInvokeUpdate event, subscribing in Start
 * and unsubscribing in OnDestroy. A free block that comes to rest is locked as kinematic,
 * recoloured and passed to game.InsertBlock. BlockSelf instead starts a countdown after which the
 * block is flung sideways under gravity and detached. Any block that drops below a camera-derived
 * line is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(SpriteRenderer))]
[ExecuteInEditMode, DisallowMultipleComponent]
public class MoveBlock : MonoBehaviour
{
    private Rigidbody2D mRig;
    private Game game;
    private Vector2 targetPos;
    private bool needRemove;
    private float rmDelay;

    private SpriteRenderer m_SpriteRenderer;
    private SpriteRenderer spriteRenderer
    {
        get
        {
            if (m_SpriteRenderer == null)
                m_SpriteRenderer = GetComponent<SpriteRenderer>();
            return m_SpriteRenderer;
        }
    }

    // Use this for initialization
    void Start ()
    {
        mRig = GetComponent<Rigidbody2D> ();
        game = Object.FindObjectOfType<Game> ();
        game.onInvokeUpdate += InvokeUpdate;
    }

    void OnDestroy()
    {
        if (game != null)
        {
            game.onInvokeUpdate -= InvokeUpdate;
        }
    }

    public bool isLock()
    {
        // The kinematic flag doubles as the lock state; InvokeUpdate sets it once a falling block
        // goes to sleep.
        return mRig.isKinematic;
    }

    public void UpdateTheme()
    {
        // Locked blocks take downColor and free ones upColor, both indexed by the current theme.
        GetComponentInChildren<SpriteRenderer> ().color = mRig.isKinematic?Res.downColor[game.curTheme]:Res.upColor[game.curTheme];
    }

    public void BlockSelf()
    {
        var maxDelay = game.curHeight / 10f;
        needRemove = true;
        // Delay is curHeight/10 scaled by how far below curHeight the block sits. With curHeight
        // 20 and y 5, that gives 2 - 0.25*2 = 1.5 seconds. At or above curHeight, or while
        // curHeight is 0, there is no positive delay, and the block is flung on the next update.
        rmDelay = maxDelay - transform.position.y / game.curHeight * maxDelay;
        // Negated so that NaN also fails: with curHeight 0 the formula gives NaN, and epsilon
        // keeps the countdown branch reachable.
        if (!(rmDelay > 0))
            rmDelay = float.Epsilon;
    }

    protected void OnCollisionEnter2D(Collision2D col)
    {
    }

    void InvokeUpdate(float timDelta)
    {
        if (needRemove)
        {
            if (rmDelay > 0)
            {
                rmDelay -= timDelta;
                // The fling runs once, since rmDelay is no longer positive afterwards.
                if (rmDelay <= 0)
                {
                    gameObject.layer = 0;
                    mRig.gravityScale = 4f;
                    mRig.isKinematic = false;
                    // A block at local x 0 picks a side at random, because Random.Range(0,2)
                    // returns 0 or 1.
                    if (transform.localPosition.x == 0)
                        mRig.velocity = Random.Range(0,2)==1? new Vector2 (6, 12): new Vector2(-6, 12);
                    else 
                        mRig.velocity = transform.localPosition.x > 0 ? new Vector2 (6, 12) : new Vector2(-6, 12);
                    transform.SetParent (null);
                }
            }
        }
        else if (mRig.IsSleeping () && !mRig.isKinematic)
        {
            mRig.isKinematic = true;
            GetComponent<SpriteRenderer> ().color = Res.downColor [game.curTheme];
            game.InsertBlock (gameObject);
        }

        // Example: orthographicSize 5 and aspect 0.5 give a cutoff of y <= -4.
        if (transform.position.y <= -Camera.main.orthographicSize * 2 / Camera.main.aspect * 0.2f)
        {
            // Blocks flagged by BlockSelf skip game.RemoveBlock and are only destroyed.
            if (!needRemove)
            {
                game.RemoveBlock (gameObject);
            }
            Destroy (gameObject);
        }
    }
}
