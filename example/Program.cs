// The host's part, as the Unity player would do it with the scene file: builds the scene in code,
// then runs frames of 1/60 s on typed commands, one a line.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Scene
{
    /// <summary>
    /// Every Engine.Frame call in this scene advances time by this step, so 60 frames make one
    /// second of game time at timeScale 1.
    /// </summary>
    public const float FRAME = 1f / 60;
    /// <summary>
    /// The base and the falling blocks sit on these layers; the collision setup below leaves layer
    /// 8 against 9 colliding while 9 against 9 does not.
    /// </summary>
    const int BASE_LAYER = 8, BLOCK_LAYER = 9;

    public Game game;
    public GamePanel gamePanel;
    public EndPanel endPanel;
    public AudioSystem audioSystem;
    public AudioPlayer audioPlayer;
    public VectorAdsInstance ads;

    public Scene()
    {
        // Empties the engine's object, destroy and coroutine lists and zeroes the clocks, so a
        // second Scene does not run among the objects of the first.
        Engine.Reset();
        // Built under an inactive root with every field set, then woken at once, as a loaded scene.
        GameObject root = new GameObject("Scene");
        // AddComponent sends Awake and OnEnable at once only when the object is active in the
        // hierarchy, so with the root off each behaviour waits until every reference below is
        // wired.
        root.SetActive(false);

        GameObject gameGO = Add(root, "Game");
        game = gameGO.AddComponent<Game>();
        gameGO.AddComponent<TouchBase>();

        GameObject cam = Add(root, "Main Camera");
        cam.AddComponent<Camera>();
        cam.AddComponent<CamColorTo>();

        // The base's top is at y 0.
        GameObject baseGO = Add(root, "Base");
        baseGO.layer = BASE_LAYER;
        game.baseBlock = baseGO.AddComponent<Rigidbody2D>();
        game.baseBlock.isKinematic = true;
        BoxCollider2D baseCollider = baseGO.AddComponent<BoxCollider2D>();
        baseCollider.size = new Vector2(1.5f, 0.5f);
        // A 0.5 high box centred 0.25 below the object spans y -0.5 to 0, which puts its top at
        // the object's own y.
        baseCollider.offset = new Vector2(0, -0.25f);
        GameObject baseSprite = Add(baseGO, "Sprite");
        // The sprite is centred where the collider is and given the same size, so what is drawn
        // matches what blocks land on.
        baseSprite.transform.localPosition = new Vector3(0, -0.25f);
        SpriteRenderer baseRenderer = baseSprite.AddComponent<SpriteRenderer>();
        baseRenderer.size = baseCollider.size;
        // Theme 0 of the floor-and-tower colours.
        baseRenderer.color = Res.downColor[0];

        // The block template stays inactive when the root is switched on, because children whose
        // activeSelf is false are skipped, so its MoveBlock gets no Awake or Update from this
        // scene.
        game.moveBlock = Add(root, "Block");
        game.moveBlock.layer = BLOCK_LAYER;
        game.moveBlock.SetActive(false);
        game.moveBlock.AddComponent<SpriteRenderer>();
        game.moveBlock.AddComponent<BoxCollider2D>();
        game.moveBlock.AddComponent<Rigidbody2D>();
        game.moveBlock.AddComponent<MoveBlock>();

        game.line = Add(root, "Line");
        game.line.SetActive(false);
        Add(game.line, "Label").AddComponent<TextMeshPro>();

        // Passing rect makes the transform a RectTransform, which the cast below needs; with a
        // plain Transform the cast would throw.
        GameObject canvas = Add(root, "Canvas", true);
        canvas.AddComponent<Canvas>();
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1080, 1920);

        GameObject panel = Add(canvas, "GamePanel", true);
        panel.SetActive(false);
        // Game and Scene hold the same GamePanel; the commands click and read it through Scene's
        // field.
        game.gamePanel = gamePanel = panel.AddComponent<GamePanel>();
        gamePanel.txtScore = Add(panel, "Score", true).AddComponent<Text>();
        gamePanel.sqaure1 = Add(panel, "WaitIcon", true).AddComponent<Image>();
        gamePanel.txtWaitSquareNum = Add(panel, "Wait", true).AddComponent<Text>();
        gamePanel.sqaure2 = Add(panel, "InIcon", true).AddComponent<Image>();
        gamePanel.txtInSquareNum = Add(panel, "In", true).AddComponent<Text>();
        // The popup's Text is on a child, and Show finds it with GetComponentInChildren because
        // the popup object itself carries only an Image.
        gamePanel.addSquare1 = Add(panel, "AddNum", true);
        gamePanel.addSquare1.AddComponent<Image>();
        Add(gamePanel.addSquare1, "Text", true).AddComponent<Text>();
        // The pause panel and the end marker start hidden; they sit under the game panel, so they
        // count as shown only while it is shown too.
        gamePanel.pauseGo = Add(panel, "PausePanel", true);
        gamePanel.pauseGo.SetActive(false);
        gamePanel.endGo = Add(panel, "End", true);
        gamePanel.endGo.SetActive(false);

        GameObject end = Add(canvas, "EndPanel", true);
        end.SetActive(false);
        game.endPanel = endPanel = end.AddComponent<EndPanel>();
        endPanel.switchAnim = end.AddComponent<Animator>();
        endPanel.txtScore = Add(end, "Score", true).AddComponent<Text>();
        endPanel.txtBestScore = Add(end, "Best", true).AddComponent<Text>();
        endPanel.btnVideo = Add(end, "Video", true);
        endPanel.gameGO = panel;

        GameObject audio = Add(root, "AudioSystem");
        AudioSource music = audio.AddComponent<AudioSource>();
        // Load gives null when the file is missing, and a null clip keeps isPlaying false, so Show
        // then reports the music as stopped.
        music.clip = (AudioClip)Resources.Load("music/bgm");
        music.loop = true;
        audioSystem = audio.AddComponent<AudioSystem>();
        audioSystem.musicAS = music;
        audioPlayer = Add(root, "AudioPlayer").AddComponent<AudioPlayer>();
        ads = Add(root, "VectorAds").AddComponent<VectorAdsInstance>();

        // Flung blocks (layer 0) hit nothing; falling blocks land only on the base and the tower.
        for (int i = 0; i < 32; i++)
            Physics2D.IgnoreLayerCollision(0, i);
        Physics2D.IgnoreLayerCollision(BLOCK_LAYER, BLOCK_LAYER);

        // Switching the root on wakes the whole tree in one pass, and the frame after it runs
        // every Start, so the first command meets a scene past its Start calls.
        root.SetActive(true);
        Engine.Frame(FRAME);
    }

    static GameObject Add(GameObject parent, string name, bool rect = false)
    {
        // The transform type is fixed when the object is built, so UI objects ask for a
        // RectTransform here; SetParent keeps the world position, so the child stays at the world
        // origin.
        GameObject go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }

    public void Wait(float seconds)
    {
        // Runs frames until the summed steps reach seconds: wait 0.5 runs about 30 frames, and 0
        // or less runs none.
        for (float t = 0; t < seconds; t += FRAME)
            Engine.Frame(FRAME);
    }

    // Blocks in the air, not yet caught nor flung.
    public List<MoveBlock> Falling()
    {
        // Only active blocks are listed, so the inactive template never appears.
        return Engine.Active<MoveBlock>().Where(b => !b.GetComponent<Rigidbody2D>().isKinematic && b.gameObject.layer != 0).ToList();
    }

    public int Tower()
    {
        // Counts only blocks whose direct parent is the base; a block parented to another block is
        // not counted.
        return Engine.Active<MoveBlock>().Count(b => b.transform.parent == game.baseBlock.transform);
    }

    public float ScreenX(Vector3 world)
    {
        // Viewport x runs from 0 to 1 across the view, so a block at the centre of the view gives
        // half of Screen.width.
        return Camera.main.WorldToViewportPoint(world).x * Screen.width;
    }

    // A button takes clicks only while it is shown.
    static string Click(GameObject button, Action onClick)
    {
        // activeInHierarchy, so a button under a hidden panel also counts as not shown.
        if (!button.activeInHierarchy)
            return button.name + " is not shown";
        onClick();
        return "";
    }

    public string Run(string line)
    {
        // Main passes only trimmed, non-blank lines, so word[0] exists; a missing argument throws
        // IndexOutOfRangeException and a bad number FormatException, both caught in Main.
        string[] word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (word[0])
        {
            case "wait":
                Wait(float.Parse(word[1]));
                return "";
            case "touch":
                // Two frames: one with the button down at x and half the screen height, then one
                // with it up at the same spot.
                Input.SetMouse(true, new Vector3(float.Parse(word[1]), Screen.height / 2));
                Engine.Frame(FRAME);
                Input.SetMouse(false, Input.mousePosition);
                Engine.Frame(FRAME);
                return "";
            case "idle":
                game.GameIdle();
                return "";
            case "play":
                // Showing the panel first sends its Awake and OnEnable before GameStart runs.
                gamePanel.gameObject.SetActive(true);
                game.GameStart();
                return "";
            case "pause":
                return Click(gamePanel.gameObject, gamePanel.OnPause);
            case "resume":
                // pauseGo lies under the game panel, so resuming needs both shown; the pause panel
                // is hidden after GameResume.
                return Click(gamePanel.pauseGo, () => { game.GameResume(); gamePanel.pauseGo.SetActive(false); });
            case "video":
                return Click(endPanel.btnVideo, endPanel.OnVideo);
            case "continue":
                return Click(endPanel.gameObject, endPanel.OnContinue);
            case "share":
                return Click(endPanel.gameObject, endPanel.OnShare);
            case "leaderboard":
                return Click(endPanel.gameObject, endPanel.OnLeaderboard);
            case "rate":
                return Click(endPanel.gameObject, endPanel.OnRate);
            case "noads":
                return Click(endPanel.gameObject, endPanel.OnNoads);
            case "sound":
                // Any word but on turns it off; with no second word this throws and Main reports
                // it.
                AudioSystem.SwitchSound(word[1] == "on");
                return "";
            case "music":
                AudioSystem.SwitchMusic(word[1] == "on");
                // Turning music on also starts it; turning it off only switches the setting here.
                if (word[1] == "on")
                    AudioSystem.PlayMusic();
                return "";
            case "sfx":
                audioPlayer.PlayAudio(word[1]);
                return "";
            case "ad":
                // Needs an integer code and a word, as in ad 1 done; nothing happens while no
                // callback is registered.
                ads.mCallBack?.Invoke(int.Parse(word[1]), word[2]);
                return "";
            case "show":
                return Show();
        }
        // Reached for any first word not listed above.
        return "unknown command: " + line;
    }

    string Show()
    {
        Camera cam = Camera.main;
        // These three are listed by name when shown; the pause panel counts only while the game
        // panel is shown as well.
        GameObject[] panels = { gamePanel.gameObject, gamePanel.pauseGo, endPanel.gameObject };
        List<string> lines = new List<string>
        {
            "panels: " + string.Join(" ", panels.Where(p => p.activeInHierarchy).Select(p => p.name)),
            string.Format("score {0}  waiting {1}  in {2}", gamePanel.txtScore.text, gamePanel.txtWaitSquareNum.text, gamePanel.txtInSquareNum.text)
                + (gamePanel.addSquare1.activeInHierarchy ? "  popup " + gamePanel.addSquare1.GetComponentInChildren<Text>().text : ""),
            "goal line: " + (game.line.activeSelf ? game.line.GetComponentInChildren<TextMeshPro>().text : "hidden"),
            string.Format("camera: {0}  size {1:F2}", cam.backgroundColor, cam.orthographicSize),
            string.Format("base x {0:F2}  tower {1}", game.baseBlock.position.x, Tower()),
        };
        if (endPanel.gameObject.activeSelf)
            lines.Add(string.Format("end: height {0}  best label '{1}'  video button {2}", endPanel.txtScore.text, endPanel.txtBestScore.text, endPanel.btnVideo.activeSelf ? "shown" : "hidden"));
        // One line for each block still in the air, with its world x and its x in screen pixels.
        foreach (MoveBlock b in Falling())
            lines.Add(string.Format("falling block x {0:F2}  screen x {1:F0}", b.transform.position.x, ScreenX(b.transform.position)));
        lines.Add("music " + (audioSystem.musicAS.isPlaying ? "playing" : "stopped"));
        return string.Join("\n", lines);
    }
}

public static class Program
{
    public static void Main()
    {
        Scene scene = new Scene();
        string line;
        // Reads commands until the input ends.
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0)
                continue;
            // Only argument errors are caught; any other exception ends the program.
            try
            {
                string output = scene.Run(line.Trim());
                if (output.Length > 0)
                    Console.WriteLine(output);
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
            {
                Console.WriteLine("missing or bad argument: " + line);
            }
        }
    }
}
