/*
 * Runs the game-over screen. On enable it shows the height reached, keeps the local best, decides
 * whether to offer a revive video, reports the best score and achievements through native calls
 * when logged in, and starts a delayed screenshot used later for sharing. Buttons lead to revive,
 * restart, a no-ads call, sharing, leaderboard and rating; each returns early while isEnd is set.
 * Subscribing to the ads callback on enable and removing it on disable keeps revive results from
 * reaching the panel while it is hidden.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;

public class EndPanel : BasePanel
{
    public const string AndroidLeaderboard = "YOUR_ANDROID_LEADERBOARD_ID";
    public const string iOSLeaderboard = "bestScore";

    public GameObject gameGO;
    public Text txtScore;
    public Text txtBestScore;
    public GameObject btnVideo;

    private VectorAdsInstance vai;
    private Game game;
    /// <summary>
    /// -1 means not yet loaded; OnEnable reads it from storage once, then keeps it in memory.
    /// </summary>
    private float bestScore = -1;

    /// <summary>
    /// Screenshot taken at game over; ShowShare writes it to disk.
    /// </summary>
    private Texture2D cacheImg;

    void Awake()
    {
        vai = FindObjectOfType<VectorAdsInstance>();
        game = FindObjectOfType<Game>();
    }

    void OnEnable()
    {
        base.OnEnable();

        vai.mCallBack += InvokeAdsCallback;

        txtScore.text = string.Format("{0:F1}m", game.curHeight);

        //上传游戏次数
        if (StartPanel.isGameCenterLogin && Application.platform == RuntimePlatform.IPhonePlayer)
        {
            StartCoroutine("UploadEventCount");
        }

        //本地最高分
        if (bestScore <= 0)
        {
            // The key is the iOS leaderboard name; a missing entry gives -1.0, so any positive
            // height becomes the new best.
            bestScore = float.Parse(Storage.ReadConfig(iOSLeaderboard, "-1.0"));
        }

        // Equal heights keep the BEST line; only a strictly higher height replaces the stored
        // best.
        if (bestScore >= game.curHeight)
        {
            txtBestScore.text = string.Format("BEST {0:F1}m", bestScore);
        }
        else
        {
            bestScore = game.curHeight;
            Storage.WriteConfig(iOSLeaderboard, bestScore.ToString());
            txtBestScore.text = string.Empty;
        }

        // The revive button needs an unused revive plus either call 106 returning "true" or the
        // noAds setting.
        if (!Game.alreadyRevive && (com.vector.VectorAds.invokeAds(106, string.Empty) == "true" || Storage.ReadConfig("noAds", "0") == "1"))
            btnVideo.SetActive(true);
        else
            btnVideo.SetActive(false);

        //上传最高分
        if (StartPanel.isGameCenterLogin)
        {
            string cid = iOSLeaderboard;
            if (Application.platform == RuntimePlatform.Android)
                cid = AndroidLeaderboard;
            // Score goes out in tenths of a meter: 12.34 m rounds to 123.
            com.vector.VectorNative.invokeNative(102, "{" +
                       "    \"score\": \"" + Mathf.RoundToInt(bestScore * 10.0f) + "\"," +
                       "\"category\": \"" + cid + "\"" +
                       "}");
        }

        AudioSystem.playEffect("end");
        StartCoroutine("CaptureScreenshot");
    }

    IEnumerator UploadEventCount()
    {
        com.vector.VectorAds.invokeAds(114, "{" +
                   "    \"event\": \"score\"," +
                   "\"num\": \"" + Mathf.FloorToInt(game.curHeight) + "\"" +
                   "}");
        // Each achievement check runs on its own frame after the height event.
        yield return new WaitForEndOfFrame();
        UnlockAchievement(10);
        yield return new WaitForEndOfFrame();
        UnlockAchievement(50);
        yield return new WaitForEndOfFrame();
        UnlockAchievement(100);
        yield return new WaitForEndOfFrame();
        UnlockAchievement(200);
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Unlocks the achievement named after the threshold, e.g. "50m", when the height reached is at
    /// least that many meters; 49.9 m unlocks 10m only.
    /// </summary>
    private void UnlockAchievement(int meter)
    {
        if (game.curHeight >= meter)
            com.vector.VectorNative.invokeNative(103, "{" +
                   "    \"indentifier\": \"" + string.Format("{0}m", meter) + "\"," +
                   "\"point\": \"100\"" +
                   "}");
    }

    void OnDisable()
    {
        base.OnDisable();

        vai.mCallBack -= InvokeAdsCallback;

    }

    IEnumerator CaptureScreenshot()
    {
        // isEnd blocks the buttons for the 1.2 s wait and the capture, so no action starts before
        // the screenshot exists.
        isEnd = true;
        yield return new WaitForSeconds(1.2f);

        List<Camera> cams = new List<Camera>();
        cams.Add(Camera.main);

        // The last round's capture is released before this one replaces it.
        if (cacheImg != null)
            Destroy(cacheImg);

        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            cacheImg = Utils.CaptureScreenshot(cams,
                                            new Rect(0, 0, Screen.width, Screen.height));
        }
        else
        {
            cacheImg = Utils.CaptureScreenshot(cams,
                                            new Rect(0, 0, Screen.width, Screen.height));
        }
        isEnd = false;

        yield return new WaitForSeconds(0.12f);

        VectorAdsInstance.ShowNGS();

        switchAnim.SetInteger("AnimState", 2);
    }

    IEnumerator ShowShare()
    {
        isEnd = true;
        yield return new WaitForEndOfFrame();
        // The file is deleted before writing so the saved texture replaces any earlier share
        // image.
        string filePath = Utils.GetWritablePath() + "/share.png";
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            if (File.Exists(filePath))
                File.Delete(filePath);
        }
        else
        {
            // Off mobile the writable folder may not exist yet, so it is created before saving.
            if (!Directory.Exists(Utils.GetWritablePath()))
            {
                Directory.CreateDirectory(Utils.GetWritablePath());
            }
            if (File.Exists(filePath))
                File.Delete(filePath);
        }
            Utils.SaveTexture(filePath, cacheImg);

            // Call 118's return value is appended to the share text, sent with the saved image
            // path.
            com.vector.VectorNative.invokeNative(107, "{" +
                    "    \"text\": \"#BrickStack-100M " + com.vector.VectorNative.invokeNative(118, string.Empty) + "\"," +
                    "    \"imgPath\": \"" + filePath + "\"" +
                    "}");
        isEnd = false;
        yield return new WaitForEndOfFrame();
    }

    public void InvokeAdsCallback(int type, string msg)
    {
        // Only callback type 1 is handled; music resumes whatever the result, undoing the pause in
        // OnVideo, and a "true" result revives.
        if (type == 1)
        {
            if (msg == "true")
            {
                NextPanel(gameGO);
                game.GameRevive();
            }
            AudioSystem.ResumeMusic();
        }
    }

    public void OnVideo()
    {
        if (isEnd)
            return;

        // Without noAds, the video is requested and music paused until the callback; with noAds
        // the revive happens at once.
        if (Storage.ReadConfig("noAds", "0") != "1")
        {
            AudioSystem.PauseMusic();
            com.vector.VectorAds.invokeAds(107, string.Empty);
        }
        else
        {
            NextPanel(gameGO);
            game.GameRevive();
        }

        // Hidden after one press, so each showing of the panel offers a single revive.
        btnVideo.SetActive(false);
    }

    public void OnContinue()
    {
        if (isEnd)
            return;

        NextPanel(gameGO);
        game.GameStart();
    }

    public void OnNoads()
    {
        if (isEnd)
            return;
        com.vector.VectorNative.invokeNative(112, "bc_noads");
    }

    public void OnShare()
    {
        if (isEnd)
            return;
        StartCoroutine("ShowShare");
    }

    public void OnLeaderboard()
    {
        if (isEnd)
            return;
        // If not logged in, call 128 is made and the flag set at once, so the code below runs in
        // the same press.
        if (!StartPanel.isGameCenterLogin)
        {
            com.vector.VectorNative.invokeNative(128, string.Empty);
            StartPanel.isGameCenterLogin = true;
        }

        if (StartPanel.isGameCenterLogin)
        {
            string cid = EndPanel.AndroidLeaderboard;
            if (Application.platform == RuntimePlatform.IPhonePlayer)
                cid = EndPanel.iOSLeaderboard;
            float storedBest = float.Parse(Storage.ReadConfig(EndPanel.iOSLeaderboard, "-1.0"));
            // The stored best is sent again before the board opens, in tenths as in OnEnable. It is
            // skipped when nothing is stored (-1).
            if (storedBest > 0)
                com.vector.VectorNative.invokeNative(102, "{\"category\":\"" + cid + "\",\"score\":\"" + Mathf.RoundToInt(storedBest * 10.0f) + "\"}");

            com.vector.VectorNative.invokeNative(105, "{" +
                "    \"category\": \"" + cid + "\"," +
                "\"timeScope\": 2" +
                "}");
        }
    }

    public void OnRate()
    {
        if (isEnd)
            return;
        com.vector.VectorNative.invokeNative(106, string.Empty);
    }

    void Update()
    {
        base.Update();
    }
}
