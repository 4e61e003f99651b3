using System;

/// <summary>
/// A range of whole numbers, both ends included (a damage range, for instance).
/// </summary>
[Serializable]
public struct IntRange
{
    public int min;
    public int max;

    public IntRange(int min, int max)
    {
        this.min = min;
        this.max = max;
    }
}
