using UnityEngine;
using UnityEngine.UI;

namespace ObjectController
{
    /// <summary>
    /// Base for dialog content components. It gives subclasses their object's RectTransform, looked
    /// up on first access and then reused.
    /// </summary>
    public abstract class BaseContentController : MonoBehaviour
    {
	    protected RectTransform _cachedRectTransform;
	    public RectTransform CachedRectTransform
	    {
	        get
            {
	            if (_cachedRectTransform == null)
	            {
	                _cachedRectTransform = this.GetComponent<RectTransform>();
	            }
	            return _cachedRectTransform;
	        }
	    }
    }
}
