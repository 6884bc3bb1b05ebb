/*
 * Drives an AI car along a chain of road nodes, taking it from a start node to a destination node
 * and letting it park at parking spots along the way. OnEnable picks or keeps a start node, asks
 * the node manager for an A* path and places and orients the car. Each ManualUpdate steers toward
 * the current node, or along a curve through a junction, and moves the car. SetNextNode pops the
 * next node, adjusts the speed limit and keeps per-node car counts and junction-direction queues
 * in step. DisableObject deactivates the car, and OnDisable then releases its node and parking
 * spot and clears the start and end nodes for the next spawn.
 */
using Lanmevia;
using Lake.AI;
using ObjectPooling;
using System;
using System.Collections;
using UnityEngine;

public class NodeFollowObject : MonoBehaviour
{
	public VehiclePath Path;
	public AINode CurrentNode;
	public AINode PreviousNode;
	public AINode StartNode;
	public AINode EndNode;

	public Vector3 CurrentDirectionVector;
	public Vector3 PreviousDirectionVector;

	/// <summary>
	/// DateTime.MinValue means the car has not parked yet; the debug output in ManualUpdate is
	/// skipped while it holds.
	/// </summary>
	public DateTime ParkingStartTime = DateTime.MinValue;
	public string _ParkingStartTime;
	public string _ParkingTimeElapsed;
	/// <summary>
	/// Minutes the car stays parked; SetNextNode compares it with ParkingTimeElapsed.TotalMinutes.
	/// </summary>
	public int ParkingWaitTime;
	[SerializeField] private bool debugParking;

	private bool isParking;
	public bool isParked;
	protected bool previousIsParked;

	[NonSerialized] public float FollowSpeedMultiplier = 1;
	public float FollowSpeed;
	public float MaxSpeed = 10;
	public float RoadMaxSpeed = 10;
	private bool ClearedJunction;
	/// <summary>
	/// Progress along the current junction curve: 0 at the junction, and the car moves on at 0.9.
	/// It can start negative when the car has not yet reached the junction.
	/// </summary>
	public float TimeAlongCurve;

	private Vector3 SteeringNeeded;
	protected float AmountOfSteering;
	private float DistanceToCurrentNode;

	/// <summary>
	/// Divisor applied to the distance to the node when steering normally. A larger value makes the
	/// car turn harder at a given distance, so it steers earlier.
	/// </summary>
	private float SteerEarlyDistanceFactor = 3;
	private float SteerAffectSpeedFactor = 10;

	public bool CanPark = true;

	public float TotalRotation;
	public float PreviousTotalRotation;
	public bool CanOvertake = true;
	public bool AttemptingOvertake;
	public bool IsOvertaking;
	public float OvertakeSteeringMultiplier = 3;
	protected int OvertakeNodeCount;

	[Tooltip("Seconds in between firing sounds. Used to prevent sounds firing too frequently in a small period of time.")]
	public float RepeatDelay = 0.5f;
	private float TimeStep;
	public FMODUnity.EventReference EngineStartEventReference;
	public FMODUnity.EventReference EngineStopEventReference;

	private CarAppearance mAppearance;
	private AIVehicleModel m_vehicleModel;
	/// <summary>
	/// Game-clock time since ParkingStartTime, not real time.
	/// </summary>
	public TimeSpan ParkingTimeElapsed
	{
		get
		{
			return Singleton<TimeManager>.Instance.Timer.GameTime.GetDateTime() - ParkingStartTime;
		}
	}
	private bool hasParked { get { return ParkingWaitTime > 0; } }
	Collider[] parkingColliders;
	const string PLAYER_TAG = "Player";

	/// <summary>
	/// Looks for a CarAppearance on this object first, then on its children, and caches the first
	/// one it finds.
	/// </summary>
	public CarAppearance Appearance
	{
		get
		{
			if (mAppearance == null)
			{
				mAppearance = GetComponent<CarAppearance>();
				if (mAppearance == null)
				{
					mAppearance = GetComponentInChildren<CarAppearance>();
				}
			}

			return mAppearance;
		}
	}

	public AIVehicleModel VehicleModel
	{
		get
		{
			if (m_vehicleModel == null)
			{
				m_vehicleModel = GetComponentInChildren<AIVehicleModel>();
			}
			return m_vehicleModel;
		}
	}

