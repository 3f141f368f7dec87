/*
 * Counts a UILabel toward either total points or pending points, closing a tenth of the gap each
 * frame.
 */
using UnityEngine;

public class PointsDisplay : MonoBehaviour {
    private int displayFigure;
    private UILabel selfLabel;
    public bool showAllPoints = false;

    void Start() {
        selfLabel = GetComponent<UILabel>();
    }

    void Update() {
        int targetFigure = showAllPoints ? GlobalModel.singleton.points : GlobalModel.singleton.pendingPoints;
        int deltaPoints = targetFigure - displayFigure;

        // Integer division truncates toward zero. For example, a gap of 95 moves 9. A gap under
        // 10, such as 7 or -5, gives 0, and the branch below closes it at once.
        int iterationPoints = deltaPoints / 10;

        if ( iterationPoints != 0 ) {
            displayFigure += iterationPoints;
        }

        if ( iterationPoints == 0 && deltaPoints != 0 ) {
            displayFigure += deltaPoints;
        }
        selfLabel.text = displayFigure.ToString();
    }
}
