/*
 * Models a road junction in which each connection gets a quadratic curve from the junction,
 * through an adjustment node, to the connected node. CreateCurveAdjustment must fill
 * AdjustmentNodes before CalculateCurveLengths or CalcCurvePos index into it, and all three rely
 * on AdjustmentNodes and RoadConnections sharing indices. SortOptions reorders the connections by
 * distance to the next junction and appends a turn type and a restriction flag for each connection
 * in that order.
 */
using System.Collections.Generic;
using UnityEngine;

public class JunctionNode : ForkNode {
	#region Fields
	/// <summary>
	/// After SortOptions, entry i is the turn needed to take connection i, measured against
	/// DirectionVectorIn.
	/// </summary>
	public List<JunctionDirection> DirectionJuntionNodes = new List<JunctionDirection>();
	public List<bool> RoadRestrictions = new List<bool>();

	public AdjustmentNode[] AdjustmentNodes;
	public float[] CurveLengths;
	public bool JunctionRightOfWay;
	public bool U_TurnAllowed;

	public float CurveResolution = 5;
	/// <summary>
	/// Zero draws the default radius of 20; any other value replaces it.
	/// </summary>
	public float DISTANCE_TO_CHECK_FOR_JUNCTION_OVERRIDE = 0;

	//Gameobjects
	public GameObject AdjustmentNodePrefab;

	//Vectors
	private Vector3 PrevSeg;
	#endregion

	protected override void Awake() {
		base.Awake();
	}

	#region Methods
	protected override void OnDrawGizmos() {
		if(Manager == null) {
			Manager = GetComponentInParent<NodeManager>();
		}
	}
	protected override void OnDrawGizmosSelected() {
		if(Manager == null || Manager.ShowNothing) {
			return;
		}
		base.OnDrawGizmosSelected();
		Gizmos.color = new Color(1, 1, 0, 0.5f);
		if(Manager.ShowJunctionRadius) {
			if(DISTANCE_TO_CHECK_FOR_JUNCTION_OVERRIDE == 0) {
				Gizmos.DrawWireSphere(transform.position, 20);
			} else {
				Gizmos.DrawWireSphere(transform.position, DISTANCE_TO_CHECK_FOR_JUNCTION_OVERRIDE);
			}
		}

		if(Manager.ShowSigns && !JunctionRightOfWay) {
			Gizmos.DrawIcon(transform.position + new Vector3(0, 2, 0), "Road Signs/Right_Of_Way");
		}
	}

	public void CreateCurveAdjustment() {
		// Existing nodes are kept by index, so repeated calls keep placed adjustments. Only
		// missing or new slots get a prefab instance, parented here and started at the midpoint
		// between junction and connection.
		AdjustmentNode[] OldAdjustmNodes = AdjustmentNodes;
		AdjustmentNodes = new AdjustmentNode[RoadConnections.Count];
		foreach(AINode W in RoadConnections) {
			int Index = RoadConnections.IndexOf(W);
			if(OldAdjustmNodes != null && OldAdjustmNodes.Length > Index && OldAdjustmNodes[Index] != null) {
				AdjustmentNodes[Index] = OldAdjustmNodes[Index];
			} else {
				AdjustmentNode Instance = Instantiate(AdjustmentNodePrefab, transform).GetComponent<AdjustmentNode>();
				AdjustmentNodes[Index] = Instance;
				Instance.Junction = this;
				AdjustmentNodes[Index].CurrentPos = Vector3.Lerp(W.transform.position, transform.position, 0.5f);
			}
		}
	}


	public void CalculateCurveLengths() {
		CurveLengths = new float[RoadConnections.Count];
		foreach(AINode P in RoadConnections) {
			int Index = RoadConnections.IndexOf(P);

			float CurveLength = 0;
			// Sampling starts at the junction, which is also the curve point at t=0, so the first
			// step adds zero length.
			PrevSeg = transform.position;
			// With CurveResolution 5 the loop takes 11 samples at t steps of 0.1 and sums the 10
			// chords between them, which slightly underestimates a bent curve.
			for(int i = 0; i <= CurveResolution * 2; i++) {
				float t = (float)i / (CurveResolution * 2);
				Vector3 CurPos = CalcCurvePos(t, Index);
				CurveLength += Vector3.Distance(PrevSeg, CurPos);
				PrevSeg = CurPos;
			}
			CurveLengths[Index] = CurveLength;
		}
	}

