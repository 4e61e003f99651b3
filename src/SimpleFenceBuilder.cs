using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
[RequireComponent(typeof(SimpleFenceBuilderAssets))]
public class SimpleFenceBuilder : MonoBehaviour
{
	public SimpleFenceBuilderAssets sfb;		// referencing the assets script so that we can grab fence prefabs

	public float probBrokenFence;				// probability of a random broken fence

	public int gatesEvery;						// gates/misc items every
	public int noOfFences;						// no of fences to build

	public enum _rotationType
	{
		Random,
		Fixed
	}
	public _rotationType rotationType;
	public int maxRandomRotation;				// max random rotation angle on either side of current angle
	public int fixedRotation;					// fixed rotation angle
	public int rotationPlusMinus;				// plus or minus rotation
	public float sinkIntoTerrain;				// sink fence into terrain

	public int seed;							// random no to create design with (so it can be recreated if needed)

	public int designMode;						// mode we're working in (0 = random, 1 = repeat pattern)

	public bool chainLinkFences = true;			// connect individual fences together (so that moving one moves them all
	public bool useRandomRotation;				// random fence rotation
	public bool createNewSeed;					// create a new seed for random creation
	public bool keepInGeneralDirection = true;	// keep fence roughly in original direction
	public bool haveMinimumFenceLength;
	public float fenceMustBeAtLeastThisLong;
	public bool stopAfterLengthReached = true;
	public bool fenceFollowsSlope;
	public float padding;						// distance between fences (0 = sits next to each other)

	public bool resetPivots;					// (un) zero pivots (so that we can manually rotate fences and have them placed correctly)
	public bool resetPivotsCertain;				// are you sure? - reconfirm

	public bool repeatTurnPattern;				// repeat turn directions

	private bool anchorObjRemoved;				// is the object's mesh removed?
	public Terrain terrain;						// active terrain in scene
	private float height;						// height position of terrain
	private float oldHeight;					// previous height position of terrain

	private float fenceLength = 0f;				// calculate the length of the fence as we go along

	// editor views
	public bool showFenceDesignMode;
	public bool showFenceCharacteristics;
	public bool showFenceDetails;
	public bool showFenceMiscellany;

	/*
	 * DIRECTION CHANGES
	*/
	[System.Serializable]
	public class _FenceTurns
	{
		public int afterLength;
		public float turnAngle;
	}
	public _FenceTurns[] FenceTurns = new _FenceTurns[10];
	public bool turnsAtSetTimes;

	public bool fenceCreated;

	public int fenceTurnsSize;
	public int lastAddedRotation;

	// needed for updating pivots
	private GameObject tempObject;
	private MeshFilter meshFilter;
	private Mesh mesh;
	private Collider col;

	// used for checking if anything has changed
	private Vector3 lastPosition = new Vector3(-999f, -999f, -999f);
	private Vector3 lastRotation = new Vector3(0f, 0f, 0f);
	private bool positionChanged;

	/**
	 * CREATE OBJECT
	*/
	private int fenceToUse;
	private float gate, _gate;

	private GameObject _prevFenceObject;

	private bool reachedMinimumLength;

	private float fenceRotation;
	private Vector3 fencePosition;
	private float cumulativeRotation;
	private int fenceTurnIndex;
	private float fenceTurnLength;
	private float lastAngle;

	private bool applyTurn;

	private int fence;

	private int numMiscLeft;
	private int numGoodLeft;
	private int numBrokenLeft;

	private GameObject newFence;

	/**
	 * Called when this class is loaded
	 */
	void Start()
	{
		//get the other SFB script from this object
		sfb = GetComponent<SimpleFenceBuilderAssets>();

		terrain = Terrain.activeTerrain;

		// if object hasn't been created, create it
		if(fenceCreated == false)
		{
			if(createNewSeed)
			{
				NewSeed();
			}

			Create();

			if(useRandomRotation)
			{
				transform.localEulerAngles = new Vector3(0f, Random.Range(0, 360), 0f);
			}
		}
	}

	float SampleTerrain(Vector3 position)
	{
		terrain = Terrain.activeTerrain;

		if (terrain != null)
		{
			// SampleHeight is relative to the terrain's origin, so its world y is added; without
			// terrain the anchor's own height is used.
			return terrain.SampleHeight(position) + terrain.transform.position.y;
		}

		return transform.position.y;
	}

