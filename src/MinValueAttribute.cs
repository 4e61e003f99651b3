using UnityEngine;

/// <summary>
/// Inspector lower bound for an int or float field. It only limits what the inspector lets one
/// enter; code that writes the field is not checked.
/// </summary>
public class MinValueAttribute : PropertyAttribute
{
    public readonly float min;

    public MinValueAttribute(float min)
    {
        this.min = min;
    }
}
