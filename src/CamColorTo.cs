/*
 * Fades the camera background between theme colors from Res.bkgColor: UpdateTheme sets a target,
 * and Update blends toward it over about one second.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]

public class CamColorTo : MonoBehaviour
{
    private int curTheme = 0;
    private int targetTheme = 0;
    private float themePer = 0.0f;
    private Game game;
    private Camera cam;

    void Awake()
    {
        game = FindObjectOfType<Game>();
        curTheme = game.curTheme;
        targetTheme = curTheme;
        cam = GetComponent<Camera>();
        cam.backgroundColor = Res.bkgColor[curTheme];
    }

    public void UpdateTheme(int newTheme)
    {
        themePer = 0.0f;
        targetTheme = newTheme;
    }

    void Update()
    {
        if (curTheme != targetTheme)
        {
            // themePer grows by elapsed seconds, so a fade lasts one second; once it reaches 1 the
            // target becomes current and the fade stops.
            themePer += Time.deltaTime;
            if (themePer >= 1.0f)
            {
                themePer = 1.0f;
                curTheme = targetTheme;
            }
            cam.backgroundColor = Color.Lerp(Res.bkgColor[curTheme], Res.bkgColor[targetTheme], themePer);
        }
    }
}
