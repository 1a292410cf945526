using UnityEngine;

public enum TouchBaseType
{
    BEGIN, //按下
    MOVE,  //拖动
    END,   //抬起
}

public class TouchBase : MonoBehaviour
{
    public delegate void TouchFunc(int index, TouchBaseType touchType, Vector2 startPos, Vector2 touchPos);

    TouchFunc touchFunc;
    Vector2 startPos;

    public void RegistTouchFunc(TouchFunc func)
    {
        touchFunc += func;
    }

    // Turns this frame's press, drag and release into handler calls. Multi-touch is off, so only
    // the first finger (index 0) counts.
    public void InvokeUpdate(float timDelta)
    {
        if (touchFunc == null)
            return;
        Vector2 touchPos = Input.mousePosition;
        if (Input.GetMouseButtonDown(0))
        {
            startPos = touchPos;
            touchFunc(0, TouchBaseType.BEGIN, startPos, touchPos);
        }
        else if (Input.GetMouseButton(0))
            touchFunc(0, TouchBaseType.MOVE, startPos, touchPos);
        else if (Input.GetMouseButtonUp(0))
            touchFunc(0, TouchBaseType.END, startPos, touchPos);
    }
}
