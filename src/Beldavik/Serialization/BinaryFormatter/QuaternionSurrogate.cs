/*
 * Serialization surrogate that lets BinaryFormatter store a Unity Quaternion as its four float
 * components x, y, z and w, and rebuild it on load.
 */
using UnityEngine;
using System.Runtime.Serialization;

namespace Beldavik.Serialization.BinaryFormatter
{
	/// <summary>
	/// Surrogate for the <see cref="UnityEngine.Quaternion"/> struct
	/// </summary>
	public class QuaternionSurrogate : ISerializationSurrogate
	{
		public QuaternionSurrogate() { }

		public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
		{
			var quaternion = (Quaternion)obj;

			info.AddValue("x", quaternion.x);
			info.AddValue("y", quaternion.y);
			info.AddValue("z", quaternion.z);
			info.AddValue("w", quaternion.w);
		}

		public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
		{
			// The unboxed copy is filled and returned; changing it does not touch obj, so the
			// returned value is what the formatter keeps.
			var quaternion = (Quaternion)obj;

			quaternion.x = info.GetSingle("x");
			quaternion.y = info.GetSingle("y");
			quaternion.z = info.GetSingle("z");
			quaternion.w = info.GetSingle("w");

			return quaternion;
		}
	}
}
