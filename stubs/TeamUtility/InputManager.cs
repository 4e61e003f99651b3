// Part of the replacement for TeamUtility's Input Manager (TeamUtility.IO), written from the game's
// calls: the scene's InputManager holds the input configurations (set in the inspector) and answers the
// static calls by axis name from the default one (else the first). Keys and the mouse come from the
// engine's Input (the host presses them); remote axes and buttons from the game's own input code.
// Without an InputManager in the scene every axis reads 0 and no button is down.
using System.Collections.Generic;
using UnityEngine;

namespace TeamUtility.IO
{
	public class InputManager : MonoBehaviour
	{
		public List<InputConfiguration> inputConfigurations;
		public string defaultConfiguration;

		static InputManager s_instance;
		static int s_frame = -1;
		static Vector3 s_lastMousePosition;

		/// <summary>The frame whose input the manager read last.</summary>
		public static int frame { get { return s_frame; } }

		void Awake()
		{
			s_instance = this;
			s_frame = -1;
			s_lastMousePosition = Input.mousePosition;
		}

		void Update()
		{
			Refresh();
		}

		public static float GetAxis(string name)
		{
			AxisConfiguration axis = Find(name);
			return axis != null ? axis.m_value : 0f;
		}

		public static float GetAxisRaw(string name)
		{
			AxisConfiguration axis = Find(name);
			return axis != null ? axis.m_rawValue : 0f;
		}

		public static bool GetButtonDown(string name)
		{
			AxisConfiguration axis = Find(name);
			return axis != null && axis.ButtonDown;
		}

		/// <summary>Sets the value a remote axis reads from the next frame on.</summary>
		public static void SetRemoteAxisValue(string name, float value)
		{
			AxisConfiguration axis = Find(name);
			if (axis != null) axis.m_remoteValue = value;
		}

		/// <summary>Holds or lets go a remote button; GetButtonDown holds in the next frame after it goes down.</summary>
		public static void SetRemoteButtonValue(string name, bool down)
		{
			AxisConfiguration axis = Find(name);
			if (axis != null) axis.m_remoteDown = down;
		}

		static AxisConfiguration Find(string name)
		{
			Refresh();
			InputConfiguration configuration = Current();
			if (configuration == null || configuration.axes == null) return null;
			foreach (AxisConfiguration axis in configuration.axes)
			{
				if (axis.name == name) return axis;
			}
			return null;
		}

		static InputConfiguration Current()
		{
			if (s_instance == null || s_instance.inputConfigurations == null || s_instance.inputConfigurations.Count == 0) return null;
			foreach (InputConfiguration configuration in s_instance.inputConfigurations)
			{
				if (configuration.name == s_instance.defaultConfiguration) return configuration;
			}
			return s_instance.inputConfigurations[0];
		}

		// Reads the devices once a frame, at the first call of the frame.
		static void Refresh()
		{
			if (s_frame == Time.frameCount) return;
			InputConfiguration configuration = Current();
			if (configuration == null) return;
			s_frame = Time.frameCount;
			Vector3 mouseMove = Input.mousePosition - s_lastMousePosition;
			s_lastMousePosition = Input.mousePosition;
			if (configuration.axes == null) return;
			foreach (AxisConfiguration axis in configuration.axes)
			{
				axis.Update(mouseMove, Time.unscaledDeltaTime);
			}
		}
	}
}
