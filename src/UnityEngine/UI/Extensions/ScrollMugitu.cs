/*
 * Copies the host ScrollRect's normalized position to every ScrollRect in controllingScrollRects
 * whenever the host scrolls. The listener is registered in Awake.
 */
namespace UnityEngine.UI.Extensions
{
    [RequireComponent(typeof(UnityEngine.UI.ScrollRect))]
    [AddComponentMenu("UI/Extensions/ScrollMugitu")]
    public class ScrollMugitu : MonoBehaviour
    {
		[SerializeField]
		private ScrollRect[] controllingScrollRects;   //These scrolls will bounce around at the same rate as the parent
		public bool clamp = true;

		private UnityEngine.UI.ScrollRect scrollRect;



        void Awake()
        {

			scrollRect = GetComponent<ScrollRect>();
			scrollRect.onValueChanged.AddListener(MirrorPos);
		}



		/// <summary>
		/// With clamp on, elastic overscroll such as (1.2, -0.1) becomes (1, 0) on the followers.
		/// With clamp off, the value is copied as-is.
		/// </summary>
		private void MirrorPos(Vector2 scrollPos)
		{
			foreach (ScrollRect refScroll in controllingScrollRects)
			{
				if (clamp)
					refScroll.normalizedPosition = new Vector2(Mathf.Clamp01(scrollPos.x), Mathf.Clamp01(scrollPos.y));
				else
					refScroll.normalizedPosition = scrollPos;
			}
		}

    }
}
