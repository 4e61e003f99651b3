using UnityEngine;

/// <summary>
/// A read only field attribute.
/// </summary>
public class ReadOnlyValueAttribute : PropertyAttribute
{
	/// <summary>
	/// The label to use instead of the variable name.
	/// </summary>
	public readonly string Label;

	//////////////////////////////////////////////////////////////////

    /// <summary>
    /// Initializes a new instance of the <see cref="ReadOnlyValueAttribute"/> class.
    /// </summary>
    public ReadOnlyValueAttribute()
    {
        // A null label leaves the field's own name as the one to show.
        this.Label = null;
    }

	/// <summary>
	/// Initializes a new instance of the <see cref="ReadOnlyValueAttribute"/> class.
	/// </summary>
	/// <param name="label">Label.</param>
	public ReadOnlyValueAttribute(string label)
	{
		// Only stored here; the attribute has no drawing code of its own.
		this.Label = label;
	}
}
