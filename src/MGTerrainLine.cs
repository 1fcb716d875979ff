/*
 * One terrain line beside a road: offsets, a curve, a random height flag and two vertex colors,
 * both white by default.
 */
using UnityEngine;

[System.Serializable]
public class MGTerrainLine
{
    [Range(0, 500)]
    public float offsetX;
    [Range(-200, 200)]
    public float offsetY;
    public AnimationCurve curve;
    public bool randomY = false;
    public Color vertexColor = Color.white;
    public Color lastVertexColor = Color.white;

    public MGTerrainLine()
    {
        lastVertexColor = new Color(1, 1, 1, 1);
        vertexColor = new Color(1, 1, 1, 1);
    }

    public MGTerrainLine(float x = 0.0f, float y = 0.0f) : this()
    {
        this.offsetX = x;
        this.offsetY = y;
    }

    /// <summary>
    /// The copy shares the same AnimationCurve object, so editing its keys changes the original
    /// too.
    /// </summary>
    public MGTerrainLine Clone()
    {
        return new MGTerrainLine(offsetX, offsetY) { randomY = randomY, vertexColor = vertexColor, lastVertexColor = lastVertexColor, curve = curve };
    }
}
