// Part of the replacement for TeamUtility's Input Manager (TeamUtility.IO), written from the game's
// calls: an input configuration is a named set of axes and buttons, as IInputLoader loads and
// IInputSaver saves them and InputManager reads them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TeamUtility.IO
{
	[Serializable]
	public class InputConfiguration
	{
		public string name;
		public List<AxisConfiguration> axes;
	}

	/// <summary>One named axis or button. A button reads its positive key; a digital axis its positive less its negative
	/// key, smoothed toward that at sensitivity per second; a mouse axis the mouse's move this frame (axis 0 = x, 1 = y)
	/// times sensitivity; a remote axis or button what the game's code sets through InputManager.</summary>
	[Serializable]
	public class AxisConfiguration
	{
		public string name;
		public InputType type;
		public KeyCode positive;
		public KeyCode negative;
		public float sensitivity = 1f;
		public int axis;

		[NonSerialized] internal float m_value;
		[NonSerialized] internal float m_rawValue;
		[NonSerialized] internal float m_remoteValue;
		[NonSerialized] internal bool m_remoteDown;
		[NonSerialized] internal bool m_remoteWasDown;
		[NonSerialized] internal bool m_remotePressed;

		internal void Update(Vector3 mouseMove, float deltaTime)
		{
			switch (type)
			{
				case InputType.Button:
					m_rawValue = Input.GetKey(positive) ? 1f : 0f;
					m_value = m_rawValue;
					break;
				case InputType.DigitalAxis:
					m_rawValue = (Input.GetKey(positive) ? 1f : 0f) - (Input.GetKey(negative) ? 1f : 0f);
					m_value = sensitivity > 0f ? Mathf.MoveTowards(m_value, m_rawValue, sensitivity * deltaTime) : m_rawValue;
					break;
				case InputType.MouseAxis:
					m_rawValue = (axis == 0 ? mouseMove.x : mouseMove.y) * sensitivity;
					m_value = m_rawValue;
					break;
				case InputType.RemoteAxis:
					m_rawValue = m_remoteValue;
					m_value = m_remoteValue;
					break;
				case InputType.RemoteButton:
					m_remotePressed = m_remoteDown && !m_remoteWasDown;
					m_remoteWasDown = m_remoteDown;
					m_rawValue = m_remoteDown ? 1f : 0f;
					m_value = m_rawValue;
					break;
			}
		}

		internal bool ButtonDown
		{
			get { return type == InputType.RemoteButton ? m_remotePressed : Input.GetKeyDown(positive); }
		}
	}
}
