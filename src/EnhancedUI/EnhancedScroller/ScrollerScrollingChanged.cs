/*
 * Callback signature reporting whether a scroller has started or stopped scrolling.
 */
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    public delegate void ScrollerScrollingChangedDelegate(EnhancedScroller scroller, bool scrolling);
}
