/*
 * Lets BinaryFormatter write and read Unity Color32 values by storing the four byte channels under
 * the keys r, g, b and a.
 */
using UnityEngine;
using System.Runtime.Serialization;

namespace Beldavik.Serialization.BinaryFormatter
{
	/// <summary>
	/// Surrogate for the <see cref="UnityEngine.Color32"/> struct
	/// </summary>
	public class Color32Surrogate : ISerializationSurrogate
	{
		public Color32Surrogate() { }

		public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
		{
			var colour = (Color32)obj;

			info.AddValue("r", colour.r);
			info.AddValue("g", colour.g);
			info.AddValue("b", colour.b);
			info.AddValue("a", colour.a);
		}

		public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
		{
			// Casting obj unboxes a copy, so the channels are set on that copy, and the formatter
			// keeps the returned value.
			var colour = (Color32)obj;

			colour.r = info.GetByte("r");
			colour.g = info.GetByte("g");
			colour.b = info.GetByte("b");
			colour.a = info.GetByte("a");

			return colour;
		}
	}
}