	private JunctionDirection CalculateDirection(AINode OtherNode, Vector3 junctionDirection) {
		JunctionDirection Direction = JunctionDirection.STRAIGHT_ON;
		Vector3 NodeDirection = OtherNode.transform.position - transform.position;
		NodeDirection.Normalize();
		float LookAngle = Mathf.Atan2(NodeDirection.x, NodeDirection.z) * Mathf.Rad2Deg;
		float Angle = Mathf.Atan2(junctionDirection.x, junctionDirection.z) * Mathf.Rad2Deg;
		// Atan2 spans -180 to 180 degrees, so the difference is folded back into that range
		// before classifying.
		float relativeAngle = Angle - LookAngle;
		if(relativeAngle > 180) {
			relativeAngle -= 360;
		} else if(relativeAngle < -180) {
			relativeAngle += 360;
		}

		// Beyond 30 degrees is a turn, within 70 degrees of reverse a U-turn, which overrides left or right.
		if(relativeAngle < -30) {
			Direction = JunctionDirection.RIGHT;
		} else if(relativeAngle > 30) {
			Direction = JunctionDirection.LEFT;
		}

		// Example: a difference of 200 degrees folds to -160, which is below -110, so it becomes
		// U_TURN even though it first counted as RIGHT.
		if(relativeAngle < -(180 - 70) || relativeAngle > 180 - 70) {
			Direction = JunctionDirection.U_TURN;
		}

		if(Direction == JunctionDirection.U_TURN) {
			// A U-turn makes this junction and the other node each other's neighbors.
			OtherNode.JunctionNodeNeighbor = this;
			OtherNode.NeighborNode = OtherNode.JunctionNodeNeighbor;
			this.NeighborNode = OtherNode;
		}

		return Direction;
	}

	public Vector3 CalcCurvePos(float t, int Index) {
		float omt = 1f - t;
		Vector3 Point1 = AdjustmentNodes[Index].CurrentPos;
		Vector3 Point2 = RoadConnections[Index].transform.position;
		Vector3 Ansatz = transform.position;
		// At t=0 this gives the junction, at t=1 the connected node, and at t=0.5 a quarter of the
		// junction plus half the control point plus a quarter of the node.
		return Mathf.Pow(omt, 2) * Ansatz + 2f * omt * t * Point1 + t * t * Point2;
	}

	public void SortOptions() {
		List<float> DistTN = new List<float>();
		List<AINode> Neighbors = new List<AINode>();
		bool[] Checked = new bool[DistanceToNextJunction.Count];
		// Each pass picks the smallest unchecked distance, keeping the lowest index on ties. For
		// distances 30, 10 and 20 the new order is indices 1, 2, 0.
		foreach(float K in DistanceToNextJunction) {
			int EndIndex = 0;
			float shortestDist = float.MaxValue;
			for(int Index = 0; Index < DistanceToNextJunction.Count; Index++) {
				float L = DistanceToNextJunction[Index];
				if(Checked[Index] || L >= shortestDist) {
					continue;
				}
				shortestDist = L;
				EndIndex = Index;
			}
			Checked[EndIndex] = true;
			DistTN.Add(shortestDist);
			Neighbors.Add(RoadConnections[EndIndex]);
			DirectionJuntionNodes.Add(CalculateDirection(RoadConnections[EndIndex], DirectionVectorIn));
			RoadRestrictions.Add(RoadConnections[EndIndex].RestrictedRoad);
		}

		DistanceToNextJunction = DistTN;
		RoadConnections = Neighbors;
	}
	#endregion
}
