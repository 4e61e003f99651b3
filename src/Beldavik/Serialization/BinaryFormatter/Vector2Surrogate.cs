/*
 * Serialization surrogate that lets BinaryFormatter store a Unity Vector2 as two floats under x
 * and y, and rebuild it on load.
 */
using UnityEngine;
using System.Runtime.Serialization;

namespace Beldavik.Serialization.BinaryFormatter
{
	/// <summary>
	/// Surrogate for the <see cref="UnityEngine.Vector2"/> struct
	/// </summary>
	public class Vector2Surrogate : ISerializationSurrogate
	{
		public Vector2Surrogate() { }

		public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
		{
			var vector = (Vector2)obj;

			info.AddValue("x", vector.x);
			info.AddValue("y", vector.y);
		}

		public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
		{
			var vector = (Vector2)obj;

			vector.x = info.GetSingle("x");
			vector.y = info.GetSingle("y");

			// Returns the filled copy, because the unboxed vector is a separate value from obj.
			return vector;
		}
	}
}
