/*
 * Turns a pointer-down on this UI element into a team-battle grid position. The screen point is
 * mapped into the element's local space and handed to the team-battle model. The parent's
 * GameController is then asked to update its grid target.
 */
using GameManager;
using ObjectController.TeamBattle;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Utils
{
    public class TouchGridPosCalculate : MonoBehaviour, IPointerDownHandler
    {
        private RectTransform     _cachedRectTransform       = null;

        public RectTransform CachedRectTransform
        {
            get
            {
                // Looked up on first use and then reused.
                if(_cachedRectTransform == null)
                {
                    _cachedRectTransform = this.GetComponent<RectTransform>();
                }
                return _cachedRectTransform;
            }
        }

        private GameController GameCtrl;

        protected virtual void Awake()
        {
            // The parent object must carry a GameController, because OnPointerDown calls it
            // without a null check.
            GameCtrl = this.transform.parent.GetComponent<GameController>();
        }

        public void OnPointerDown (PointerEventData pointerEventData)//event combination.
        {
            Vector2 touchedPos = Vector2.zero;
            // The conversion uses Camera.main, and its boolean result is ignored.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.CachedRectTransform, pointerEventData.position, Camera.main, out touchedPos);

            // The model computes the grid position before the controller is told to update, so the
            // controller sees the new value.
            DataModelManager.Instance.TeamBattlesModel.CalcGridPos(touchedPos);
            GameCtrl.RequestUpdateGridTargetPos ();
        }
    }
}
