/*
 * An editor-only marker drawn through gizmos that remembers where it was placed and whether it was
 * dragged. When PrevPos is zero, the stored CurrentPos is restored. After a move while a junction
 * is set, the new spot is kept and HasBeenAdjusted is raised, which lets NodeManager's
 * ResetConnections keep it instead of destroying it.
 */
using UnityEngine;

public class AdjustmentNode : MonoBehaviour
{
    public NodeManager Manager;
    public Vector3 PrevPos;
    public Vector3 CurrentPos;
    public JunctionNode Junction;
    public bool HasBeenAdjusted;


    private void OnDrawGizmos()
    {
        if (Manager != null)
        {
            if (!Manager.ShowNothing && Manager.ShowAdjustmentNodes)
            {
                if (PrevPos == Vector3.zero)
                {
                    transform.position = CurrentPos;
                    PrevPos = transform.position;
                }

                if (PrevPos != transform.position && Junction != null)
                {
                    CurrentPos = transform.position;
                    HasBeenAdjusted = true;
                }

                if (HasBeenAdjusted)
                {
                    Gizmos.color = Color.cyan;
                    Gizmos.DrawSphere(transform.position, 0.5f);
                }


                Gizmos.color = Color.red;
                Gizmos.DrawSphere(transform.position, 0.2f);

                PrevPos = transform.position;
            }
        }
        else
        {
            Manager = GetComponentInParent<NodeManager>();
        }
    }
}
