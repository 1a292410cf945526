/*
 * Drives the in-game HUD: score, waiting and landed block counts, and a "+N" popup. It finds the
 * Game object in Awake, and again lazily where it may be called earlier. needShow lets a popup
 * requested while the panel is hidden survive the next OnEnable, and OnDisable clears it.
 */
using UnityEngine;
using UnityEngine.UI;

public class GamePanel : BasePanel
{

    public Text txtScore;
    public Image sqaure1;
    public Image sqaure2;
    public GameObject addSquare1;
    public Text txtWaitSquareNum;
    public Text txtInSquareNum;
    public GameObject pauseGo;
    public GameObject endGo;
    Game game;
    bool needShow;
    void Awake()
    {
        game = FindObjectOfType<Game>();
    }
    void OnEnable()
    {
        base.OnEnable();
        // Hides the popup unless ShowAddNum ran since the last disable.
        if (!needShow)
        {
            addSquare1.SetActive(false);
        }
    }
    void OnDisable()
    {
        base.OnDisable();
        needShow = false;
    }
    //暂停游戏
    public void OnPause()
    {
        // Shows the pause UI only if the game was running.
        if (game.GamePause())
            pauseGo.SetActive(true);
    }
    public void UpdateTheme()
    {
        if (game == null)
            game = FindObjectOfType<Game>();
        sqaure1.color = Res.upColor[game.curTheme];
        txtWaitSquareNum.color = Res.upColor[game.curTheme];

        sqaure2.color = Res.downColor[game.curTheme];
        txtInSquareNum.color = Res.downColor[game.curTheme];
    }

    public void ShowAddNum(Vector3 worldPos , int addNum)
    {
        needShow = true;
        // This too may be called before Awake while the panel is inactive.
        if (game == null)
            game = FindObjectOfType<Game>();
        Vector2 canvasSize = transform.GetComponentInParent<Canvas>().transform.GetComponent<RectTransform>().sizeDelta;
        var viewpoint = Camera.main.WorldToViewportPoint(worldPos);

        // Maps viewport 0–1 onto canvas size: viewport (0.5, 0.25) on a 1080 × 1920 canvas gives
        // (540, 480). This lands on the block only if the popup is anchored at the canvas's
        // lower-left corner.
        addSquare1.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(canvasSize.x * viewpoint.x, canvasSize.y * viewpoint.y);

        // Toggling makes the popup's OnEnable run again even if it is already shown.
        addSquare1.SetActive(false);
        addSquare1.SetActive(true);
        addSquare1.GetComponentInChildren<Image>().color = Res.upColor[game.curTheme];
        addSquare1.GetComponentInChildren<Text>().text = string.Format("+{0}", addNum);
        addSquare1.GetComponentInChildren<Text>().color = Res.upColor[game.curTheme];

        AudioSystem.playEffect("newPoint");
    }
    void Update()
    {
        base.Update();
    }
}
