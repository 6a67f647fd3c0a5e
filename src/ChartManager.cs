using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the velocities sampled during the race for the results chart.
/// </summary>
public class ChartManager : MonoBehaviour
{
    public static ChartManager instance;

    public float timeOfLastValue;

    private readonly List<float> values = new List<float>();

    private void Awake()
    {
        instance = this;
    }

    public void AddValue(float value)
    {
        values.Add(value);
    }

    public List<float> GetValues()
    {
        return values;
    }

    public void ResetChart()
    {
        values.Clear();
        timeOfLastValue = 0f;
    }
}