	protected virtual void OnEnable()
	{

		// A new start node is chosen only when none was assigned or the assigned one is a parking
		// spot. Other preset start nodes are kept.
		if (StartNode == null || (StartNode != null && (StartNode is ParkingNode)))
		{
			if (AICarManager.IsStartOfDay && CanPark)
			{
				StartNode = Singleton<AICarManager>.Instance.GetSpawnNodePark();


				bool PlayerIsInRange = true;

				if (StartNode != null && (StartNode is ParkingNode))
				{
					// Checks a 2×2×2 box centred one unit above the spot. If the player is inside
					// it, the car spawns on a road node instead of parking.
					parkingColliders = Physics.OverlapBox(StartNode.transform.position + Vector3.up, Vector3.one, Quaternion.identity);
					if (parkingColliders != null && parkingColliders.Length > 0)
					{
						foreach (Collider col in parkingColliders)
						{
							if (col.CompareTag(PLAYER_TAG))
							{
								StartNode = Singleton<AICarManager>.Instance.GetSpawnNode(CanPark);
								PlayerIsInRange = false;
								break;
							}
						}
					}
					if (PlayerIsInRange)
					{ 
						CurrentNode = StartNode;

						ParkingStartTime = Singleton<TimeManager>.Instance.Timer.GameTime.GetDateTime();

						// Cars parked at the start of the day wait between 0 and TimeRange.x
						// minutes. Cars that park later wait between TimeRange.x and TimeRange.y.
						ParkingWaitTime = (int)UnityEngine.Random.Range(0, (StartNode as ParkingNode).TimeRange.x);

						isParked = true;
						RoadMaxSpeed = 0;
						FollowSpeed = 0; ;
						(CurrentNode as ParkingNode).isAvailable = false;

					}
				}
			}
			else
			{
				StartNode = Singleton<AICarManager>.Instance.GetSpawnNode(CanPark);
			}
		}

		if (StartNode != null)
		{
			if (EndNode == null)
			{
				EndNode = Singleton<AICarManager>.Instance.GetDestinationNode(StartNode, CanPark && !AICarManager.IsStartOfDay);
			}

			CurrentNode = StartNode;
			PreviousNode = null;

			transform.position = CurrentNode.transform.position;

			CurrentNode.AmountOfCarsBoundToThisNode++;

			// Dividing by 3.6 turns the road's km/h value into metres per second. For example, a
			// RoadType of 50 gives about 13.9 times FollowSpeedMultiplier.
			MaxSpeed = ((int)CurrentNode.RoadType / MAX_SPEED_FACTOR) * FollowSpeedMultiplier;
			FollowSpeed = MaxSpeed;
			// The search starts at the first special node after CurrentNode.NextNode, not at
			// CurrentNode itself.
			Path = SimpleSingleton<NodeManager>.Instance.FindPathToAStar(CurrentNode, SimpleSingleton<NodeManager>.Instance.GetNextSpecialNode(CurrentNode.NextNode), EndNode, true);
			

			if (Path.Path != null)
			{
				//if we are parked set the rotation using our first Start Node
				if (isParked)
				{
					if (CurrentNode != null && CurrentNode.PreviousNodes != null && CurrentNode.PreviousNodes.Count > 0)
					{
						transform.rotation = Quaternion.LookRotation((CurrentNode.transform.position - CurrentNode.PreviousNodes[0].transform.position), Vector3.up);
					}

					CurrentDirectionVector = transform.forward;
					TotalRotation = Mathf.Atan(CurrentDirectionVector.x / CurrentDirectionVector.z) * Mathf.Rad2Deg;
				}
				else
				{
					if (Path.Path != null && Path.Path.Count > 0)
					{
						CurrentDirectionVector = Path.Path.Peek().DirectionVectorIn;
						// Steps the car back by the first node's incoming direction, so it starts
						// behind that node and drives into it.
						transform.position -= CurrentDirectionVector;
						if (CurrentDirectionVector.z != 0)
						{
							TotalRotation = Mathf.Atan(CurrentDirectionVector.x / CurrentDirectionVector.z) * Mathf.Rad2Deg;
						}
						float FlipRot = 0;
						// Atan of x/z only covers −90° to 90°, so a backward-facing direction (z <
						// 0) needs an extra 180°.
						if (CurrentDirectionVector.z < 0)
						{
							FlipRot += 180;
						}
			
					if (!Extensions.IsNan(TotalRotation + FlipRot))
					{
						transform.rotation = Quaternion.Euler(0, TotalRotation + FlipRot, 0);
					}
					else
					{
						if (CurrentNode.NextNode != null)
						{
							transform.rotation = Quaternion.LookRotation(CurrentNode.NextNode.transform.position - CurrentNode.transform.position, Vector3.up);
						}
					}
				}
				}
			}
		}
		else
		{
			// With no start node at all, the car is disabled at the end of the frame. ManualUpdate
			// does nothing while this coroutine is pending.
			DisableOnSpawn = StartCoroutine(DisableObjectOnSpawn());
		}
	}

