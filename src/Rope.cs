/*
 * Builds a physical rope as a chain of hinge-jointed capsule segments running from this object to
 * endPoint, and draws it with a LineRenderer. Rebuild destroys any earlier segments, creates new
 * ones jointDistance apart along the start-to-end direction, and links each segment to the one
 * before it. The first segment hangs from this object's kinematic Rigidbody, and endPoint's hinge
 * connects to the last segment. RebuildLineRenderer sizes the line to the segment count plus one.
 * LateUpdate then copies the segment and endPoint positions into the line every frame.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class Rope : MonoBehaviour {
    public LineRenderer lineRenderer;
    [Range(0.25f, 5f)]
    public float jointDistance = 1f;
    public float width = 0.05f;

    public Transform endPoint;

    [SerializeField]
    HingeJoint[] hinges;
    [SerializeField]
    Rigidbody endRigidBody;
    Rigidbody startRigidBody;
    HingeJoint endJoint;

    private void LateUpdate() {

        UpdateLineRenderer();
    }

    public void Rebuild() {

        if (!endPoint) {
            return;
        }

        if (!startRigidBody) {
            startRigidBody = GetComponent<Rigidbody>();
        }

        startRigidBody.isKinematic = true;
        // The segment count is the start-to-end distance divided by jointDistance, rounded to the
        // nearest whole number: 3.4 units at 1.0 gives 3 segments.
        int jointAmount = Mathf.RoundToInt((transform.position - endPoint.position).magnitude / jointDistance);
        // Segments from an earlier build are destroyed at once, so repeated rebuilds do not stack
        // extra children.
        if (hinges != null) {
            for (int i = 0; i < hinges.Length; i++) {
                DestroyImmediate(hinges[i].gameObject);
            }

            hinges = null;
        }

        hinges = new HingeJoint[jointAmount];

        Vector3 normalizedDirectionToEnd = (endPoint.position - transform.position).normalized;
        // The local direction is needed because segment positions below are set in this
        // transform's space.
        Vector3 localNormalizedDirectionToEnd = transform.InverseTransformDirection(normalizedDirectionToEnd);

        for (int i = 0; i < hinges.Length; i++) {
            GameObject go = new GameObject("Hinge_" + i.ToString());
            // Each segment's up axis points along the rope, which matches the capsule collider's
            // default Y axis.
            go.transform.up = normalizedDirectionToEnd;
            go.transform.parent = transform;
            // Segment i sits i * jointDistance along the rope, so segment 0 sits on the start
            // point.
            go.transform.localPosition = localNormalizedDirectionToEnd * (i * jointDistance);
            // Adding a HingeJoint also adds the Rigidbody it requires, which the next segment and
            // endJoint connect to.
            var rigidBody = go.AddComponent<HingeJoint>();

            var collider = rigidBody.gameObject.AddComponent<CapsuleCollider>();
            collider.radius = width;
            // The capsule centre is offset by half a length, so each capsule spans from its own
            // pivot up to the next segment.
            collider.center = new Vector3(0, jointDistance * 0.5f, 0);
            collider.height = jointDistance;

            // Segment 0 attaches to this object's Rigidbody; every later segment attaches to the
            // previous segment's body.
            if (i == 0) {
                rigidBody.connectedBody = startRigidBody;
            }

            if (i > 0) {
                rigidBody.connectedBody = hinges[i - 1].GetComponent<Rigidbody>();
            }

            hinges[i] = rigidBody;
        }

        // An existing HingeJoint on endPoint is reused, and one is added only when none is found.
        if(endJoint == null) {
            endJoint = endPoint.GetComponent<HingeJoint>();
        }
        
        if(endJoint == null) {
            endJoint = endPoint.gameObject.AddComponent<HingeJoint>();
        }
        
        if (endRigidBody == null) {
            endRigidBody = endPoint.GetComponent<Rigidbody>();
        }

        // The end object hangs from the last segment.
        endJoint.connectedBody = hinges[hinges.Length - 1].GetComponent<Rigidbody>();
        RebuildLineRenderer();
    }

    private void UpdateLineRenderer() {
        if (!lineRenderer) {
            return;
        }

        // This relies on positionCount from RebuildLineRenderer: one point per segment, with the
        // final slot reserved for endPoint.
        for (int i = 0; i < hinges.Length; i++) {
            lineRenderer.SetPosition(i, hinges[i].transform.position);

        }

        lineRenderer.SetPosition(lineRenderer.positionCount - 1, endPoint.position);
    }

    private void RebuildLineRenderer() {
        if (!lineRenderer) {
            return;
        }

        // The line has one more point than there are segments, so it ends exactly at endPoint.
        lineRenderer.positionCount = hinges.Length + 1;
        lineRenderer.useWorldSpace = true;
        // width is also the capsule radius, so doubling it makes the drawn line match the collider
        // diameter.
        lineRenderer.widthMultiplier = width * 2;
        for (int i = 0; i < hinges.Length; i++) {
            lineRenderer.SetPosition(i, hinges[i].transform.position);

        }

        lineRenderer.SetPosition(lineRenderer.positionCount - 1, endPoint.position);
    }

}
