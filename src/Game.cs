/*
 * Runs a block-stacking game: a coroutine spawns blocks at the top edge of the view, a base body
 * follows the touch x, and blocks that land are parented onto the base. Landed blocks raise the
 * tracked height, which in turn raises and widens the camera target. State moves between IDLE (an
 * attract mode that steers the base under each new block), RUNNING, PAUSE and FINISH. GameStart
 * and GameIdle both wait until no active MoveBlock remains before resetting. InsertBlock and
 * RemoveBlock advance the level when the height reaches the target line, and end the round when
 * nothing is falling and nothing is left to spawn. Update smooths the base, camera and target line
 * toward the values these methods set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.vector;
using UnityEngine;
using UnityEngine.UI;

public class Game : MonoBehaviour
{
    //方块大小
    public const float BLOCK_SIZE = 0.5f;
    //游戏数据
    public GamePanel gamePanel; 

    // 地板
    public Rigidbody2D baseBlock; 
    //方块
    public GameObject moveBlock;
    //每层高度线
    public GameObject line;
  
    /// <summary>
    /// Supplies the touch callback registered in Start, and is ticked every frame from Update.
    /// </summary>
    private TouchBase touchBase;
    /// <summary>
    /// The x the base slides toward; y is left at 0 by every assignment.
    /// </summary>
    Vector2 targetPos;
    /// <summary>
    /// Camera goals set by UpdateCamPosition; Update eases the camera toward them.
    /// </summary>
    Vector3 camTargetPos;
    float camTargetSize;
    /// <summary>
    /// SmoothDamp state for the camera size. It must persist between frames, as must the three
    /// velocities below.
    /// </summary>
    float camSizeVelocity;

    GameStatus status;

    [HideInInspector]
    public float curHeight; //当前游戏积木最高高度

    /// <summary>
    /// Blocks still to spawn. CreateBlock decrements it, and in IDLE each landed block adds one
    /// back.
    /// </summary>
    int squareNum; //剩余积木数量
    float targetHeight; //目标高度
    int level;

    Vector2 baseVelocity = Vector2.zero;
    Vector3 lineVelocity = Vector3.zero;
    Vector3 camVelocity = Vector3.zero;

    /// <summary>
    /// Up to five inactive template blocks; entry i is (i + 1) block sizes wide. They are created
    /// once and cloned by CreateBlock.
    /// </summary>
    List<GameObject> useBlocks = new List<GameObject>();
    /// <summary>
    /// Spawned blocks not yet inserted on the base; lockBlocks holds those that have been.
    /// </summary>
    List<MoveBlock> moveBlocks = new List<MoveBlock>();
    List<MoveBlock> lockBlocks = new List<MoveBlock>();
    /// <summary>
    /// Per-level pools of size indices and horizontal fractions, drawn without replacement so a
    /// level spreads over all widths and positions; when a pool is empty the draw is random.
    /// </summary>
    List<int> useIndexs = new List<int>();
    List<float> usePecs= new List<float>();

    /// <summary>
    /// Left (x) and right (y) extent of the base plus locked blocks, measured from the base's x.
    /// </summary>
    Vector2 offsetPos;

    float reRandomTim;

    public int curTheme;

    /// <summary>
    /// Set on revive and cleared when a round starts; static, so it is shared by every instance.
    /// </summary>
    public static bool alreadyRevive = false;

    public EndPanel endPanel;
    void Start()
    {
        Input.multiTouchEnabled = false;
        Application.targetFrameRate = 60;
        touchBase = GetComponent<TouchBase>();
        touchBase.RegistTouchFunc(OnTouched); 

        // The template must stay inactive, because FindObjectOfType only sees active objects and
        // the wait loops below poll for MoveBlock.
        moveBlock.SetActive(false);
    }
    void UpdateTheme()
    {
        // Res.upColor and Res.downColor are indexed by the same value, so they need at least as
        // many entries as Res.bkgColor.
        curTheme++;
        if (curTheme >= Res.bkgColor.Length)
            curTheme = 0;
        FindObjectOfType<CamColorTo>().UpdateTheme(curTheme);
        baseBlock.GetComponentInChildren<SpriteRenderer>().color = Res.downColor[curTheme];
        gamePanel.UpdateTheme();
    }
    public void GameStart()
    {
        BlockAllBricks();
        // Stopping by name only works because these coroutines are started by name.
        StopCoroutine("ToGameIdle");
        StopCoroutine("CreateBlock");
        StopCoroutine("ToStartGame");
        StartCoroutine("ToStartGame");
    }
    //切换到游戏开始
    IEnumerator ToStartGame()
    {
        do
        {
            // Destroy takes effect at frame end, so the loop always waits at least once before
            // checking.
            yield return new WaitForSeconds(0.1f);
        }
        while (FindObjectOfType<MoveBlock>() != null);

        //闲置模式下已换过主题，其它模式下要换主题
        if (status != GameStatus.IDLE)
            UpdateTheme();
        alreadyRevive = false;
        StartCoroutine("CreateBlock");

        //设置边界
        Vector3 baseSize = baseBlock.GetComponent<BoxCollider2D>().bounds.size;
        // Extents start at the base's half-width: a base 4 wide gives (-2, 2).
        offsetPos = new Vector2(-baseSize.x / 2 , baseSize.x / 2 );


        VectorAds.invokeAds(110, "level");
        baseBlock.gameObject.SetActive(true);
        line.SetActive(true);
        // CreateBlock was started above, but its first spawn waits at least 1 s, so these resets
        // land first.
        status = GameStatus.RUNNING;
        targetPos = Vector3.zero;
        curHeight = 0;
        squareNum = 0;
        targetHeight = 0;
        level = 0;

        gamePanel.txtScore.text = string.Format("{0:F1}m", curHeight);
        gamePanel.txtInSquareNum.text = "0";

        // Takes level from 0 to 1 and squareNum to 4 + 11 = 15, with a 5 m target.
        NewLevel();
        UpdateCamPosition();
    }
    public void GameIdle()
    {
        status = GameStatus.IDLE;
        baseBlock.gameObject.SetActive(true);
        line.SetActive(false);
        targetPos = Vector3.zero;
        level = 0;
        squareNum = 5;
        // Passing 0 empties both pools, so idle spawns are fully random.
        FillMoveBlocks(0);
        StopCoroutine("CreateBlock");
        BlockAllBricks();
        StopCoroutine("ToGameIdle");
        StartCoroutine("ToGameIdle");
    }
    //切换到游戏闲置
    IEnumerator ToGameIdle()
    {
        //等待方块全部删除
        do
        {
            yield return new WaitForSeconds(0.1f);
        }
        while (FindObjectOfType<MoveBlock>() != null);

        // UpdateTheme then steps this index one further and wraps it.
        curTheme = UnityEngine.Random.Range(0, Res.bkgColor.Length);
        UpdateTheme();

        //设置边界
        Vector3 baseSize = baseBlock.GetComponent<BoxCollider2D>().bounds.size;
        offsetPos = new Vector2(-baseSize.x / 2, baseSize.x / 2);


        curHeight = 0;
        StartCoroutine("CreateBlock");

        UpdateCamPosition();
    }
    /// <summary>
    /// 游戏暂停
    /// </summary>
    public bool GamePause()
    {
        if (status != GameStatus.RUNNING)
            return false;
        status = GameStatus.PAUSE;
        // Scaled time stops, so WaitForSeconds in CreateBlock stalls and no spawns happen while
        // paused.
        Time.timeScale = 0;
        return true;
    }
    public void GameResume()
    {
        if (status != GameStatus.PAUSE)
            return;
        status = GameStatus.RUNNING;
        Time.timeScale = 1;
    }
    //游戏结束
    public void GameOver()
    {
        VectorAds.invokeAds(112, "level");
        StopCoroutine("CreateBlock");
        status = GameStatus.FINISH;
        // Recenters the base.
        targetPos = Vector3.zero;
        line.SetActive(false);
        gamePanel.gameObject.SetActive(false);
        endPanel.gameObject.SetActive(true);
    }
    // 填充指定数量的方块
    void FillMoveBlocks(int num)
    {
        // Creates only the missing templates, so repeated calls reuse the same five.
        for (int i = useBlocks.Count; i < 5; i++)
        {
            GameObject block = Instantiate(moveBlock);
            block.transform.localScale = Vector3.one;
            block.GetComponent<SpriteRenderer>().size = new Vector2((i + 1) * BLOCK_SIZE, BLOCK_SIZE);
            // The collider is 0.02 smaller than the sprite on each axis: i = 2 gives a 1.5 × 0.5
            // sprite and a 1.48 × 0.48 collider.
            block.GetComponent<BoxCollider2D>().size = new Vector2((i + 1) * BLOCK_SIZE - 0.02f, BLOCK_SIZE - 0.02f);
            block.SetActive(false);

            useBlocks.Add(block);
        }

        useIndexs.Clear();
        for (int i = 0; i < num; i++)
        {
            // Cycles through the sizes: num 15 gives each of the five sizes three times.
            useIndexs.Add(i % useBlocks.Count);
        }
        usePecs.Clear();
        for (int i = 0; i < num; i++)
        {
            // Evenly spaced fractions from 0 to 1: num 5 gives 0, 0.25, 0.5, 0.75 and 1.
            usePecs.Add(i * 1f / (num - 1));
        }
    }
    public void NewLevel()
    {
        level++;

        if(level == 1)
            squareNum = 4;

        // Bonus is min(10 + level, 15): level 3 adds 13, and level 5 or higher adds 15.
        int addValue = 10 + level;
        addValue = addValue > 15 ? 15 : addValue;
        squareNum += addValue;
        if(lockBlocks.Count > 0)
            gamePanel.ShowAddNum(lockBlocks[lockBlocks.Count - 1].transform.position, addValue);
        // Pools are rebuilt for the whole remaining count, discarding leftover entries.
        FillMoveBlocks(squareNum);

        gamePanel.txtWaitSquareNum.text = squareNum.ToString();
        // Targets rise by 5 m per level; the label font also grows by one per level.
        targetHeight = level * 5;
        line.GetComponentInChildren<TMPro.TextMeshPro>().text = string.Format("{0:F0}m", targetHeight);
        line.GetComponentInChildren<TMPro.TextMeshPro>().fontSize = level + 3;
    }
    //游戏复活
    public void GameRevive() {
        // Keeps the level and the tower, and grants a fresh 15 blocks.
        alreadyRevive = true;
        VectorAds.invokeAds(109, "revive");
        StartCoroutine("CreateBlock");
        status = GameStatus.RUNNING;
        line.SetActive(true);
        targetHeight = level * 5;

        squareNum = 15;
        if(lockBlocks.Count > 0)
            gamePanel.ShowAddNum(lockBlocks[lockBlocks.Count - 1].transform.position, squareNum);
        FillMoveBlocks(squareNum);


        gamePanel.txtWaitSquareNum.text = squareNum.ToString();
        line.GetComponentInChildren<TMPro.TextMeshPro>().text = string.Format("{0:F0}m", targetHeight);
    }
    //所有方块变灰
    public void BlockAllBricks()
    {
        // Locked blocks are greyed and forgotten, so later counts start from zero; falling blocks
        // are destroyed.
        for (int i = 0; i < lockBlocks.Count; i++)
        {
            lockBlocks[i].BlockSelf();
        }
        lockBlocks.Clear();
        for (int i = 0; i < moveBlocks.Count; i++)
        {
            Destroy(moveBlocks[i].gameObject);
        }
        moveBlocks.Clear();
    }
    //摄像机跳转
    void UpdateCamPosition()
    {
        // Leaves 6 units of headroom above the tower, with at least 7 in view: curHeight 3 gives
        // viewHeight 9, camSize 10, and size 5.
        float viewHeight = curHeight + 6f;
        viewHeight = viewHeight < 7 ? 7 : viewHeight;
        float camSize = viewHeight;

        // 防止手机模式发生黑边
        camSize /= 0.9f;

        // Lets the aspect follow the current screen, which the width math in CreateBlock and
        // UpdateTargetPos reads.
        Camera.main.ResetAspect();
        camTargetSize = camSize / 2;
        
        // The view spans -0.1 to 0.9 of camSize, so the top edge lands at viewHeight. With
        // curHeight 0: camSize 7.78, size 3.89, y 3.11, top at 7.
        camTargetPos = new Vector3(0, camSize * 0.4f, -200);
    }
    /*
    * 插入积木，调用之前已设置积木坐标
    * 
    * */
    public void InsertBlock(GameObject go)
    {
        // Parenting makes the block ride with the base from now on.
        go.transform.SetParent(baseBlock.transform);
        go.layer = baseBlock.gameObject.layer;
        lockBlocks.Add(go.GetComponent<MoveBlock>());
        moveBlocks.Remove(go.GetComponent<MoveBlock>());

        gamePanel.txtInSquareNum.text =lockBlocks.Count.ToString();

        // Widens the extents from world bounds: a right edge at 2.5 with the base at 0 raises
        // offsetPos.y from 2 to 2.5.
        Vector3 max = go.GetComponent<BoxCollider2D>().bounds.max;
        Vector3 min = go.GetComponent<BoxCollider2D>().bounds.min;
        float right = max.x - baseBlock.transform.position.x;
        if (right > offsetPos.y)
            offsetPos.y = right;

        float left = min.x - baseBlock.transform.position.x;
        if (left < offsetPos.x)
            offsetPos.x = left;

        // Re-clamps the target now that the tower may be wider.
        UpdateTargetPos();
        // curHeight is the highest block top seen, and it only grows.
        if (max.y > curHeight)
        {
            curHeight = max.y;
            UpdateCamPosition();
        }

        // Attract mode earns back each landed block and skips the score and level rules.
        if (status == GameStatus.IDLE)
        {
            squareNum++;
            return;
        }

        gamePanel.txtScore.text = string.Format("{0:F1}m", curHeight);


        // Reaching the line starts a new level before any end check, so a last block that reaches
        // it keeps the round alive.
        if (curHeight >= targetHeight)
        {
            NewLevel();
        }
        else
        {
            // The round ends only when nothing is falling and nothing is left to spawn.
            if (moveBlocks.Count <= 0 && squareNum <= 0)
            {
                if (status == GameStatus.IDLE)
                {
                    GameIdle();
                }
                else if (status == GameStatus.RUNNING)
                {
                    GameOver();
                }
            }
            else
            {
                AudioSystem.playEffect("hold");
            }
        }
    }
    /*
    * 积木移除
    * */
    public void RemoveBlock(GameObject go)
    {
        // A lost block matters only if it was the last one falling with none left to spawn; then
        // idle restarts or the running game ends.
        moveBlocks.Remove(go.GetComponent<MoveBlock>());

        if (moveBlocks.Count <= 0)
        {
            if (squareNum <= 0)
            {

                if (status == GameStatus.IDLE)
                {
                    GameIdle();
                }
                else if (status == GameStatus.RUNNING)
                {
                    GameOver();
                }
            }
        }
    }
    IEnumerator CreateBlock()
    {
        while (true)
        {
            // Spawn interval is 3 − 0.1 × level, floored at 1: level 5 waits 2.5 s, and level 20
            // or higher waits 1 s.
            float waitTim = 3f - level * 0.1f;
            waitTim = waitTim < 1 ? 1 : waitTim;
            yield return new WaitForSeconds(waitTim);
            if (squareNum > 0)
            {
                if (status == GameStatus.RUNNING || status == GameStatus.IDLE)
                {
                    float pec = usePecs.Count <= 0 ? UnityEngine.Random.Range(0f, 1) : usePecs[UnityEngine.Random.Range(0, usePecs.Count)];
                    // Removes the first entry equal to the drawn value; a random fallback matches
                    // nothing.
                    usePecs.Remove(pec);
                    // Uses the target size, not the current one, so the block fits the view the
                    // camera is moving to.
                    float halfWidth = camTargetSize * Camera.main.aspect;
                    int index = useIndexs.Count <= 0 ? UnityEngine.Random.Range(0, useBlocks.Count) : useIndexs[UnityEngine.Random.Range(0, useIndexs.Count)];
                    useIndexs.Remove(index);
                    GameObject newBlock = Instantiate(useBlocks[index]);
                    newBlock.SetActive(true);
                    // Spawn range keeps the whole block inside the view: with halfWidth 4 and index
                    // 2 (1.5 wide), x runs from -3.25 to 3.25.
                    Vector2 rangeX = new Vector2(-halfWidth + (index + 1) * BLOCK_SIZE / 2, halfWidth - (index + 1) * BLOCK_SIZE / 2);
                    float posX = rangeX.x + pec * (rangeX.y - rangeX.x);
                    // y = 2 × size × 0.9 is the top edge of the target view: size 3.89 gives 7.0.
                    newBlock.transform.position = new Vector3(posX, camTargetSize * 2 * 0.9f, 0);
                    newBlock.transform.localScale = useBlocks[index].transform.lossyScale;
                    newBlock.GetComponentInChildren<SpriteRenderer>().color = Res.upColor[curTheme];

                    moveBlocks.Add(newBlock.GetComponent<MoveBlock>());
                    squareNum--;

                    if (status == GameStatus.RUNNING)
                    {
                        gamePanel.txtWaitSquareNum.text = squareNum.ToString();
                    }
                    else if (status == GameStatus.IDLE)
                    {
                        // In IDLE the base steers under each new block.
                        targetPos = new Vector3(newBlock.transform.position.x, 0);
                        UpdateTargetPos();
                    }
                }
            }
        }
    }
    public delegate void OnInvokeUpdate(float timDelta);
    public OnInvokeUpdate onInvokeUpdate;
    /*
    *  触摸回调
    * */
    public void OnTouched(int index, TouchBaseType touchType, Vector2 startPos, Vector2 touchPos)
    {
        if (status != GameStatus.RUNNING)
            return;
        // Any touch type moves the base to the finger's world x.
        targetPos.x = Camera.main.ScreenToWorldPoint(touchPos).x;

        UpdateTargetPos();
    }
    //更新积木坐标
    private void UpdateTargetPos()
    {
        float halfWidth = camTargetSize * Camera.main.aspect;
        // offsetPos holds the tower's left and right extent from the base. The clamp keeps all of
        // it on screen: halfWidth 3 and left -1 give a minimum x of -2.
        if (targetPos.x <= -halfWidth - offsetPos.x)
        {
            targetPos.x = -halfWidth - offsetPos.x;
        }
        else if (targetPos.x >= halfWidth - offsetPos.y)
        {
            targetPos.x = halfWidth - offsetPos.y;
        }
    }
    void Update()
    {

        // Reseeds Unity's generator every 5 s from a Guid hash plus clock ticks.
        reRandomTim += Time.deltaTime;
        if (reRandomTim >= 5)
        {
            reRandomTim = 0;
            UnityEngine.Random.InitState(Mathf.Abs(Guid.NewGuid().GetHashCode() )+ (int)(DateTime.Now.Ticks % 1000000 / 100));
        }
        // Moves the base through the physics body with a 0.01 s smooth time and a top speed of
        // twice the target size.
        baseBlock.MovePosition(Vector2.SmoothDamp(baseBlock.position, targetPos, ref baseVelocity, 0.01f, camTargetSize * 2, Time.deltaTime));


        touchBase.InvokeUpdate(Time.deltaTime);

        if (onInvokeUpdate != null)
        {
            // External subscribers get the frame's delta here.
            onInvokeUpdate(Time.deltaTime);
        }
        //摄像机尺寸
        Camera.main.orthographicSize = Mathf.SmoothDamp(Camera.main.orthographicSize, camTargetSize, ref camSizeVelocity, 0.24f, 1000, Time.deltaTime);

        //line 到指定位置
        if (line.activeSelf)
            line.transform.position = Vector3.SmoothDamp(line.transform.position, new Vector3(-Camera.main.orthographicSize * Camera.main.aspect, targetHeight), ref lineVelocity, 0.24f, 100, Time.deltaTime);

        // The camera eases over 0.24 s, like the size and the line.
        Camera.main.transform.position = Vector3.SmoothDamp(Camera.main.transform.position, camTargetPos, ref camVelocity, 0.24f, 1000, Time.deltaTime);

    }

    /// <summary>
    /// Drives which actions are allowed: touch and pause need RUNNING, resume needs PAUSE, and
    /// spawning needs RUNNING or IDLE.
    /// </summary>
    public enum GameStatus
    {
        IDLE, //闲置
        RUNNING, //进行中
        PAUSE,  //暂停
        FINISH,  //结束
    }
}