	public const int GLOBAL_MAX_SPEED = 80;
	private float timeEngineStarted;
	private float timeEngineStopped;

	public bool debugAudio = false;
	const float MAX_SPEED_FACTOR = 3.6f;

	/// <summary>
	/// Advances the car by one frame. It chooses between curve following and node steering, moves
	/// the car unless it is parked, and lowers MaxSpeed when the car turns sharply.
	/// </summary>
	public virtual void ManualUpdate()
	{
		if (DisableOnSpawn != null)
		{
			return;
		}

		if (debugParking)
		{
			if (ParkingStartTime != DateTime.MinValue)
			{
				_ParkingStartTime = ParkingStartTime.ToString();
				_ParkingTimeElapsed = ParkingTimeElapsed.TotalMinutes.ToString();
			}
		}

		if (StartNode == null || CurrentNode == null)
		{
			DisableObject();
			return;
		}


		DistanceToCurrentNode = Vector3.Distance(transform.position, CurrentNode.transform.position);
		PreviousDirectionVector = CurrentDirectionVector;
		PreviousTotalRotation = TotalRotation;

		TimeStep = Time.deltaTime;

		if (TimeStep > 0.1f)
		{
			// if our timestep is ever too large this suggests a frame skip
			// therefore it is best to assum roughly a frame's worth of time has passed
			// instead of the total amount
			TimeStep = 0.1f;
		}

		// The car is on a junction exit: it follows a curve from the junction to CurrentNode
		// instead of steering straight at the node.
		if (CurrentNode.ConnectedToJunction && (PreviousNode is JunctionNode))
		{
			//If theres more than one next node get what the next one should be
			JunctionNode JuncPrevious = (PreviousNode as JunctionNode);
			int NextNodeId = JuncPrevious.RoadConnections.IndexOf(CurrentNode);
			if (NextNodeId == -1)
			{
				// Falls back to matching by name when the exact node instance is not in the
				// junction's connections.
				NextNodeId = JuncPrevious.RoadConnections.IndexOf(JuncPrevious.RoadConnections.Find(x => x.name == CurrentNode.name));
			}

			// Advances the curve parameter by distance travelled over curve length. At speed 10,
			// curve length 20 and a step of 0.02 s, it grows by 0.01 per frame.
			TimeAlongCurve += (FollowSpeed / JuncPrevious.CurveLengths[NextNodeId]) * TimeStep;
			if (TimeAlongCurve >= 0)
			{
				CurrentDirectionVector += CalcDirectionVectorOnCurve(JuncPrevious, TimeAlongCurve, NextNodeId);
			}

			if (TimeAlongCurve >= 0.8f && ClearedJunction == false)
			{
				CarIsClearOfIntersection();
			}

			if (TimeAlongCurve >= 0.9f)
			{
				SetNextNode();
			}
		}
		else
		{
			CurrentDirectionVector += CalculateAmountOfSteeringNeeded();

			// While parked, SetNextNode runs every frame, but it returns early until the wait is
			// over.
			if (ObjectCloseToNode() || isParked)
			{
				SetNextNode();
			}
		}


		if (gameObject.activeInHierarchy && !isParked)
		{
			CurrentDirectionVector.Normalize();

			if (!Lanmevia.Extensions.IsNan(CurrentDirectionVector))
			{
				transform.position += CurrentDirectionVector * FollowSpeed * TimeStep;
			}
			// Heading is derived from the direction's x and z. If the result is NaN, for example
			// when both are zero, the rotation is left unchanged.
			TotalRotation = Mathf.Atan(CurrentDirectionVector.x / CurrentDirectionVector.z) * Mathf.Rad2Deg;
			float FlipRot = 180;
			if (CurrentDirectionVector.z > 0)
			{
				FlipRot = 0;
			}
			if (!Lanmevia.Extensions.IsNan(TotalRotation + FlipRot))
			{
				transform.rotation = Quaternion.Euler(0, TotalRotation + FlipRot, 0);
			}
			// Slows the car in proportion to how much its direction changed this frame. A change
			// of 0.05 between the unit vectors gives 1 − 0.05×10 = 0.5 of RoadMaxSpeed.
			MaxSpeed = RoadMaxSpeed * (1 - Vector3.Distance(CurrentDirectionVector, PreviousDirectionVector) * SteerAffectSpeedFactor) * FollowSpeedMultiplier;
		}
	}

