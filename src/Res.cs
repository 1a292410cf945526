using UnityEngine;

// One entry a theme.
public static class Res
{
    //背景
    public static Color[] bkgColor =
    {
        new Color(0.13f, 0.16f, 0.24f),
        new Color(0.96f, 0.91f, 0.80f),
        new Color(0.10f, 0.27f, 0.25f),
        new Color(0.35f, 0.18f, 0.38f),
    };
    //下落的方块
    public static Color[] upColor =
    {
        new Color(0.98f, 0.75f, 0.18f),
        new Color(0.91f, 0.33f, 0.29f),
        new Color(0.96f, 0.60f, 0.47f),
        new Color(0.45f, 0.85f, 0.95f),
    };
    //地板和积木塔
    public static Color[] downColor =
    {
        new Color(0.40f, 0.70f, 0.95f),
        new Color(0.25f, 0.45f, 0.60f),
        new Color(0.55f, 0.85f, 0.55f),
        new Color(0.98f, 0.85f, 0.40f),
    };
}
