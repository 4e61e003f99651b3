/*
 * Serialization surrogate that lets BinaryFormatter store a Unity Vector3 as three floats keyed x,
 * y and z.
 */
using UnityEngine;
using System.Runtime.Serialization;

namespace Beldavik.Serialization.BinaryFormatter
{
	/// <summary>
	/// Surrogate for the <see cref="UnityEngine.Vector3"/> struct
	/// </summary>
	public class Vector3Surrogate : ISerializationSurrogate
	{
		public Vector3Surrogate() { }

		public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
		{
			var vector = (Vector3)obj;

			info.AddValue("x", vector.x);
			info.AddValue("y", vector.y);
			info.AddValue("z", vector.z);
		}

		public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
		{
			var vector = (Vector3)obj;

			// GetSingle reads each key back as a float; a missing key makes SerializationInfo
			// throw, which stops deserialization.
			vector.x = info.GetSingle("x");
			vector.y = info.GetSingle("y");
			vector.z = info.GetSingle("z");

			return vector;
		}
	}
}
