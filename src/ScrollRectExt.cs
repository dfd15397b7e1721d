/*
 * Implements a nested scroll view that hands a drag to its parent ScrollRect when the drag starts
 * more vertical than horizontal, and keeps the drag otherwise. scrollParent must be set before any
 * drag, because each handler calls it directly.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CalleRio
{
	public class ScrollRectExt : ScrollRect
	{
		bool routeToParent = false;
		public ScrollRect scrollParent;

		public override void OnInitializePotentialDrag(PointerEventData eventData)
		{
	        // Both scroll views get the potential drag, since which one owns it is only decided in
	        // OnBeginDrag.
	        scrollParent.OnInitializePotentialDrag(eventData);
			base.OnInitializePotentialDrag(eventData);
		}

		public override void OnDrag(PointerEventData eventData)
		{
			if (routeToParent)
				scrollParent.OnDrag(eventData);
			else
				base.OnDrag(eventData);
		}

		public override void OnBeginDrag(PointerEventData eventData)
		{
			// A tie stays here: a delta of (3, 3) keeps the drag, while (2, 5) routes it to the
			// parent.
			routeToParent = Mathf.Abs(eventData.delta.y) > Mathf.Abs(eventData.delta.x);
			if (routeToParent)
				scrollParent.OnBeginDrag(eventData);
			else
				base.OnBeginDrag(eventData);
		}

		public override void OnEndDrag(PointerEventData eventData)
		{
			if (routeToParent)
				scrollParent.OnEndDrag(eventData);
			else
				base.OnEndDrag(eventData);

			// Reset so the next drag decides afresh.
			routeToParent = false;
		}
	}
}
