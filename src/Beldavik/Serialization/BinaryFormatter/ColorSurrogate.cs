/*
 * Lets a BinaryFormatter store a Unity Color as four named float channels, r, g, b and a, and
 * rebuild it from them.
 */
using System.Runtime.Serialization;
using UnityEngine;

namespace Beldavik.Serialization.BinaryFormatter
{
	public class ColorSurrogate : ISerializationSurrogate
	{
		public void GetObjectData( object obj, SerializationInfo info, StreamingContext context )
		{
			Color color = (Color)obj;
			
			info.AddValue( "r", color.r );
			info.AddValue( "g", color.g );
			info.AddValue( "b", color.b );
			info.AddValue( "a", color.a );
		}

		public object SetObjectData( object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector )
		{
			// Unboxing makes a copy, so the channels are set on that copy, and the boxed return
			// value is what the formatter uses.
			Color color = (Color)obj;
			color.r = info.GetSingle( "r" );
			color.g = info.GetSingle( "g" );
			color.b = info.GetSingle( "b" );
			color.a = info.GetSingle( "a" );
			
			return color;
		}
	}
}
