/*
 * Shakes the camera side to side using named profiles. Awake copies the serialized profiles into a
 * dictionary keyed by name. OnCameraShake looks up a profile, resets the timers and starts the
 * shake. LateUpdate then moves the local position along the camera's right axis each frame until
 * the profile's duration has passed. Only one shake runs at a time, and a new call replaces it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public sealed class CameraShake : MonoBehaviour
{
    // Profile
    #region Profile Class
    [Serializable]
    public class Profile
    {
        // Fields...
        public string name;
        /// <summary>
        /// Radians of sine phase added per second, so one full swing cycle lasts 2π divided by this
        /// value.
        /// </summary>
        public float shakeIntensity;
        public float shakeDuration;
        public float shakeDistance;
        /// <summary>
        /// Multiplier applied to the swing distance after each full cycle; a value of 0.5 halves it
        /// every cycle.
        /// </summary>
        public float shakeDecay;
    }
    #endregion

    // Fields...
    [SerializeField]
    private Profile[] _profiles;
    public Dictionary<string, Profile> _profileLookUp;

    private Transform _transform;
    private Profile _profile;
    private float _elapsedTime;
    private float _shakeProgress;
    private float _currentShakeDistance;
    private bool _isAnimating;

    // Methods...
    // MonoBehaviour Methods...
    private void Awake()
    {
        _transform = transform;

        // Initialize Variables
        _profile = null;
        _elapsedTime = 0f;
        _shakeProgress = 0f;
        _currentShakeDistance = 0f;
        _isAnimating = false;

        // Initialize Lookup
        _profileLookUp = new Dictionary<string, Profile>();
        // When profiles share a name, only the first is kept; a null name would make ContainsKey
        // throw.
        foreach (Profile profile in _profiles)
        {
            if (!_profileLookUp.ContainsKey(profile.name))
            {
                _profileLookUp.Add(profile.name, profile);
            }
        }
    }

    private void LateUpdate()
    {
        // Check Is Animating
        if (!_isAnimating)
        {
            return;
        }

        // Update Elapsed Time
        _elapsedTime += TimeManager.deltaTime;

        // Check if Elapsed Time has surpassed duration
        if (_elapsedTime <= _profile.shakeDuration)
        {
            // Add to Shake Progress
            _shakeProgress += TimeManager.deltaTime * _profile.shakeIntensity;

            // Check 2PI
            if (_shakeProgress > Mathf.PI * 2f)
            {
                // The phase wraps to zero and drops any excess over 2π. For example, intensity 20
                // at 0.016 s per frame adds 0.32 rad per frame, so a cycle ends after about 20
                // frames and the distance then shrinks by the decay.
                _shakeProgress = 0f;

                // Decay Shake Distance
                _currentShakeDistance *= _profile.shakeDecay;
            }

            // Calculate Shake Distance
            _transform.localPosition += _transform.right * Mathf.Sin(_shakeProgress) * _currentShakeDistance;
        }
        else
        {
            // Stop
            _isAnimating = false;
        }
    }

    // Camera Shake Methods...
    public void OnCameraShake(string profileName)
    {
        Profile profile = null;
        if (_profileLookUp.TryGetValue(profileName, out profile))
        {
            // A call during a running shake drops the old profile and phase at once.
            _profile = profile;
            _elapsedTime = 0f;
            _shakeProgress = 0f;
            _currentShakeDistance = profile.shakeDistance;
            _isAnimating = true;
        }
        else
        {
            Debug.LogWarning("There is no camera shake profile named " + profileName);
        }
    }
}
