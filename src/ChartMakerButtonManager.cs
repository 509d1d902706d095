/*
 * Turns a click on the editor grid into a note. While edit mode is on, the click's world position
 * is snapped to the nearest row (gate) and column (beat). ChartMaker then moves to that beat and
 * adds a note whose type depends on the mouse button.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ChartMakerButtonManager : MonoBehaviour, IPointerClickHandler{
    public ChartMaker chartMaker;
    public void OnPointerClick(PointerEventData pointerEventData){
        if(chartMaker.editMode){
            Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // Rows sit at y = 4.78 - 8.33*i/7, and the scan stops once the distance grows. For y
            // 2.0, rows 0 to 2 lie 2.78, 1.59 and 0.40 away and row 3 lies 0.79 away, so gate is
            // 2.
            int gate = 0;
            float temp = Mathf.Abs(4.78f - mousePos.y);
            for(int i = 1;i < 8;i++){
                if(Mathf.Abs(4.78f - 8.33f*i/7.0f - mousePos.y) > temp){
                    break;
                }
                gate = i;
                temp = Mathf.Abs(4.78f - 8.33f*i/7.0f - mousePos.y);
            }
            int beat = 0;
            temp=Mathf.Abs(-9.1f - mousePos.x);
            for(int i =0;i<chartMaker.lpb;i++){
                if(Mathf.Abs(-9.1f + 19f*i/chartMaker.lpb - mousePos.x) > temp){
                    break;
                }
                beat = i;
                temp = Mathf.Abs(-9.1f + 19f*i/chartMaker.lpb - mousePos.x);
            }
            Debug.Log("gate:" + gate + ", beat:" + beat);

            if(pointerEventData.button == PointerEventData.InputButton.Middle || (Input.GetKey(KeyCode.LeftShift) && pointerEventData.button == PointerEventData.InputButton.Left)){
                chartMaker.UpdateBeat(beat);
                chartMaker.AddNote(3, gate);
            }else if (pointerEventData.button == PointerEventData.InputButton.Left){
                chartMaker.UpdateBeat(beat);
                chartMaker.AddNote(1, gate);
            }else if(pointerEventData.button == PointerEventData.InputButton.Right){
                chartMaker.UpdateBeat(beat);
                chartMaker.AddNote(2, gate);
            }
        }
    }
}
