// Replacement for Simple Fence Builder's SimpleFenceBuilderAssets: the companion component that holds
// the fence prefabs SimpleFenceBuilder builds with, written from that file's calls. Its entries are
// classes, so that the builder's changes to an entry (numberLeft, pivotOffset) stay in the list.
using System;
using UnityEngine;

public class SimpleFenceBuilderAssets : MonoBehaviour
{
	// which local axis of the prefab runs along the fence
	public enum _primaryAxis
	{
		zAxis,
		xAxis
	}

	// where an extra post goes with a piece
	public enum _posts
	{
		None,
		Before,
		After,
		Both
	}

	[Serializable]
	public class Fences
	{
		public GameObject fenceObject;
		public Vector3 pivotOffset;				// moves the piece from its pivot
		public bool pivotOverride;				// ignore pivotOffset
		public int numberLeft;					// how many can still be used in this build
		public int maxNoAvailable;				// how many a build may use (0 = no limit)
		public _posts extraFencePosts;
		public _primaryAxis primaryAxis;
		public float fenceLength;				// distance to the next piece
		public bool lengthOverride;				// use setLengthAt instead of fenceLength
		public float setLengthAt;
	}

	[Serializable]
	public class FencesRepeated
	{
		public GameObject fenceObject;
		public Vector3 pivotOffset;
		public bool pivotOverride;
		public _posts extraFencePosts;
		public _primaryAxis primaryAxis;
		public float fenceLength;
		public bool lengthOverride;
		public float setLengthAt;
	}

	public Fences[] goodFences;
	public Fences[] brokenFences;
	public Fences[] miscellany;					// gates and other pieces placed every gatesEvery
	public FencesRepeated[] repeatingPattern;	// pieces laid in turn in repeating pattern mode
	public GameObject FencePostObject;
}
