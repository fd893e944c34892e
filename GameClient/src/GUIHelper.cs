/*
 * IMGUI helpers that draw a colored line by rotating the GUI matrix around its start, and flip
 * screen y into GUI y.
 */
using UnityEngine;

namespace GameClient {
public class GUIHelper {
    static readonly Texture2D Tex = new Texture2D(1, 1);

    public static void DrawLine(Vector2 start, Vector2 end, int width, Color color) {
        Vector2 d = (end - start);
        // Atan only covers -90 to 90 degrees, so leftward lines add 180: from the origin to (-10,
        // 0) gives 0, then 180.
        float a = 180f / (float)Mathf.PI * Mathf.Atan(d.y / d.x);
        if(d.x < 0f) {
            a += 180f;
        }

        int widthDiv2 = (int)Mathf.Ceil(width / 2f);
        Tex.SetPixel(0, 0, color);
        Tex.Apply();
        GUIUtility.RotateAroundPivot(a, start);
        GUI.DrawTexture(new Rect(start.x, start.y - widthDiv2, d.magnitude, width), Tex);
        GUIUtility.RotateAroundPivot(-a, start);
    }

    public static Vector2 ConvertScreenPoint(Vector2 point) {
        point.y = Screen.height - point.y;
        return point;
    }
}
}