	private void LateUpdate()
	{
		// Runs after the frame's updates, so previousIsParked holds the parked state as of the end
		// of the previous frame.
		previousIsParked = isParked;
	}

	/// <summary>
	/// Derivative of a quadratic Bézier from the junction, through its adjustment node, to
	/// CurrentNode, taken 0.05 ahead of t. It gives the normalized tangent the car should head
	/// along.
	/// </summary>
	private Vector3 CalcDirectionVectorOnCurve(JunctionNode Node, float t, int Index)
	{
		float T = t + 0.05f;
		float OneMinusT = 1 - T;
		Vector3 Pos = Node.AdjustmentNodes[Index].CurrentPos;
		Vector3 OGPos = Node.transform.position;
		Vector3 EndPos = CurrentNode.transform.position;
		Vector3 Dir = 2 * OneMinusT * (Pos - OGPos) + (2 * T) * (EndPos - Pos);
		return Dir.normalized;
	}


	/// <summary>
	/// Blends toward the node at a rate that grows as the car gets closer. At speed 10, a 0.02 s
	/// step and 6 units away with factor 3, the rate is 0.2/2 = 0.1 of the needed correction.
	/// </summary>
	private Vector3 CalculateAmountOfSteeringNeeded()
	{
		if (!isParked)
		{
			SteeringNeeded = DesiredDirectionVector(CurrentNode.transform.position) - CurrentDirectionVector;
		}
		if (IsOvertaking)
		{
			// Overtaking uses divisor 2 and a 3× multiplier, so the car swings to the other lane
			// more sharply.
			AmountOfSteering = (FollowSpeed * OvertakeSteeringMultiplier * TimeStep) / (DistanceToCurrentNode / 2);
		}
		else if (isParking)
		{
			AmountOfSteering = (FollowSpeed * TimeStep) / (DistanceToCurrentNode / 2);
		}
		else
		{
			AmountOfSteering = (FollowSpeed * TimeStep) / (DistanceToCurrentNode / SteerEarlyDistanceFactor);
		}
		return SteeringNeeded * AmountOfSteering;
	}

	private Vector3 DesiredDirectionVector(Vector3 MoveToPos)
	{
		return (MoveToPos - transform.position).normalized;
	}

