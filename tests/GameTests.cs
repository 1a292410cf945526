using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Each test runs on the example's scene, in a fresh world and a fresh data folder.
public class GameTests
{
    /// <summary>
    /// Some facts replace it with a new Scene to check what a fresh start reads back from the data
    /// folder the first one wrote.
    /// </summary>
    Scene scene;
    /// <summary>
    /// Holds everything printed during the test, so Contains finds a line from any earlier call,
    /// not just the last.
    /// </summary>
    readonly StringWriter sdk = new StringWriter();

    public GameTests()
    {
        // Set before the Scene exists, because Application.persistentDataPath reads the variable
        // on each access and creates the folder.
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory().FullName);
        Console.SetOut(sdk);
        // Static, so it is reset here; one fact sets it true.
        StartPanel.isGameCenterLogin = false;
        scene = new Scene();
    }

    /// <summary>
    /// Play treats "15" here as level one being ready.
    /// </summary>
    string Waiting => scene.gamePanel.txtWaitSquareNum.text;
    float BaseX => scene.game.baseBlock.position.x;

    /// <summary>
    /// Counts live sfxCtrl instances with that clip, so an effect that has finished counts 0.
    /// </summary>
    int Playing(string clip) => Engine.Active<sfxCtrl>().Count(s => s.sfx.name == clip);

    // Runs frames until done holds, for at most the given game seconds.
    void Until(Func<bool> done, float seconds)
    {
        // done is checked before each frame, so a condition already true runs no frame at all.
        for (float t = 0; t < seconds && !done(); t += Scene.FRAME)
            Engine.Frame(Scene.FRAME);
        // Fails on timeout instead of returning, so callers need no assertion of their own.
        Assert.True(done());
    }

    // As a player: keeps touching under the lowest falling block.
    void CatchUntil(Func<bool> done)
    {
        // The 20000 cap bounds the loop; each pass sends one touch or, with nothing falling, runs
        // one frame.
        for (int i = 0; i < 20000 && !done(); i++)
        {
            // Lowest by world y, as that block lands first; FirstOrDefault gives null when nothing
            // falls.
            MoveBlock block = scene.Falling().OrderBy(b => b.transform.position.y).FirstOrDefault();
            if (block != null)
                scene.Run("touch " + scene.ScreenX(block.transform.position));
            else
                Engine.Frame(Scene.FRAME);
        }
        Assert.True(done());
    }

    void Play()
    {
        scene.Run("play");
        Until(() => Waiting == "15", 30);
    }

    // Ends a game with one block caught, and waits for the screenshot.
    void EndGame()
    {
        Play();
        // One catch gives a known height of 0.5 m, and the 1.4 s wait matches the delay after
        // which the end screen's animation reaches state 2.
        CatchUntil(() => scene.Tower() == 1);
        scene.game.GameOver();
        scene.Run("wait 1.4");
    }

    [Fact]
    public void Launch_LoadsEffectsAndSettings_AndPlaysMusic()
    {
        // Keys are sorted so the check does not depend on dictionary order.
        Assert.Equal(new[] { "end", "hold", "newPoint" }, AudioSystem.allSfx.Keys.OrderBy(k => k));
        Assert.True(AudioSystem.isSound && AudioSystem.isMusic);
        Assert.True(scene.audioSystem.musicAS.isPlaying);
    }

    [Fact]
    public void IdleDemo_BaseFollowsAndCatches_AndEachCatchGivesTheBlockBack()
    {
        scene.Run("idle");
        Until(() => scene.Falling().Count > 0, 5);
        MoveBlock first = scene.Falling()[0];
        // A catch shows as the block being reparented under the base block's transform.
        Until(() => first.transform.parent == scene.game.baseBlock.transform, 5);
        Assert.Equal(Res.bkgColor[scene.game.curTheme], Camera.main.backgroundColor);
        // Five blocks to start with: a sixth comes only if catches give them back.
        var seen = new HashSet<MoveBlock>();
        // seen gathers distinct falling blocks; more than five proves a block beyond the starting
        // five appeared.
        Until(() => { seen.UnionWith(scene.Falling()); return seen.Count > 5; }, 30);
        Assert.True(scene.Tower() > 1);
    }

    [Fact]
    public void IdleDemo_StartsAgain_WhenAllBlocksAreLost()
    {
        scene.Run("idle");
        scene.game.baseBlock.gameObject.layer = 0; // nothing is caught
        var seen = new HashSet<MoveBlock>();
        // The tower stays 0 throughout, so a sixth distinct block can only mean the demo began
        // again.
        Until(() => { seen.UnionWith(scene.Falling()); return seen.Count > 5; }, 40);
        Assert.Equal(0, scene.Tower());
    }

    [Fact]
    public void Start_FlingsTheOldTower_AndSetsUpLevelOne()
    {
        scene.Run("idle");
        Until(() => scene.Tower() > 0, 10);
        Play();
        Assert.Equal(0, scene.Tower());
        Assert.Equal("0", scene.gamePanel.txtInSquareNum.text);
        Assert.Equal("0.0m", scene.gamePanel.txtScore.text);
        Assert.True(scene.game.line.activeSelf);
        Assert.Equal("5m", scene.game.line.GetComponentInChildren<TMPro.TextMeshPro>().text);
    }

    [Fact]
    public void Touch_SteersTheBase_OnlyWhileAGameRuns()
    {
        scene.Run("touch 600");
        scene.Run("wait 0.5");
        // Before a game, a touch leaves the base at x 0.
        Assert.Equal(0, BaseX);
        Play();
        scene.Run("wait 1");
        scene.Run("touch 500");
        scene.Run("wait 0.5");
        // Expected x is the touch's world x, e.g. with size 5 screen x 500 gives (500/720 −
        // 0.5)·2·5·0.5625 ≈ 1.09, compared to two decimal places.
        Assert.Equal(Camera.main.ScreenToWorldPoint(new Vector3(500, 0)).x, BaseX, 2);
    }

    [Fact]
    public void Base_IsHeldSoTheTowerStaysOnScreen()
    {
        Play();
        scene.Run("wait 1");
        // Half the visible world width, e.g. 5 · 720/1280 = 2.8125, so edge touches should stop
        // the base 0.75 inside each edge at ±2.0625.
        float half = Camera.main.orthographicSize * Camera.main.aspect;
        scene.Run("touch 720");
        scene.Run("wait 1");
        Assert.Equal(half - 0.75f, BaseX, 2);
        scene.Run("touch 0");
        scene.Run("wait 1");
        Assert.Equal(-half + 0.75f, BaseX, 2);
    }

    [Fact]
    public void Stack_LocksCaughtBlocks_CountsHeight_MovesCamera_PlaysHold()
    {
        Play();
        // Blocks may land side by side, so this goes on until the tower is more than two high.
        CatchUntil(() => scene.game.curHeight > 1.4f);
        Assert.Equal(1, Playing("hold"));
        Assert.Equal(scene.Tower().ToString(), scene.gamePanel.txtInSquareNum.text);
        // Height is the top of the highest caught block.
        Assert.Equal(Engine.Active<BoxCollider2D>().Where(c => c.transform.parent == scene.game.baseBlock.transform).Max(c => c.bounds.max.y), scene.game.curHeight);
        Assert.Equal(string.Format("{0:F1}m", scene.game.curHeight), scene.gamePanel.txtScore.text);
        Until(() => Camera.main.orthographicSize > 4, 3);
    }

    [Fact]
    public void LevelUp_AtTheGoal_AddsTwelve_ShowsPopup_RaisesGoal()
    {
        Play();
        CatchUntil(() => scene.gamePanel.addSquare1.activeSelf);
        Assert.Equal("+12", scene.gamePanel.addSquare1.GetComponentInChildren<UnityEngine.UI.Text>().text);
        Assert.Equal(1, Playing("newPoint"));
        // Level one's goal is the 5m shown by the Start fact, and after the level-up the line
        // reads 10m.
        Assert.True(scene.game.curHeight >= 5);
        Assert.Equal("10m", scene.game.line.GetComponentInChildren<TMPro.TextMeshPro>().text);

        scene = new Scene(); // the panel has never been shown
        scene.gamePanel.ShowAddNum(Vector3.zero, 12);
        Assert.Equal("+12", scene.gamePanel.addSquare1.GetComponentInChildren<UnityEngine.UI.Text>().text);
    }

    [Fact]
    public void NewLevel_Adds15_Then12_GrowingBy1_CappedAt15_AndBlocksComeFaster()
    {
        Play();
        // No frame runs between calls, so each difference is the amount added alone, the last 15
        // showing the cap.
        foreach (int add in new[] { 12, 13, 14, 15, 15 })
        {
            int before = int.Parse(Waiting);
            scene.game.NewLevel();
            Assert.Equal(before + add, int.Parse(Waiting));
        }
        // Level 6: a block every 3 - 0.6 s.
        var seen = new HashSet<MoveBlock>();
        var times = new List<float>();
        // Logs the game time each new falling block is first seen, and two spawns give one
        // interval.
        Until(() => { foreach (MoveBlock b in scene.Falling()) if (seen.Add(b)) times.Add(Time.time); return times.Count == 2; }, 10);
        // Both values are rounded to one decimal, which absorbs frame-step jitter around 2.4.
        Assert.Equal(2.4f, times[1] - times[0], 1);
    }

    [Fact]
    public void MissedBlocks_AreGone_AndTheGameEnds()
    {
        Play();
        scene.game.baseBlock.gameObject.layer = 0; // the player misses every block
        // 80 s leaves time for all fifteen level-one blocks to be dropped and missed.
        Until(() => scene.endPanel.gameObject.activeSelf, 80);
        Assert.Null(UnityEngine.Object.FindObjectOfType<MoveBlock>());
        Assert.Equal("0", Waiting);
        Assert.False(scene.gamePanel.gameObject.activeSelf);
        Assert.Contains("ads 112 level", sdk.ToString());
    }

    [Fact]
    public void PauseAndResume_StopAndRestartTime()
    {
        Play();
        Until(() => scene.Falling().Count > 0, 5);
        Transform block = scene.Falling()[0].transform;
        scene.Run("pause");
        float y = block.position.y;
        scene.Run("wait 1");
        // Exact equality, since with time paused the block may not move at all.
        Assert.Equal(y, block.position.y);
        Assert.True(scene.gamePanel.pauseGo.activeSelf);
        scene.Run("resume");
        scene.Run("wait 0.2");
        Assert.True(block.position.y < y);
        Assert.False(scene.gamePanel.pauseGo.activeSelf);
    }

    [Fact]
    public void Pause_OnlyWhileAGameRuns()
    {
        scene.Run("play");
        // Sent straight after "play", before the counter reads 15, so the pause must be refused.
        scene.Run("pause");
        Assert.False(scene.gamePanel.pauseGo.activeSelf);
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void EndScreen_ShowsHeight_KeepsBest_SendsScore_TakesScreenshot()
    {
        // Set before the game so the score goes out at game over, as tenths of a metre: 0.5 m is
        // sent as "5".
        StartPanel.isGameCenterLogin = true;
        Play();
        CatchUntil(() => scene.Tower() == 1);
        scene.game.GameOver();
        Assert.Equal("0.5m", scene.endPanel.txtScore.text);
        // The first game has no stored best, so the label stays empty.
        Assert.Equal("", scene.endPanel.txtBestScore.text);
        Assert.Contains("\"score\": \"5\"", sdk.ToString());
        Assert.Equal(1, Playing("end"));
        scene.Run("rate");
        // Before the 1.4 s wait, "rate" prints nothing; after it, it reaches the store.
        Assert.DoesNotContain("native 106", sdk.ToString());
        scene.Run("wait 1.4");
        Assert.Equal(2, scene.endPanel.switchAnim.GetInteger("AnimState"));
        Assert.Contains("ads interstitial", sdk.ToString());
        scene.Run("rate");
        Assert.Contains("native 106", sdk.ToString());

        scene = new Scene();
        Play();
        scene.game.GameOver();
        // The new Scene reads the stored 0.5 m, and its own height of 0 does not replace it.
        Assert.Equal("BEST 0.5m", scene.endPanel.txtBestScore.text);
    }

    [Fact]
    public void EndScreen_TieKeepsTheOldBest()
    {
        // Stored best "0" against a new height of 0.0 m still shows the label as BEST 0.0m.
        Storage.WriteConfig(EndPanel.iOSLeaderboard, "0");
        Play();
        scene.game.GameOver();
        Assert.Equal("BEST 0.0m", scene.endPanel.txtBestScore.text);
    }

    [Fact]
    public void Revive_AfterTheVideo_KeepsTheTower_With15Blocks()
    {
        EndGame();
        scene.Run("video");
        Assert.Contains("ads 107", sdk.ToString());
        Assert.False(scene.audioSystem.musicAS.isPlaying);
        // A failed video keeps the end screen and restarts the music that "video" stopped; only a
        // true result revives.
        scene.Run("ad 1 false");
        Assert.True(scene.endPanel.gameObject.activeSelf);
        Assert.True(scene.audioSystem.musicAS.isPlaying);
        scene.Run("ad 1 true");
        Assert.True(scene.gamePanel.gameObject.activeSelf);
        Assert.Equal("15", Waiting);
        Assert.Equal(1, scene.Tower());
    }

    [Fact]
    public void Revive_OnceAGame_AndWithoutVideoOnlyWhenAdsAreRemoved()
    {
        // With noAds stored as "1", "video" revives without the ads 107 request.
        Storage.WriteConfig("noAds", "1");
        EndGame();
        scene.Run("video");
        Assert.DoesNotContain("ads 107", sdk.ToString());
        Assert.Equal("15", Waiting);
        scene.game.GameOver();
        // A second game over in the same game hides the revive button.
        Assert.False(scene.endPanel.btnVideo.activeSelf);
    }

    [Fact]
    public void Continue_StartsANewGame()
    {
        EndGame();
        scene.Run("continue");
        Until(() => Waiting == "15", 30);
        Assert.True(scene.gamePanel.gameObject.activeSelf);
        Assert.False(scene.endPanel.gameObject.activeSelf);
        Assert.Equal(0, scene.Tower());
    }

    [Fact]
    public void Share_SavesTheScreenshot_AndSendsItsPath()
    {
        EndGame();
        scene.Run("share");
        scene.Run("wait 0.1");
        string path = Utils.GetWritablePath() + "/share.png";
        // 0x89 is the first byte of the PNG signature.
        Assert.Equal(0x89, File.ReadAllBytes(path)[0]);
        Assert.Contains("\"imgPath\": \"" + path + "\"", sdk.ToString());
    }

    [Fact]
    public void Leaderboard_LogsIn_SendsTheStoredBest_OpensTheBoard()
    {
        Storage.WriteConfig(EndPanel.iOSLeaderboard, "2.5");
        EndGame();
        scene.Run("leaderboard");
        Assert.True(StartPanel.isGameCenterLogin);
        Assert.Contains("native 128", sdk.ToString());
        // The stored 2.5 m is sent as "25", in tenths.
        Assert.Contains("\"score\":\"25\"}", sdk.ToString());
        Assert.Contains("native 105", sdk.ToString());
    }

    [Fact]
    public void RateAndNoads_AskTheStore_PurchaseStaysUnpaid()
    {
        EndGame();
        scene.Run("rate");
        scene.Run("noads");
        Assert.Contains("native 106", sdk.ToString());
        Assert.Contains("native 112 bc_noads", sdk.ToString());
        Assert.Equal("0", Storage.ReadConfig("noAds", "0"));
    }

    [Fact]
    public void Themes_FadeTheBackground_AndColourBaseBlocksAndCounters()
    {
        EndGame();
        int old = scene.game.curTheme;
        scene.Run("continue");
        Until(() => Waiting == "15", 30);
        int theme = scene.game.curTheme;
        // Continue moves curTheme on by one, wrapping at the palette's length.
        Assert.Equal((old + 1) % Res.bkgColor.Length, theme);
        // Right after the new game the background is still fading; after 1.1 s it equals the theme
        // colour exactly.
        Assert.NotEqual(Res.bkgColor[theme], Camera.main.backgroundColor);
        scene.Run("wait 1.1");
        Assert.Equal(Res.bkgColor[theme], Camera.main.backgroundColor);
        Assert.Equal(Res.downColor[theme], scene.game.baseBlock.GetComponentInChildren<SpriteRenderer>().color);
        Assert.Equal(Res.upColor[theme], scene.gamePanel.sqaure1.color);
        Assert.Equal(Res.downColor[theme], scene.gamePanel.txtInSquareNum.color);
        Until(() => scene.Falling().Count > 0, 5);
        Assert.Equal(Res.upColor[theme], scene.Falling()[0].GetComponent<SpriteRenderer>().color);
    }

    [Fact]
    public void SoundAndMusic_KeptAcrossRuns_NoEffectsWithSoundOff_MusicOnlyWithBoth()
    {
        scene.Run("sound off");
        scene.Run("sfx hold");
        Assert.Equal(0, Playing("hold"));
        scene.Run("music off");
        Assert.False(scene.audioSystem.musicAS.isPlaying);

        scene = new Scene();
        // Both flags off in a new Scene show that the off state was saved to the data folder.
        Assert.False(AudioSystem.isSound || AudioSystem.isMusic);
        scene.Run("music on");
        // Music stays silent while sound is off, even when turned on.
        Assert.False(scene.audioSystem.musicAS.isPlaying);
        scene.Run("sound on");
        scene.Run("music on");
        Assert.True(scene.audioSystem.musicAS.isPlaying);
        AudioSystem.StopMusic();
        Assert.False(scene.audioSystem.musicAS.isPlaying);
    }

    [Fact]
    public void ClickSound_PlaysOnce_AndPausesWithTheEffects()
    {
        scene.Run("sfx hold");
        AudioSystem.PauseEffect();
        scene.Run("wait 0.5");
        // While paused, the effect outlives the 0.5 s, and after resuming it ends within another
        // 0.5 s.
        Assert.Equal(1, Playing("hold"));
        AudioSystem.ResumeEffect();
        scene.Run("wait 0.5");
        Assert.Equal(0, Playing("hold"));
    }
}
