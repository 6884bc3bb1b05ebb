/*
 * Defines one NPC walk route as an ordered list of WalkPoints, which NPCBehaviour walks in index
 * order. SetWalkCycle rebuilds that list from the object's direct children in hierarchy order,
 * numbers them from 1 into Order, and renames each for the editor from its number, its action and
 * its wait. OnDrawGizmos draws the route as a closed loop through the listed points.
 */
using System.Collections.Generic;
using UnityEngine;


    public class WalkCycle : MonoBehaviour
    {
        public List<WalkPoint> WalkPoints = new List<WalkPoint>();
        
        /// <summary>
        /// Every direct child must carry a WalkPoint, because each one is added and numbered
        /// without a check.
        /// </summary>
        public void SetWalkCycle()
        {
            int JSONIndex = 1;
            string WalkPointTitle;
            string walkPointWalkBool;
            string walkPointTrigger;
            string walkPointTimeAtDestination;
            
            //Get currently SET walkpoints in the editor.
            WalkPoints.Clear();
            
            foreach (Transform child in transform)
            {
                WalkPoint newWalkPoint = child.GetComponent<WalkPoint>();
                WalkPoints.Add(newWalkPoint);
                newWalkPoint.Order = JSONIndex;
                
                walkPointWalkBool = WalkPoints[JSONIndex - 1].AnimatorBool;
                walkPointTrigger = WalkPoints[JSONIndex - 1].AnimatorTrigger;
                walkPointTimeAtDestination = " (" + WalkPoints[JSONIndex - 1].Duration + "s)";
                // The number is padded to two digits: Order 3 gives "Walk Point 03" and Order 12
                // gives "Walk Point 12".
                WalkPointTitle = "Walk Point " + (newWalkPoint.Order < 10 ? "0" : "") + newWalkPoint.Order;
                
                // The bool name wins over the trigger name, and either wins over an idle label. A
                // point with neither and zero Duration keeps the bare number, marking it as a
                // pass-through.
                if (walkPointWalkBool != "")
                {
                    WalkPointTitle = WalkPointTitle + " - " + walkPointWalkBool + walkPointTimeAtDestination;
                }
                else if (walkPointTrigger != "")
                {
                    WalkPointTitle = WalkPointTitle + " - " + walkPointTrigger + walkPointTimeAtDestination;
                }
                else if (newWalkPoint.Duration > 0)
                {
                    WalkPointTitle = WalkPointTitle + " - Idle" + walkPointTimeAtDestination;
                }

                newWalkPoint.name = WalkPointTitle;

                JSONIndex++;
            }
        }
        
        private void OnDrawGizmos()
        {
            //Start with a null walkpoint.
            WalkPoint previousWalkPoint = null;
            // The first point is joined to the last one, which closes the loop. A single null
            // entry stops the drawing for the whole cycle.
            foreach (WalkPoint currentWalkPoint in WalkPoints)
            {
                if(currentWalkPoint == null)
                {
                    Debug.LogError("Some walk points are not set properly, please check your walk cycles");
                    return;
                }

                if (previousWalkPoint != null)
                {
                    //Draw Line from current to previous.
                    Gizmos.DrawLine(currentWalkPoint.transform.position, previousWalkPoint.transform.position);
                }
                else
                {
                    //Draw Line from current to last.
                    Gizmos.DrawLine(currentWalkPoint.transform.position, WalkPoints[WalkPoints.Count - 1].transform.position);
                }

                previousWalkPoint = currentWalkPoint;
            }
        }
    }
