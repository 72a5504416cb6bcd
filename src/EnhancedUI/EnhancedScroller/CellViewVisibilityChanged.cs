using System;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    /// <summary> 
    /// Delegate that is used when a cell view changes its visibility
    /// </summary>
    public delegate void CellViewVisibilityChangedDelegate(EnhancedScrollerCellView cellView);
}
