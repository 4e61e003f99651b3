using UnityEngine;

/// <summary>
/// Small helpers the game's scripts share.
/// </summary>
public static class Utility
{
    /// <summary>The direction in the horizontal plane from the other point toward this one, normalised: the
    /// way away from the other (fleeing, being knocked back).</summary>
    public static Vector3 DirectionXZ(Vector3 self, Vector3 other)
    {
        Vector3 dir = self - other;
        dir.y = 0f;
        return dir.normalized;
    }

    /// <summary>True when the value lies between min and max, both included.</summary>
    public static bool WithinRange(float value, float min, float max)
    {
        return value >= min && value <= max;
    }

    /// <summary>Draws an arrow gizmo: a ray with two head lines of the given length and angle.</summary>
    public static void GizmoDrawArrow(Vector3 position, Vector3 direction, Color color, float headLength, float headAngle)
    {
        Gizmos.color = color;
        Gizmos.DrawRay(position, direction);
        Vector3 right = Quaternion.LookRotation(direction) * Quaternion.Euler(0f, 180f + headAngle, 0f) * Vector3.forward;
        Vector3 left = Quaternion.LookRotation(direction) * Quaternion.Euler(0f, 180f - headAngle, 0f) * Vector3.forward;
        Gizmos.DrawRay(position + direction, right * headLength);
        Gizmos.DrawRay(position + direction, left * headLength);
    }

    /// <summary>Where the attacker stands as the defender sees it: within 45 degrees of the defender's
    /// facing is the front, within 45 degrees of its back the rear, and the rest the flanks.</summary>
    public static AttackDirection FindAttackDirection(Transform attacker, Transform defender)
    {
        Vector3 forward = defender.forward;
        forward.y = 0f;
        float angle = Vector3.Angle(forward, DirectionXZ(attacker.position, defender.position));
        if (angle <= 45f) return AttackDirection.Front;
        if (angle >= 135f) return AttackDirection.Rear;
        return AttackDirection.Flank;
    }

    /// <summary>The component of that type on the object, added first when it has none.</summary>
    public static T GetOrAddComponent<T>(this Component component) where T : Component
    {
        T existing = component.GetComponent<T>();
        return existing != null ? existing : component.gameObject.AddComponent<T>();
    }

    /// <summary>The text's UTF-8 bytes, as a save stores the dialogue state; null stays null.</summary>
    public static byte[] StringToByteArray(string text)
    {
        return text != null ? System.Text.Encoding.UTF8.GetBytes(text) : null;
    }

    /// <summary>The text back from its UTF-8 bytes; null stays null.</summary>
    public static string ByteArrayToString(byte[] bytes)
    {
        return bytes != null ? System.Text.Encoding.UTF8.GetString(bytes) : null;
    }

    /// <summary>The date and time the text gives, or DateTime.MinValue when it gives none.</summary>
    public static System.DateTime ParseDateTime(string text)
    {
        System.DateTime value;
        System.DateTime.TryParse(text, out value);
        return value;
    }

    /// <summary>The number the text gives, or the default.</summary>
    public static int ParseInt(string text, int defValue)
    {
        int value;
        return int.TryParse(text, out value) ? value : defValue;
    }

    /// <summary>The enum member the text names, or the default.</summary>
    public static T ToEnum<T>(string text, T defValue) where T : struct
    {
        T value;
        return System.Enum.TryParse(text, out value) ? value : defValue;
    }

    /// <summary>The array's element at the index, or the default when the index lies outside it.</summary>
    public static T GetArrayElementAtOrDefault<T>(T[] array, int index, T defaultValue)
    {
        return index >= 0 && index < array.Length ? array[index] : defaultValue;
    }

    /// <summary>True for an address of the form name@domain.tld, with no spaces; false for null.</summary>
    public static bool IsEmailAddressValid(string address)
    {
        return address != null && System.Text.RegularExpressions.Regex.IsMatch(address, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    }

    /// <summary>Sets every element of the array to the value.</summary>
    public static void Populate<T>(T[] array, T value)
    {
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = value;
        }
    }
}