	/**
	 * Called every frame
	 */
	void Update()
	{
		// if the game is playing, get rid of extra mesh/materials and just leave this object's transform
		if(Application.isPlaying == true)
		{
			// In play mode the anchor's renderer is hidden once and no rebuilding happens.
			if(anchorObjRemoved == false)
			{
				//setup anchor object for fence -- get rid of mesh
				GetComponent<MeshRenderer>().enabled = false;
				anchorObjRemoved = true;
			}
			return;
		}

		// have to adjust component a little otherwise when moved/rotated it doesn't update
		// need it to update and move fence

		bool justStarted = false;
		positionChanged = false;

		// need to check it's not started yet and don't want the component updated just yet
		if(lastPosition == new Vector3(-999f, -999f, -999f))
		{
			justStarted = true;
		}

		// don't want any changes to this objects x and z
		transform.localEulerAngles = new Vector3(0f, transform.localEulerAngles.y, 0f);

		// check if rotation has changed
		if(lastRotation != transform.localEulerAngles)
		{
			lastRotation = transform.localEulerAngles;
			positionChanged = true;
		}

		// check if position has changed
		if(lastPosition != transform.position)
		{
			lastPosition = transform.position;
			positionChanged = true;
		}

		// if it changed, move the fence
		if(positionChanged == true && justStarted == false)
		{
			Create();
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		Vector3 position = new Vector3(transform.position.x, transform.position.y + 1.1f, transform.position.z);
		Gizmos.DrawRay(position, Quaternion.AngleAxis(transform.localEulerAngles.y, Vector3.up) * Vector3.forward * 0.5f);
		position += transform.TransformVector(Vector3.forward) * 0.1f;
		for (int i = 1; i < 5; i++)
		{
			position += transform.TransformVector(Vector3.forward) * 0.1f;
			Gizmos.DrawRay(position, Quaternion.AngleAxis(transform.localEulerAngles.y - 150f, Vector3.up) * Vector3.forward * 0.05f);
			Gizmos.DrawRay(position, Quaternion.AngleAxis(transform.localEulerAngles.y + 150f, Vector3.up) * Vector3.forward * 0.05f);
		}
	}

	/**
	* Create a new random seed for random number generation so that it's a little different each time
	*/
	public void NewSeed()
	{
		seed = Random.Range(0, int.MaxValue);
		UnityEngine.Random.seed = seed;
	}

	/**
	* Reset/clear existing fence
	*/
	public void Reset()
	{
		List<Transform> tempList = new List<Transform>();

		if(this.transform != null)
		{
			foreach(Transform child in this.transform)
			{
				tempList.Add(child);
			}

			// Children are collected first because destroying them while iterating the transform
			// changes the collection being enumerated.
			foreach(Transform child in tempList)
			{
				if(Application.isPlaying == true)
				{
					Destroy(child.gameObject);
				}
				else
				{
					DestroyImmediate(child.gameObject);
				}
			}
		}
	}

	/**
	* Position fence anchor on terrain -- uses ground height
	*/
	public void GroundAnchor()
	{
		height = SampleTerrain(new Vector3(transform.position.x, 0f, transform.position.z));

		// Moves the anchor vertically by the gap between terrain height and its current y.
		transform.Translate(new Vector3(0f, height - transform.position.y, 0f), Space.Self);
	}

	/**
	 * Reset pivot to origin
	 */
	void UpdatePivots()
	{
		if(sfb.goodFences.Length > 0)
		{
			for (int i = 0; i < sfb.goodFences.Length; i++)
			{
				if (sfb.goodFences[i].pivotOffset != Vector3.zero)
				{
					if (sfb.goodFences[i].pivotOverride == false)
					{
						UpdateFence(sfb.goodFences[i]);
					}
				}
			}
		}

		if(sfb.brokenFences.Length > 0)
		{
			for (int i = 0; i < sfb.brokenFences.Length; i++)
			{
				if (sfb.brokenFences[i].pivotOffset != Vector3.zero)
				{
					if (sfb.brokenFences[i].pivotOverride == false)
					{
						UpdateFence(sfb.brokenFences[i]);
					}
				}
			}
		}

		if(sfb.miscellany.Length > 0)
		{
			for (int i = 0; i < sfb.miscellany.Length; i++)
			{
				if (sfb.miscellany[i].pivotOffset != Vector3.zero)
				{
					if (sfb.miscellany[i].pivotOverride == false)
					{
						UpdateFence(sfb.miscellany[i]);
					}
				}
			}
		}

		if(sfb.repeatingPattern.Length > 0)
		{
			for (int i = 0; i < sfb.repeatingPattern.Length; i++)
			{
				if (sfb.repeatingPattern[i].pivotOffset != Vector3.zero)
				{
					if (sfb.repeatingPattern[i].pivotOverride == false)
					{
						UpdateFence(sfb.repeatingPattern[i]);
					}
				}
			}
		}
	}
	
	/**
	 * UpdateFence mesh and colliders - random fence mode
	 * Updates the mesh based on the pivotOffset but returns pivotOffset to zero so that 
	 * adding and removing fences will keep the original pivot point in it's original place
	 * even if it's rotated
	 */
	void UpdateFence(SimpleFenceBuilderAssets.Fences fence)
	{
		meshFilter = fence.fenceObject.GetComponent<MeshFilter>();
		mesh = meshFilter ? meshFilter.sharedMesh : null;

		if (mesh)
		{
			col = fence.fenceObject.GetComponent<Collider>();
			Vector3[] vertices = mesh.vertices;

			for(int verts = 0; verts < vertices.Length; verts++)
			{
				// This edits the shared mesh, so every instance and the prefab asset itself move;
				// the offset is then cleared so it is not applied twice.
				vertices[verts] += fence.pivotOffset;
			}

			// update mesh
			mesh.vertices = vertices;
			mesh.RecalculateBounds();

			// update collider
			if (col)
			{
				if (col is BoxCollider)
				{
					((BoxCollider)col).center += fence.pivotOffset;
				}

				if (col is CapsuleCollider)
				{
					((CapsuleCollider)col).center += fence.pivotOffset;
				}

				if (col is SphereCollider)
				{
					((SphereCollider)col).center += fence.pivotOffset;
				}
			}

			// clear out pivotOffset
			fence.pivotOffset = Vector3.zero;
		}
	}

	/**
	* UpdateFence mesh and colliders - repeating fence mode
	*/
	void UpdateFence(SimpleFenceBuilderAssets.FencesRepeated fence)
	{
		meshFilter = fence.fenceObject.GetComponent<MeshFilter>();
		mesh = meshFilter ? meshFilter.sharedMesh : null;

		if (mesh)
		{
			col = fence.fenceObject.GetComponent<Collider>();
			Vector3[] vertices = mesh.vertices;

			for (int verts = 0; verts < vertices.Length; verts++)
			{
				vertices[verts] += fence.pivotOffset;
			}

			// update mesh
			mesh.vertices = vertices;
			mesh.RecalculateBounds();

			// update collider
			if (col)
			{
				if (col is BoxCollider)
				{
					((BoxCollider)col).center += fence.pivotOffset;
				}

				if (col is CapsuleCollider)
				{
					((CapsuleCollider)col).center += fence.pivotOffset;
				}

				if (col is SphereCollider)
				{
					((SphereCollider)col).center += fence.pivotOffset;
				}
			}

			// clear out pivotOffset
			fence.pivotOffset = Vector3.zero;
		}
	}

	/**
	 * Main create function
	 */
	public void Create()
	{
		// Pivots are baked only when both flags are set, as the mesh change affects the prefab
		// assets.
		if (resetPivots == true && resetPivotsCertain == true)
		{
			UpdatePivots();
		}

		switch (designMode)
		{
			case 0:
				// random mode
				CreateRandom();
				break;
			case 1:
				// repeating pattern mode
				CreateRepeatedPattern();
				break;
		}
	}

	/**
	 * Create random fence design
	 */
	public void CreateRandom()
	{
		if (sfb.goodFences.Length == 0 && sfb.brokenFences.Length == 0)
		{
			return;
		}

		Reset();
		// check if anchored to ground
		GroundAnchor();

		// Reseeding before every rebuild makes the same seed give the same layout each time the
		// anchor moves.
		UnityEngine.Random.seed = seed;

		lastAngle = 0f;
		gate = 0;
		fenceRotation = transform.localEulerAngles.y;

		fencePosition = transform.position;
		fencePosition = new Vector3(fencePosition.x, fencePosition.y + sinkIntoTerrain, fencePosition.z);

		height = SampleTerrain(fencePosition);

		fence = 0;
		fenceLength = 0f;

		cumulativeRotation = 0f;
		// The first turn happens once fenceLength reaches FenceTurns[0].afterLength; later
		// thresholds are measured from the length at the previous turn.
		fenceTurnLength = FenceTurns[0].afterLength;
		fenceTurnIndex = 0;
		applyTurn = false;

		ResetNumbersLeft(sfb.miscellany);
		ResetNumbersLeft(sfb.goodFences);
		ResetNumbersLeft(sfb.brokenFences);

		do
		{
			do
			{
				do
				{
					fenceToUse = 0;
					oldHeight = height;

					gate++;
					_gate = 1;
					if (gatesEvery != 0)
					{
						// With gatesEvery = 3, gate runs 1,2,3,... so _gate is 0 on the 3rd, 6th,
						// 9th piece; a value of 0 leaves _gate at 1 and disables misc pieces
						// entirely.
						_gate = gate % gatesEvery;
					}

					numMiscLeft = CalculateRemaining(sfb.miscellany);

					// misc items
					if (_gate == 0 && sfb.miscellany.Length > 0 && numMiscLeft > 0)
					{
						do
						{
							// pick random number
							fenceToUse = UnityEngine.Random.Range(0, sfb.miscellany.Length);
						}
						while (sfb.miscellany[fenceToUse].fenceObject == null || sfb.miscellany[fenceToUse].numberLeft == 0);

						CreateAndPositionFence(sfb.miscellany[fenceToUse], true);
						sfb.miscellany[fenceToUse].numberLeft -= 1;
					}
					else
					{
						// fences
						float prob = Random.Range(0f, 100f);

						// if no good fences, don't calculate
						if(sfb.goodFences.Length == 0)
						{
							// Forcing prob to 0 means the broken branch is taken whenever
							// probBrokenFence is 0 or more, since prob never exceeds it.
							prob = 0f;
						}
						else
						{
							numGoodLeft = CalculateRemaining(sfb.goodFences);
						}

						// Operator precedence groups this as prob > probBrokenFence OR (no broken
						// prefabs AND good prefabs exist AND some remain), so with no broken set a
						// good piece is chosen regardless of the roll.
						if(prob > probBrokenFence || sfb.brokenFences.Length == 0 && sfb.goodFences.Length != 0 && numGoodLeft != 0)
						{
							// good fence

							// don't calculate numbers if no good fences
							if (sfb.goodFences.Length > 0 && numGoodLeft > 0)
							{
								do
								{
									fenceToUse = Random.Range(0, sfb.goodFences.Length);
								}
								while (sfb.goodFences[fenceToUse].fenceObject == null || sfb.goodFences[fenceToUse].numberLeft == 0);

								CreateAndPositionFence(sfb.goodFences[fenceToUse], false);
								sfb.goodFences[fenceToUse].numberLeft -= 1;
							}
						}
						else
						{
							numBrokenLeft = CalculateRemaining(sfb.brokenFences);

							// broken fence
							if (sfb.brokenFences.Length > 0 && numBrokenLeft > 0)
							{
								do
								{
									fenceToUse = Random.Range(0, sfb.brokenFences.Length);
								}
								while (sfb.brokenFences[fenceToUse].fenceObject == null || sfb.brokenFences[fenceToUse].numberLeft == 0);

								CreateAndPositionFence(sfb.brokenFences[fenceToUse], false);
								sfb.brokenFences[fenceToUse].numberLeft -= 1;
							}
						}
					}

					// if it's not a gap
					if (_gate != 0)
					{
						// handle fence rotation afterwards
						HandleFenceRotation();
					}

					fence++;

					int stockLeft = CalculateRemaining(sfb.goodFences) + CalculateRemaining(sfb.brokenFences) + (gatesEvery != 0 ? CalculateRemaining(sfb.miscellany) : 0);
					reachedMinimumLength = fenceLength >= fenceMustBeAtLeastThisLong || stockLeft == 0;
				}
				while (fence < noOfFences && haveMinimumFenceLength == false);
			}
			while (reachedMinimumLength == false && (haveMinimumFenceLength == true && stopAfterLengthReached == true));
		}
		while (haveMinimumFenceLength == true && (stopAfterLengthReached == false && (reachedMinimumLength == false || (reachedMinimumLength == true && fence < noOfFences))));

		// if it's set to automatically place a post at the end of the fence line
		if (sfb.FencePostObject != null)
		{
			CreatePost(fencePosition);
		}
	}

	/**
	 * Calculate number of remaining fence pieces
	 */
	public int CalculateRemaining(SimpleFenceBuilderAssets.Fences[] pieces)
	{
		if (pieces.Length == 0)
		{
			return 0;
		}

		int count = 0;

		for (int i = 0; i < pieces.Length; i++)
		{
			// Entries without a prefab are skipped so the random pick loops never wait on a slot
			// they can never accept.
			if(pieces[i].fenceObject != null)
			{
				count += pieces[i].numberLeft;
			}
		}

		return count;
	}

	/**
	 * Reset how many fences of a certain type are available
	 */
	public void ResetNumbersLeft(SimpleFenceBuilderAssets.Fences[] pieces)
	{
		if (pieces.Length > 0)
		{
			for (int i = 0; i < pieces.Length; i++)
			{
				// A maxNoAvailable of 0 means effectively unlimited; 9999 is used as the stock so
				// numberLeft can still be decremented and summed.
				pieces[i].numberLeft = pieces[i].maxNoAvailable == 0 ? 9999 : pieces[i].maxNoAvailable;
			}
		}
	}

	/**
	 * Create fence in repeated pattern mode
	 * Cycles through the fences in SimpleFenceBuilderAssets.repeatingPattern
	 */
	public void CreateRepeatedPattern()
	{
		if(sfb.repeatingPattern.Length == 0)
		{
			return;
		}

		Reset();
		// check if anchored to ground
		GroundAnchor();

		UnityEngine.Random.seed = seed;

		fenceRotation = transform.localEulerAngles.y;

		fencePosition = transform.position;
		fencePosition = new Vector3(fencePosition.x, fencePosition.y + sinkIntoTerrain, fencePosition.z);

		height = SampleTerrain(fencePosition);

		int count = 0;
		fenceToUse = 0;
		fenceLength = 0f;
		cumulativeRotation = 0f;
		fenceTurnLength = FenceTurns[0].afterLength;
		fenceTurnIndex = 0;

		do
		{
			do
			{
				do
				{
					oldHeight = height;

					if (sfb.repeatingPattern[fenceToUse] != null)
					{
						CreateAndPositionFence(sfb.repeatingPattern[fenceToUse], true);
					}

					// if it's not a gap
					if(sfb.repeatingPattern[fenceToUse].fenceObject.name.StartsWith("Gap") == false)
					{
						// handle fence rotation afterwards
						HandleFenceRotation();
					}

					fenceToUse++;

					// Wraps the pattern index so the repeating list cycles as long as pieces are
					// needed.
					if(fenceToUse == sfb.repeatingPattern.Length)
					{
						fenceToUse = 0;
					}

					count++;

					reachedMinimumLength = fenceLength >= fenceMustBeAtLeastThisLong;
				}
				while (count < noOfFences && haveMinimumFenceLength == false);
			}
			while (reachedMinimumLength == false && (haveMinimumFenceLength == true && stopAfterLengthReached == true));
		}
		while (haveMinimumFenceLength == true && (stopAfterLengthReached == false && (reachedMinimumLength == false || (reachedMinimumLength == true && count < noOfFences))));

		// if it's set to automatically place a post at the end of the fence line
		if (sfb.FencePostObject != null)
		{
			CreatePost(fencePosition);
		}
	}

	/**
	 * Figure out how the next fence should rotate
	 * Called while creating the fence
	 */
	void HandleFenceRotation()
	{
		// rotationType = 0 = Random
		if (rotationType == _rotationType.Random)
		{
			// Random rotation
			if (keepInGeneralDirection == true)
			{
				// Keeping in general direction resets to the anchor's heading each piece, so
				// random offsets do not accumulate into a curve.
				fenceRotation = transform.localEulerAngles.y + Random.Range(-maxRandomRotation, maxRandomRotation);
			}
			else
			{
				fenceRotation += Random.Range(-maxRandomRotation, maxRandomRotation);
			}
		}
		else
		{
			// Fixed rotation
			fenceRotation += fixedRotation;

			if (rotationPlusMinus != 0)
			{
				fenceRotation += Random.Range(-rotationPlusMinus, rotationPlusMinus);
			}
		}

		// keep track of rotation so far (persistent rotation across fences)
		if (rotationType == _rotationType.Random && keepInGeneralDirection == true)
		{
			fenceRotation += cumulativeRotation;
		}

		// if we need to rotate a bit once a certain fence length has been reached
		if (applyTurn == true && turnsAtSetTimes == true)
		{
			// fenceTurnIndex has already advanced past the turn just triggered, so the angle comes
			// from the previous entry; an index of 0 means it wrapped, so the last used entry is
			// fenceTurnsSize - 1.
			int lastTurnIndex = fenceTurnsSize - 1;
			if (fenceTurnIndex != 0)
			{
				lastTurnIndex = fenceTurnIndex - 1;
			}

			fenceRotation += FenceTurns[lastTurnIndex].turnAngle;
			// The turn is added to cumulativeRotation so later pieces keep the new heading even
			// when random rotation recomputes fenceRotation from the anchor's angle.
			cumulativeRotation += FenceTurns[lastTurnIndex].turnAngle;

			applyTurn = false;
		}
	}

	/**
	 * Move fence based on terrain height
	 */
	void FollowSlope(GameObject obj, SimpleFenceBuilderAssets._primaryAxis Axis, Vector3 pt1, Vector3 pt2)
	{
		float angle = GetAngle(pt2, pt1);

		// handle negative change in height
		if (height > oldHeight)
		{
			angle = -angle;
		}

		switch (Axis)
		{
		case SimpleFenceBuilderAssets._primaryAxis.zAxis:
			// calculate the X angle for rotating
			obj.transform.Rotate(angle, 0f, 0f);
			break;
		case SimpleFenceBuilderAssets._primaryAxis.xAxis:
			// calculate the Z angle for rotating
			obj.transform.Rotate(0f, 0f, -angle);
			break;
		}

		// keep track of last angle created, so we can rotate a post
		lastAngle = angle;
	}

	/**
	 * Place a post at the last position in the random fence
	 */
	void CreatePost(Vector3 postPosition)
	{
		// if post not defined, don't do anything
		if (sfb.FencePostObject == null)
		{
			return;
		}

		// create the post
		GameObject g = Instantiate(sfb.FencePostObject, fencePosition, Quaternion.AngleAxis(fenceRotation, Vector3.up));
		g.transform.parent = transform;

		if (chainLinkFences == true && _prevFenceObject != null)
		{
			g.transform.parent = _prevFenceObject.transform;
		}

		// Posts join the chain too, so the next fence hangs off the post.
		_prevFenceObject = g;

		height = SampleTerrain(fencePosition);

		// rotate it based on terrain slope
		g.transform.Rotate(lastAngle, 0f, 0f);
	}

	/**
	 * Create fence out of prefab object (GameObject gameObject, Vector3 position, float rotation, int Axis)
	 */
	GameObject CreateFence(GameObject obj, Vector3 pos, float rot, SimpleFenceBuilderAssets._primaryAxis Axis)
	{
		// if the fence object is positioned using a different axis, rotate it so that all objects are positioned the same way
		if (Axis == SimpleFenceBuilderAssets._primaryAxis.xAxis)
		{
			// X-axis prefabs are turned -90 degrees so their length axis lines up with the same
			// heading as z-axis prefabs.
			rot -= 90f;
		}

		// create the fence
		return Instantiate(obj, pos, Quaternion.AngleAxis(rot, Vector3.up));
	}

	/**
	 * Create and position a fence piece - random fence mode
	 */
	void CreateAndPositionFence(SimpleFenceBuilderAssets.Fences FenceToPlace, bool GapCheck)
	{
		// A gap checked as such gets a post before it so the fence line ends visibly at the
		// opening.
		if (FenceToPlace.extraFencePosts == SimpleFenceBuilderAssets._posts.Before || FenceToPlace.extraFencePosts == SimpleFenceBuilderAssets._posts.Both || (FenceToPlace.fenceObject.name.StartsWith("Gap") == true && GapCheck == true))
		{
			// if post not defined, don't do anything
			if(sfb.FencePostObject != null)
			{
				CreatePost(fencePosition);
			}
		}

		GameObject newFence = CreateFence(FenceToPlace.fenceObject, fencePosition, fenceRotation, FenceToPlace.primaryAxis);

		// translate the mesh so that the pivot point is changed
		if (FenceToPlace.pivotOverride == false)
		{
			newFence.transform.Translate(FenceToPlace.pivotOffset);
		}

		// move the created fence to the parent
		newFence.transform.parent = transform;

		if (chainLinkFences == true && _prevFenceObject != null)
		{
			// Chaining parents each piece to the previous one, so moving any piece drags every
			// later piece with it.
			newFence.transform.parent = _prevFenceObject.transform;
		}

		_prevFenceObject = newFence;

		// store current position so we can figure % out how much the terrain height has changed
		Vector3 oldFencePos = fencePosition;

		/** calculate fence position **/
		// work out where the next fence will be positioned
		fencePosition += GetTransformVector(newFence, padding, FenceToPlace.lengthOverride == true ? FenceToPlace.setLengthAt : FenceToPlace.fenceLength, FenceToPlace.primaryAxis);

		// check terrain height
		height = SampleTerrain(fencePosition);
		// adjust location by terrain height
		fencePosition += new Vector3(0f, height - oldHeight, 0f);

		// optional if fence should follow terrain slope
		if (fenceFollowsSlope == true)
		{
			FollowSlope(newFence, FenceToPlace.primaryAxis, oldFencePos, fencePosition);
		}
		/** End **/

		// keep track of the fence's length
		fenceLength += FenceToPlace.fenceLength;

		/** handle fence change in direction **/
		if ((fenceLength >= fenceTurnLength && turnsAtSetTimes == true && fenceTurnIndex != FenceTurns.Length && fenceTurnIndex != fenceTurnsSize && repeatTurnPattern == false) || (fenceLength >= fenceTurnLength && turnsAtSetTimes == true && repeatTurnPattern == true))
		{
			fenceTurnIndex++;
			// Without repeatTurnPattern the index stays at the end value and the outer condition
			// stops further turns.
			if (fenceTurnIndex == FenceTurns.Length || fenceTurnIndex == fenceTurnsSize)
			{
				if(repeatTurnPattern == true)
				{
					fenceTurnIndex = 0;
				}
			}

			applyTurn = true;

			// Example: turns after 10 then 5 give a first turn at length 10 and the next at 15,
			// since each afterLength is added to the length reached so far.
			if (fenceTurnIndex < FenceTurns.Length)
			{
				fenceTurnLength = fenceLength + FenceTurns[fenceTurnIndex].afterLength;
			}
		}
		/** End **/

		// if it's set to automatically place a post after the fence
		if (FenceToPlace.extraFencePosts == SimpleFenceBuilderAssets._posts.After || FenceToPlace.extraFencePosts == SimpleFenceBuilderAssets._posts.Both)
		{
			// if post not defined, don't do anything
			if (sfb.FencePostObject != null)
			{
				CreatePost(fencePosition);
			}
		}
	}

	/**
	 * Create and position a fence piece - repeating fence mode
	 */
	void CreateAndPositionFence(SimpleFenceBuilderAssets.FencesRepeated FenceToPlace, bool GapCheck)
	{
		if (FenceToPlace.extraFencePosts == SimpleFenceBuilderAssets._posts.Before || FenceToPlace.extraFencePosts == SimpleFenceBuilderAssets._posts.Both || (FenceToPlace.fenceObject.name.StartsWith("Gap") == true && GapCheck == true))
		{
			// if post not defined, don't do anything
			if (sfb.FencePostObject != null)
			{
				CreatePost(fencePosition);
			}
		}

		GameObject newFence = CreateFence(FenceToPlace.fenceObject, fencePosition, fenceRotation, FenceToPlace.primaryAxis);

		// translate the mesh so that the pivot point is changed
		if (FenceToPlace.pivotOverride == false)
		{
			newFence.transform.Translate(FenceToPlace.pivotOffset, Space.Self);
		}

		// move the created fence to the parent
		newFence.transform.parent = transform;

		if (chainLinkFences == true && _prevFenceObject != null)
		{
			newFence.transform.parent = _prevFenceObject.transform;
		}

		_prevFenceObject = newFence;

		// store current position so we can figure % out how much the terrain height has changed
		Vector3 oldFencePos = fencePosition;

		/** calculate fence position **/
		// work out where the next fence will be positioned
		fencePosition += GetTransformVector(newFence, padding, FenceToPlace.lengthOverride == true ? FenceToPlace.setLengthAt : FenceToPlace.fenceLength, FenceToPlace.primaryAxis);

		// check terrain height
		height = SampleTerrain(fencePosition);
		// adjust location by terrain height
		fencePosition += new Vector3(0f, height - oldHeight, 0f);

		// optional if fence should follow terrain slope
		if (fenceFollowsSlope == true)
		{
			FollowSlope(newFence, FenceToPlace.primaryAxis, oldFencePos, fencePosition);
		}
		/** End **/

		// keep track of the fence's length
		fenceLength += FenceToPlace.fenceLength;

		/** handle fence change in direction **/
		if ((fenceLength >= fenceTurnLength && turnsAtSetTimes == true && fenceTurnIndex != FenceTurns.Length && fenceTurnIndex != fenceTurnsSize && repeatTurnPattern == false) || (fenceLength >= fenceTurnLength && turnsAtSetTimes == true && repeatTurnPattern == true))
		{
			fenceTurnIndex++;

			if (fenceTurnIndex == FenceTurns.Length || fenceTurnIndex == fenceTurnsSize)
			{
				if(repeatTurnPattern == true)
				{
					fenceTurnIndex = 0;
				}
			}

			applyTurn = true;

			if (fenceTurnIndex < FenceTurns.Length)
			{
				fenceTurnLength = fenceLength + FenceTurns[fenceTurnIndex].afterLength;
			}
		}
		/** End **/

		// if it's set to automatically place a post after the fence
		if (FenceToPlace.extraFencePosts == SimpleFenceBuilderAssets._posts.After || FenceToPlace.extraFencePosts == SimpleFenceBuilderAssets._posts.Both)
		{
			// if post not defined, don't do anything
			if (sfb.FencePostObject != null)
			{
				CreatePost(fencePosition);
			}
		}
	}

	/**
	 * Work out next position of the fence based on the object's forward facing position
	 */
	Vector3 GetTransformVector(GameObject obj, float padding, float length, SimpleFenceBuilderAssets._primaryAxis Axis)
	{
		// work out position of fence
		// fence's pivot point needs to be towards the back/bottom of fence - usually centered is best, then back

		// need to know which axis the fence is around
		Vector3 vector = new Vector3();

		switch (Axis)
		{
		case SimpleFenceBuilderAssets._primaryAxis.zAxis:
			// Padding is added in the piece's local space before scaling, so it is multiplied by
			// the length too: length 2 with padding 0.1 advances 2.2 units.
			vector = obj.transform.TransformVector(Vector3.forward + new Vector3(0f, 0f, padding)) * length;
			break;
		case SimpleFenceBuilderAssets._primaryAxis.xAxis:
			// Vector3.left times -length points along +X, matching the -90 degree turn given to
			// x-axis prefabs.
			vector = obj.transform.TransformVector(Vector3.left - new Vector3(padding, 0f, 0f)) * -length;
			break;
		}

		return vector;
	}

	/**
	 * Returns the x angle between two points (used for working out slopes of terrain)
	 */
	float GetAngle(Vector3 newPos, Vector3 oldPos)
	{
		// create a line based on the points
		Vector3 line = newPos - oldPos;
		// ignore the height part of it and flatten it out
		Vector3 forward = new Vector3(line.x, 0f, line.z);
		// work out the angle of the line and we have the x angle
		return Vector3.Angle(line, forward);
	}
}
