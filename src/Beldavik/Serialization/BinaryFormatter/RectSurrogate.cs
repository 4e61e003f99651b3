/*
 * Stores a Unity Rect for BinaryFormatter as four floats: position under x and y, and size under
 * the short keys w and h.
 */
using UnityEngine;
using System.Runtime.Serialization;

namespace Beldavik.Serialization.BinaryFormatter
{
	/// <summary>
	/// Surrogate for the <see cref="UnityEngine.Rect"/> struct
	/// </summary>
	public class RectSurrogate : ISerializationSurrogate
	{
		public RectSurrogate() { }

		public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
		{
			var rectangle = (Rect)obj;

			info.AddValue("x", rectangle.x);
			info.AddValue("y", rectangle.y);
			info.AddValue("w", rectangle.width);
			info.AddValue("h", rectangle.height);
		}

		public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
		{
			var rectangle = (Rect)obj;

			rectangle.x = info.GetSingle("x");
			rectangle.y = info.GetSingle("y");
			// Keys w and h must match those written in GetObjectData; renaming one side stops
			// existing saves from reading back.
			rectangle.width = info.GetSingle("w");
			rectangle.height = info.GetSingle("h");

			return rectangle;
		}
	}
}