	/// <summary>
	/// Moves the car to the next node on its path. It also handles leaving a parking spot, moving
	/// node counts, carrying over the junction curve progress, and queuing the turn direction for
	/// the next junction.
	/// </summary>
	protected virtual void SetNextNode()
	{
		if (CurrentNode == null)
		{
			Debug.LogError("NodeFollowObject -> SetNextNode called with CurrentNode being null", this.gameObject);
		}
		PreviousNode = CurrentNode;
		TimeAlongCurve = 0;
		ClearedJunction = false;
		// Clears the parked flag when the car is marked parked but is not on a parking node.
		if (isParked && !(CurrentNode is ParkingNode))
		{

			isParked = false;
		}

		if (isParked)
		{
			ParkingNode ParkNode = CurrentNode as ParkingNode;
			// The car leaves when it has waited long enough, or when the autopilot is heading for
			// this spot. Otherwise the method returns and the car stays put.
			if (ParkingTimeElapsed.TotalMinutes > ParkingWaitTime || ParkNode.isTargetedByAutoPilot)
			{
				if (debugAudio)
				{
					Debug.Log("EngineStartEvent", gameObject);
				}
				if (timeEngineStarted <= Time.time + RepeatDelay)
				{
					timeEngineStarted = Time.time;
					if (debugAudio)
					{
						Debug.Log("PlayOneShotAttached: EngineStartEvent", gameObject);
					}
					FMODUnity.RuntimeManager.PlayOneShotAttached(EngineStartEventReference, gameObject);
				}

				isParked = false;

				// Frees the spot for other cars once this one pulls out.
				ParkNode.isAvailable = true;
			}
			else
			{
				return;
			}
		}

		if (Path.Path != null)
		{
			if (Path.Path.Count != 0)
			{
				// Path nodes are removed from the front as they are reached, so Peek gives the
				// node after CurrentNode.
				CurrentNode = Path.Path.Pop();

				if (CurrentNode != null)
				{
					// At a fork whose chosen branch leads to a parking spot, each node up to and
					// including the spot is checked for the player before the car commits to that
					// branch.
					if (CurrentNode is ForkNode && !(this is PlayerAutoPilot))
					{
						var ChoosenIndex = (CurrentNode as ForkNode).RoadConnections.IndexOf(Path.Path.Peek());
						if (((CurrentNode as ForkNode).NextJunctions.Count >= ChoosenIndex) && ChoosenIndex > 0)
						{
							if ((CurrentNode as ForkNode).NextJunctions[ChoosenIndex] is ParkingNode)
							{
								var Node = (CurrentNode as ForkNode).RoadConnections[ChoosenIndex];
								while (true)
								{
									Collider[] parkingColliders;
									parkingColliders = Physics.OverlapBox(Node.transform.position + Vector3.up, Vector3.one,
																	this.transform.rotation);

									foreach (Collider col in parkingColliders)
									{
										//if player is using car or has reset the car
										if (col.CompareTag(PLAYER_TAG))
										{

											// The player is in the way. The car releases the spot
											// and plans a new route, without parking, from this
											// fork.
											var Park = ((CurrentNode as ForkNode).NextJunctions[ChoosenIndex] as ParkingNode);
											Park.isAvailable = true;

											CurrentNode.AmountOfCarsBoundToThisNode++;
											if (PreviousNode != null)
											{
												PreviousNode.AmountOfCarsBoundToThisNode--;
											}

											StartNode = CurrentNode;
											EndNode = Singleton<AICarManager>.Instance.GetDestinationNode(StartNode, false);
											PreviousNode = null;
											if (CurrentNode is JunctionNode)
											{
												// Each exit that is neither a parking spot nor a
												// U-turn replans the route, so Path ends up as the
												// plan from the last such exit.
												for (int i = 0; i < (CurrentNode as JunctionNode).NextJunctions.Count; i++)
												{
													if (!((CurrentNode as JunctionNode).NextJunctions[i] is ParkingNode))
													{
														if ((CurrentNode as JunctionNode).DirectionJuntionNodes[i] != JunctionDirection.U_TURN)
														{
															Path = SimpleSingleton<NodeManager>.Instance.FindPathToAStar(CurrentNode, SimpleSingleton<NodeManager>.Instance.GetNextSpecialNode((CurrentNode as JunctionNode).RoadConnections[i]), EndNode, true);
														}
													}
												}
											}

											else if (CurrentNode is ForkNode)
											{
												Path = SimpleSingleton<NodeManager>.Instance.FindPathToAStar(CurrentNode, SimpleSingleton<NodeManager>.Instance.GetNextSpecialNode((CurrentNode as ForkNode).RoadConnections[0]), EndNode, true);
											}
											return;
										}
									}
									if (Node is ParkingNode)
									{
										break;
									}
									Node = Node.NextNode;
								}
							}
						}
					}

					int MaxSpeedLimit = GLOBAL_MAX_SPEED;
					if (CurrentNode != null)
					{
						MaxSpeedLimit = (int)CurrentNode.RoadType;
					}
					// Caps the limit at 80 km/h. A RoadType of 60 with a speed increase of 1.5
					// gives 90 km/h, which is capped to 80/3.6 ≈ 22.2.
					RoadMaxSpeed = (float)(MaxSpeedLimit / MAX_SPEED_FACTOR) * AutoPilotManager.CurrentSpeedIncrease;
					var RoadMaxSpeedKMS = (RoadMaxSpeed * MAX_SPEED_FACTOR);
					if (RoadMaxSpeedKMS >= GLOBAL_MAX_SPEED)
					{
						RoadMaxSpeed = GLOBAL_MAX_SPEED / MAX_SPEED_FACTOR;
					}
					// Per-node car counts move with the car: +1 on the new node here, −1 on the
					// previous node below.
					CurrentNode.AmountOfCarsBoundToThisNode++;
				}

				if (PreviousNode != null)
				{
					PreviousNode.AmountOfCarsBoundToThisNode--;
					if (PreviousNode is JunctionNode)
					{
						JunctionNode JuncPrevious = (PreviousNode as JunctionNode);
						int NextNodeId = JuncPrevious.RoadConnections.IndexOf(CurrentNode);
						if (NextNodeId == -1)
						{
							NextNodeId = JuncPrevious.RoadConnections.IndexOf(JuncPrevious.RoadConnections.Find(x => x.name == CurrentNode.name));
						}
						Vector3 DirectionToCurrentNode = PreviousNode.transform.position - transform.position;

						// Carries over how far past, or short of, the junction the car already is.
						// This is expressed as a fraction of the curve length.
						float RecalculatedTime = (Vector3.Distance(transform.position, PreviousNode.transform.position) / JuncPrevious.CurveLengths[NextNodeId]);

						// For unit vectors, a distance above 1 means an angle above 60°. That
						// indicates the car is already past the junction, so progress is added.
						// Otherwise the car is short of it: 2 units short on a curve of length 10
						// gives −0.2, which delays curve steering until it reaches 0.
						if (Vector3.Distance(JuncPrevious.DirectionVectorIn, DirectionToCurrentNode.normalized) > 1)
						{
							TimeAlongCurve += RecalculatedTime;
						}
						else
						{
							TimeAlongCurve -= RecalculatedTime;
						}
						// Each node's CurrentJunctionDirection acts as a queue: entries are
						// appended and removed from index 0. The car's turn moves from the
						// junction's queue to the exit node's queue.
						if (PreviousNode.CurrentJunctionDirection.Count > 0)
						{
							PreviousNode.CurrentJunctionDirection.RemoveAt(0);
						}
						CurrentNode.CurrentJunctionDirection.Add(JuncPrevious.DirectionJuntionNodes[NextNodeId]);
					}
				}

				//Check if coming into a junction node
				if (CurrentNode != null && (CurrentNode is JunctionNode))
				{
					JunctionNode CurrentJunc = (CurrentNode as JunctionNode);

					AINode NextNodeToTake;

					//Check the direction the node wants to go
					if (CurrentJunc.RoadConnections.Contains(Path.Path.Peek()))
					{
						NextNodeToTake = Path.Path.Peek();
					}
					else
					{
						NextNodeToTake = CurrentJunc.RoadConnections.Find(x => x.name == Path.Path.Peek().name);
					}
					JunctionDirection DirectionToTakeThroughJunc = CurrentJunc.DirectionJuntionNodes[CurrentJunc.RoadConnections.IndexOf(NextNodeToTake)];
					CurrentNode.CurrentJunctionDirection.Add(DirectionToTakeThroughJunc);

					if (DirectionToTakeThroughJunc == JunctionDirection.LEFT || DirectionToTakeThroughJunc == JunctionDirection.RIGHT)
					{
						RoadMaxSpeed /= 2;
					}
				}

				return;
			}
		}

		//the path was empty
		Debug.LogError($"Path was empty, there may be something wrong with the pathfinding or the car was spawned at a unusual point, From: {StartNode?.ToString()}To: {EndNode?.ToString()}");
		DisableObject();
	}

