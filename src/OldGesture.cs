/*
 * Turns touch and mouse strokes into gesture strings passed to GestureHandlers, along with whether
 * each stroke began on the right half of the screen. Update records the positions of each finger,
 * with ID -1 for the mouse. When a finger lifts, EndRecording classifies the stroke. Taps and
 * single points are dropped. Horizontal swipes that start on a registered button report that
 * button's sequence. Other edge swipes are dropped. Remaining strokes are reduced to corner points
 * by ParseMotionRecords and encoded as a height letter followed by compass letters. A short
 * cooldown after a button hit stops following strokes from matching buttons.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System;

public class OldGesture : Gesture
{
    public bool tapBlocks = false;
    /// <summary>
    /// Points of the stroke in progress, per finger ID; an entry exists only while that finger or
    /// the mouse button is down.
    /// </summary>
    Dictionary<int, List<Vector2>> positionsByFinger = new Dictionary<int, List<Vector2>>();
    /// <summary>
    /// Start side of each stroke; entries are overwritten when an ID starts again and never
    /// removed.
    /// </summary>
    Dictionary<int, bool> startedOnRight = new Dictionary<int, bool>();
    Dictionary<Collider, string> buttons = new Dictionary<Collider, string>();
    Dictionary<Collider, Camera> buttonCameras = new Dictionary<Collider, Camera>();
    /// <summary>
    /// Fraction of screen height a stroke must leave its first point by to count as a swipe; 0.05
    /// on a 1080-pixel screen is 54 pixels.
    /// </summary>
    public float deadzone = 0.05f;
    public float temporalDeadzone = 0.15f;
    /// <summary>
    /// Button cooldown in seconds: Update counts it down while it is zero or above, and
    /// checkAboutButtonTap ignores buttons while it is positive.
    /// </summary>
    float tapState = -1f ;
    // Use this for initialization
    public void Start()
    {
    }
    void EndRecording(int fingerID)
    {
        if(GestureHandlers == null)
        {
            return;
        }
        List<Vector2> positions = positionsByFinger[fingerID];
        if(positions.Count < 1)
        {
            return;
        }
		// A stroke is stationary only if every point stays within this radius of its first point;
		// the loop stops at the first point outside it.
		float deadzoneDistanceMagnitude = deadzone * Screen.height ;
        Vector3 initialPosition = positions[0];
        bool stationary = true;
        for (int i = 1, l = positions.Count; stationary && i < l; i++)
        {
            Vector3 position = positions[i];
            float distMag = (initialPosition - position).magnitude;
            stationary &= distMag < deadzoneDistanceMagnitude;
        }
        if (positions.Count < 2)
        {
            return;
        }
        // The outer tenth on either side counts as the edge: on a 1000-pixel-wide screen, a start
        // x below 100 or above 900.
        bool onEdge = positions[0].x < Screen.width * 0.1f || positions[0].x > Screen.width * 0.9f;
        // The button check runs before the stationary test, so a tap on a button that is then
        // dropped still starts the cooldown.
        string button = checkAboutButtonTap(positions[0],fingerID);
        if (stationary)
        {
            return;
        }
        if(button != null)
        {
            // Only horizontal travel counts because Scale zeroes y. A stroke moving 20 right and
            // 40 up has magnitude 20 and fires nothing, while one moving 31 sideways fires.
            Vector3 deltaVector = positions[positions.Count - 1] - positions[0];
            deltaVector.Scale(new Vector3(1,0,0));
            Debug.Log(deltaVector);
            if(deltaVector.magnitude > 30){
                GestureHandlers(button,startedOnRight[fingerID]);
            }
            return;
        }
        else if(onEdge)
        {
            return;
        }
        string motionStr = ParseMotionRecords(positions);
        GestureHandlers(motionStr,startedOnRight[fingerID]);
    }
    /// <summary>
    /// Simplifies the stroke by splitting it recursively. A region is split at the interior point
    /// with the largest summed distance to both ends if that sum exceeds 1.2 times the end-to-end
    /// distance; otherwise it is split at a sharp reversal. Regions under three points are not
    /// split. The critical points then become segments, each encoded as direction letters.
    /// </summary>
    string ParseMotionRecords(List<Vector2> positions)
    {
        if (positions.Count < 1)
        {
            return String.Empty;
        }
        List<Vector2> criticalPositions = new List<Vector2>();
        criticalPositions.Add(positions[0]);
        // Work queue of sub-strokes still to examine, starting with the whole stroke.
        List<List<Vector2>> toHandle = new List<List<Vector2>>();
        toHandle.Add(positions);
        while (toHandle.Count > 0)
        {
            List<Vector2> region = toHandle[0];
            toHandle.Remove(region);
            if (region.Count < 3)
            {
                continue;
            }
            Vector2 initial = region[0];
            Vector2 end = region[region.Count - 1];
            Vector2? mostInterestingPosition = null;
            float mostInterestingDistance = 0;
            for (int i = 1; i < region.Count - 1; i++)
            {
                Vector2 p = region[i];
                float distanceFromInitial = (p - initial).magnitude;
                float distanceFromEnd = (p - end).magnitude;
                float sumOfDistances = distanceFromInitial + distanceFromEnd;
                // The HasValue test makes the first interior point the candidate even when its
                // summed distance is 0.
                if (mostInterestingDistance < sumOfDistances || !mostInterestingPosition.HasValue)
                {
                    mostInterestingDistance = sumOfDistances;
                    mostInterestingPosition = p;
                }
            }
            float delta = (end - initial).magnitude;
            // Example: ends 100 apart give a threshold of 120. A detour point 80 from one end and
            // 60 from the other sums to 140 and splits the region, while a gentle bend summing to
            // 110 does not.
            float criticalDifference = delta * 1.2f;
            bool isInteresting = mostInterestingPosition.HasValue && mostInterestingDistance > criticalDifference;
            if (!isInteresting)
            {
                // Fallback for folds the distance test misses. relativeDeltaVectors[i] runs from
                // region[i] to region[i + 1]. Two unit steps whose sum is shorter than 0.5 turn by
                // more than about 151 degrees.
                List<Vector2> relativeDeltaVectors = new List<Vector2>();
                for (int i = 1; i < region.Count; i++)
                {
                    Vector2 delta2 = region[i] - region[i - 1];
                    delta2.Normalize();
                    relativeDeltaVectors.Add(delta2);
                }
                for (int i = 1; i < relativeDeltaVectors.Count; i++)
                {
                    Vector2 naturalSum = relativeDeltaVectors[i] + relativeDeltaVectors[i - 1];
                    if (naturalSum.magnitude < 0.5f)
                    {
                        // The point taken is region[i + 1], the end of the second of the two
                        // opposing steps; a point at the region's last index is not used.
                        int newIndex = i + 1;
                        if(newIndex==0){
                            continue;
                        }
                        if(newIndex>=region.Count-1){
                            continue;
                        }
                        isInteresting = true;
                        mostInterestingPosition = region[newIndex];
                        break;
                    }
                }
            }
            if (isInteresting)
            {
                criticalPositions.Add(mostInterestingPosition.Value);
                // IndexOf finds the first equal point. Splitting at either end would requeue the
                // whole region, so those cases are skipped.
                int index = region.IndexOf(mostInterestingPosition.Value);
                if(index<0){
                    continue;
                }
                if(index == 0){
                    continue;
                }
                if(index == region.Count-1){
                    continue;
                }
                List<Vector2> region1 = new List<Vector2>();
                List<Vector2> region2 = new List<Vector2>();
                // Both halves include the split point, so corners on each side are measured from
                // it.
                for (int i = 0; i <= index; i++)
                {
                    region1.Add(region[i]);
                }
                for (int i = index; i < region.Count; i++)
                {
                    region2.Add(region[i]);
                }
                toHandle.Add(region1);
                toHandle.Add(region2);
            }
        }
        StringBuilder builder = new StringBuilder();

        Vector2 beginning = positions[0];
        // Screen.height / 2 uses integer division, so an odd height of 1081 puts the midline at
        // 540.
        float halfScreenHeight = Screen.height / 2;
        // Screen y grows upward, so H marks a stroke that starts in the upper half.
        builder.Append(beginning.y > halfScreenHeight ? "H" : "L");
        // Critical points were found out of order; sorting by their index in the full stroke
        // restores drawing order. A point that appears twice sorts by its first occurrence, so the
        // end point joins after the sort, also when the stroke returns to its start.
        _positionsForSorting = positions;
        criticalPositions.Sort(CompareVerticesByIndexInPositions);
        _positionsForSorting = null;
        if (positions.Count > 1)
        {
            criticalPositions.Add(positions[positions.Count - 1]);
        }

        // Example: critical points (0,0), (0,100), (100,100) give N, then X, then E, so a stroke
        // started in the lower half yields LNXE.
        for (int i = 1; i < criticalPositions.Count; i++)
        {
            Vector2 deltaV = criticalPositions[i] - criticalPositions[i - 1];
            MapDeltaToSymbol(deltaV, builder);
            if (i != criticalPositions.Count - 1)
            {
                builder.Append("X");
            }
        }
        return builder.ToString();
    }
    /// <summary>
    /// Holds the full stroke only while criticalPositions is being sorted; the comparer reads it
    /// through this field.
    /// </summary>
    private List<Vector2> _positionsForSorting = new List<Vector2>();
    private int CompareVerticesByIndexInPositions(Vector2 x, Vector2 y)
    {
        // Each comparison searches the stroke linearly, so sorting cost grows with stroke length.
        int ix = _positionsForSorting.IndexOf(x);
        int iy = _positionsForSorting.IndexOf(y);
        return ix - iy;
    }
    double RadianToDegree(double angle)
    {
        return angle * (180.0 / Math.PI);
    }
    /// <summary>
    /// Atan2 takes x first, so the angle runs clockwise from screen up: 0 is N, 90 is E, -90 is W
    /// and ±180 is S. Each axis accepts up to 70 degrees either side. A diagonal therefore gets two
    /// letters, vertical first: (50,50) at 45 degrees appends NE, and (50,-50) at 135 degrees
    /// appends SE.
    /// </summary>
    void MapDeltaToSymbol(Vector2 delta, StringBuilder builder)
    {
        double atan = Math.Atan2(delta.x, delta.y);
        float angle = (float)RadianToDegree(atan);
        bool isAlongNorthAxis = Math.Abs(angle ) < 70;
        bool isAlongEastAxis = Math.Abs(angle - 90) < 70;
        bool isAlongWestAxis = Math.Abs(angle - -90) < 70;
        bool isAlongSouthAxis = Math.Abs(Math.Abs(angle) - 180) < 70;

        if (isAlongNorthAxis)
        {
            builder.Append("N");
        }
        else if (isAlongSouthAxis)
        {
            builder.Append("S");
        }
        if (isAlongWestAxis)
        {
            builder.Append("W");
        }
        else if (isAlongEastAxis)
        {
            builder.Append("E");
        }
        if (!isAlongEastAxis && !isAlongNorthAxis && !isAlongSouthAxis && !isAlongWestAxis)
        {
            builder.Append("?");
        }
    }
    /// <summary>
    /// Returns the sequence of the first registered button whose collider is hit within 50 units by
    /// a ray from that button's camera, and starts the cooldown. Returns null during cooldown or
    /// when no button is hit.
    /// </summary>
    string checkAboutButtonTap(Vector3 rawPosition, int fingerID)
    {
        if(tapState > 0)
        {
            return null;
        }
        foreach(Collider c in buttons.Keys)
        {
            Ray ray = buttonCameras[c].ScreenPointToRay(rawPosition);
            RaycastHit hit;
            if(c.Raycast(ray,out hit,50))
            {
                tapState = temporalDeadzone;
                return buttons[c];
            }
        }
        return null;
    }
    /// <summary>
    /// Fires HBT or LBT, chosen by name prefix, for every Blocker-tagged object under the
    /// touch-down point; several blockers under one point each fire.
    /// </summary>
    void checkAboutBlockerTap(Vector3 rawPosition, int fingerID)
    {
        Ray ray = Camera.main.ScreenPointToRay(rawPosition);
        RaycastHit hit;
        GameObject[] blockers = GameObject.FindGameObjectsWithTag("Blocker");
        foreach (GameObject blocker in blockers)
        {
            if (blocker.collider.Raycast(ray,out hit,50))
            {
                if(blocker.name.StartsWith("High"))
                {
                    GestureHandlers("HBT",startedOnRight[fingerID]);
                }
                else if(blocker.name.StartsWith("Low"))
                {
                    GestureHandlers("LBT",startedOnRight[fingerID]);
                }
            }
        }
    }
    /// <summary>
    /// Drops points closer than the square root of 3, about 1.7 pixels, to the last kept point, so
    /// a resting finger does not fill the list; the first point is always kept.
    /// </summary>
    void addPositionToTouch(Vector3 rawPosition, int fingerID)
    {
        Vector2 position = new Vector2(rawPosition.x, rawPosition.y);
        List<Vector2> positions = positionsByFinger[fingerID];
        if (positions.Count > 0)
        {
            float distance = (positions[positions.Count - 1] - position).sqrMagnitude;
            if (distance > 3)
            {
                positions.Add(rawPosition);
            }
        }
        else
        {
            positions.Add(rawPosition);
        }
    }
    /// <summary>
    /// Registering the same collider again replaces its sequence and camera.
    /// </summary>
    public override void addButton(Camera camera, Collider c, string sequence)
    {
        buttons[c] = sequence;
        buttonCameras[c]=camera;
    }
    public override void removeButton(Collider c)
    {
        buttons.Remove(c);
        buttonCameras.Remove(c);
    }
    void Update()
    {
        if(tapState>=0)
        {
            tapState -= Time.deltaTime;
        }
        float halfScreenWidth = Screen.width / 2f;
        foreach (Touch touch in Input.touches)
        {
            // A finger ID seen for the first time starts a stroke; its start side and any blocker
            // tap come from this first position.
            if (!positionsByFinger.ContainsKey(touch.fingerId))
            {
                positionsByFinger[touch.fingerId] = new List<Vector2>();
                startedOnRight[touch.fingerId] = touch.position.x > halfScreenWidth;
                if(tapBlocks)
                {
                    checkAboutBlockerTap(touch.position,touch.fingerId);
                }
            }
            if (positionsByFinger.ContainsKey(touch.fingerId))
            {
                Vector3 rawPosition = touch.position;
                addPositionToTouch(rawPosition,touch.fingerId);
            }
        }

        if (Input.GetMouseButtonDown(0))
        {
            // A new mouse press replaces any stroke already recorded under -1.
            positionsByFinger[-1] = new List<Vector2>();
            startedOnRight[-1] = Input.mousePosition.x > halfScreenWidth;
            if(tapBlocks)
            {
                checkAboutBlockerTap(Input.mousePosition,-1);
            }
        }
        if (positionsByFinger.ContainsKey(-1))
        {
            Vector3 rawPosition = Input.mousePosition;
            addPositionToTouch(rawPosition,-1);
        }

        // Strokes to finish are collected first because positionsByFinger cannot be changed while
        // its keys are enumerated.
        Queue<int> toEnd = new Queue<int>();
        if (Input.GetMouseButtonUp(0))
        {
            toEnd.Enqueue(-1);
        }
        // A touch stroke ends on the first frame its finger ID is missing from Input.touches.
        foreach (int fingerID in positionsByFinger.Keys) {
            if (fingerID != -1)
            {
                bool exists = false;
                foreach (Touch touch in Input.touches)
                {
                    exists |= touch.fingerId == fingerID;
                }
                if (!exists)
                {
                    toEnd.Enqueue(fingerID);
                }
            }
        }
        foreach (int fingerID in toEnd)
        {
            // EndRecording must run before the removal, because it reads the stroke's positions.
            EndRecording(fingerID);
            positionsByFinger.Remove(fingerID);
        }
    }
}
