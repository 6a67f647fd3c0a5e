using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plots the velocities recorded during the race as dots joined by lines, one step of xSpacing for
/// each sampleInterval.
/// </summary>
public class UI_ChartCreator : MonoBehaviour
{
    [Header("Parents")]
    public RectTransform dotsParent;
    public RectTransform linesParent; // Can be null; lines are then drawn on dotsParent
    [Header("Prefabs")]
    public GameObject dotPrefab;
    public GameObject linePrefab;

    [Header("Chart Layout")]
    public Vector2 startOffset = new Vector2(0f, 0f);
    public float xSpacing = 47f;
    public float yScale = 9f;

    public float sampleInterval = 0.2f;

    void Start()
    {
        DrawChart();
    }

    public void DrawChart()
    {
        // Clear old chart
        ClearChart();

        if (ChartManager.instance == null)
            return;

        // Get velocities recorded during race
        List<float> values = ChartManager.instance.GetValues();

        if (values == null || values.Count == 0)
            return;

        // Safety: if lines parent not assigned, draw lines also on dotsParent.
        if (linesParent == null)
            linesParent = dotsParent;

        // Time covered by the last interval
        float lastIntervalTime = Mathf.Clamp(ChartManager.instance.timeOfLastValue, 0f, sampleInterval);

        Vector2? previousPos = null;
        for (int i = 0; i < values.Count; i++)
        {
            // Compute X position
            float x;

            // Every point except the last is evenly spaced.
            if (i < values.Count - 1)
            {
                // Normal evenly spaced points
                x = startOffset.x + (i * xSpacing);
            }
            else
            {
                // Last velocity is a fractional time
                if (values.Count == 1)
                {
                    // Only one point total — place at start
                    x = startOffset.x;
                }
                else
                {
                    // Fraction of interval used
                    float lastFraction = lastIntervalTime / sampleInterval;

                    // X = (index of previous point) + fraction
                    x = startOffset.x + ((i - 1) * xSpacing) + (lastFraction * xSpacing);
                }
            }

            // Y = velocity scaled
            float y = startOffset.y + (values[i] * yScale);

            Vector2 anchoredPos = new Vector2(x, y);

            // Each line joins the point before to this one, so n points give n-1 lines.
            if (previousPos.HasValue)
            {
                CreateLine(previousPos.Value, anchoredPos);
            }

            // Create dot
            CreateDot(anchoredPos);

            previousPos = anchoredPos;
        }
    }

    void CreateDot(Vector2 anchoredPos)
    {
        GameObject dot = Instantiate(dotPrefab, dotsParent);
        RectTransform rt = dot.GetComponent<RectTransform>();
        rt.anchoredPosition = anchoredPos;
    }

    void CreateLine(Vector2 start, Vector2 end)
    {
        // The line is centred between the two points, rotated to their angle and stretched to
        // their distance; the prefab's pivot has to be at its centre.
        GameObject line = Instantiate(linePrefab, linesParent);
        RectTransform rt = line.GetComponent<RectTransform>();

        // Vector from start to end
        Vector2 diff = end - start;

        // Length of the line = distance between points
        float length = diff.magnitude;

        // Angle of line in degrees = rotation for “pointing”
        float angle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;

        // Midpoint position - line anchored at its center
        Vector2 midPoint = (start + end) * 0.5f;
        rt.anchoredPosition = midPoint;
        rt.localRotation = Quaternion.Euler(0f, 0f, angle);

        // Update width to match line length
        Vector2 size = rt.sizeDelta;
        size.x = length;
        rt.sizeDelta = size;
    }

    void ClearChart()
    {
        // Destroy all dots
        if (dotsParent != null)
        {
            // Children are destroyed from last to first.
            for (int i = dotsParent.childCount - 1; i >= 0; i--)
            {
                Destroy(dotsParent.GetChild(i).gameObject);
            }
        }

        // Destroy all lines
        if (linesParent != null && linesParent != dotsParent)
        {
            for (int i = linesParent.childCount - 1; i >= 0; i--)
            {
                Destroy(linesParent.GetChild(i).gameObject);
            }
        }
    }
}