	/// <summary>
	/// Called once per junction, at 80% of the curve. ClearedJunction is reset in SetNextNode.
	/// </summary>
	private void CarIsClearOfIntersection()
	{
		if (PreviousNode is JunctionNode)
		{
			if (CurrentNode.CurrentJunctionDirection.Count > 0)
			{
				CurrentNode.CurrentJunctionDirection.RemoveAt(0);
			}
		}

		ClearedJunction = true;
	}

	/// <summary>
	/// Returns true when the car is within the node's radius and should move on. Reaching a parking
	/// spot also starts parking.
	/// </summary>
	private bool ObjectCloseToNode()
	{
		if (DistanceToCurrentNode <= CurrentNode.Radius)
		{
			if (CurrentNode is ParkingNode)
			{
				// When the autopilot car reaches a parking spot, it frees the spot and drops its
				// claim on it, and the car is disabled.
				if (this == Singleton<AutoPilotManager>.Instance.AutoPilotScript)
				{
					(CurrentNode as ParkingNode).isAvailable = true;
					(CurrentNode as ParkingNode).isTargetedByAutoPilot = false;
					DisableObject();
					return false;
				}

				if (!isParked)
				{
					ParkingStartTime = Singleton<TimeManager>.Instance.Timer.GameTime.GetDateTime();

					var parkingNode = CurrentNode as ParkingNode;
					// Returning true right after this makes ManualUpdate call SetNextNode, which
					// keeps the car waiting until the parking time has passed.
					ParkingWaitTime = (int)UnityEngine.Random.Range(parkingNode.TimeRange.x, parkingNode.TimeRange.y);

					isParked = true;
					RoadMaxSpeed = 0;
					FollowSpeed = 0; ;

					if (debugAudio)
					{
						Debug.Log("EngineStopEvent", gameObject);
					}
					if (timeEngineStopped <= Time.time + RepeatDelay)
					{
						timeEngineStopped = Time.time;
						if (debugAudio)
						{
							Debug.Log("PlayOneShotAttached: EngineStopEvent", gameObject);
						}
						FMODUnity.RuntimeManager.PlayOneShotAttached(EngineStopEventReference, gameObject);
					}

					// Plans the next trip from the spot now, so the path is ready when the car
					// pulls out.
					StartNode = CurrentNode;
					EndNode = Singleton<AICarManager>.Instance.GetDestinationNode(StartNode, false);
					PreviousNode = null;
					Path = SimpleSingleton<NodeManager>.Instance.FindPathToAStar(CurrentNode, SimpleSingleton<NodeManager>.Instance.GetNextSpecialNode(CurrentNode.NextNode), EndNode, true);
				}
				return true;
			}
			else if (CurrentNode is DestinationNode)
			{
				DisableObject();
				return false;
			}
			return true;
		}

		return false;
	}

