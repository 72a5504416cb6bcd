using System;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    /// <summary>
    /// Delegate used when a cell view is about to be recycled
    /// </summary>
    public delegate void CellViewWillRecycleDelegate(EnhancedScrollerCellView cellView);
}
