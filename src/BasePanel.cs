/*
 * Shared panel base: enabling a panel clears isEnd, and NextPanel hides this panel's object and
 * then shows the next one.
 */
using UnityEngine;

public class BasePanel : MonoBehaviour
{
    public Animator switchAnim;
    // While true the panel's buttons do nothing.
    public bool isEnd;

    protected void OnEnable()
    {
        isEnd = false;
    }

    protected void OnDisable()
    {
    }

    protected void Update()
    {
    }

    //切换面板
    public void NextPanel(GameObject next)
    {
        gameObject.SetActive(false);
        next.SetActive(true);
    }
}