	protected Coroutine DisableOnSpawn;
	private IEnumerator DisableObjectOnSpawn()
	{
		yield return new WaitForEndOfFrame();
		DisableObject();
		DisableOnSpawn = null;
	}

	/// <summary>
	/// Deactivating the object triggers OnDisable, which does the per-node clean-up.
	/// </summary>
	public virtual void DisableObject()
	{
		if (Singleton<AICarManager>.HasInstance)
		{
			Singleton<AICarManager>.Instance.Cars.Remove(gameObject);
		}
		transform.SetParent(Singleton<ObjectPoolManager>.Instance.root);
		gameObject.SetActive(false);
	}

	public virtual void OnDisable()
	{
		if (CurrentNode != null)
		{
			// Undoes the count added when the car reached this node, and frees the parking spot if
			// it was on one.
			CurrentNode.AmountOfCarsBoundToThisNode--;
			if (CurrentNode is ParkingNode)
			{
				(CurrentNode as ParkingNode).isAvailable = true;
			}
		}

		if (Singleton<AICarManager>.HasInstance && !Singleton<GameManager>.applicationIsQuitting && !GameManager.IsQuittingToMenu)
		{
			Singleton<AICarManager>.Instance.DeleteCar(this.gameObject);
		}
		if (CurrentNode != null)
		{
			if (CurrentNode is JunctionNode || CurrentNode.ConnectedToJunction == true)
			{
				if (CurrentNode.CurrentJunctionDirection.Count > 0)
				{
					CurrentNode.CurrentJunctionDirection.RemoveAt(0);
				}
			}
		}

		// Clearing these makes the next OnEnable of the pooled object choose a new start and
		// destination.
		StartNode = null;
		EndNode = null;
	}
}
