using System;
using UnityEngine;

/// <summary>
/// The WeaponSocket class is used for mounting the weapons on the mountView.
/// </summary>
[System.Serializable]
public class WeaponSocket
{
    /// <summary>
    /// Identifies the socket; the offsets below apply relative to where the weapon is mounted.
    /// </summary>
    public string name;
    
    public Vector3 positionOffset;
    public Vector3 rotationOffset;
}
