using System;
using UnityEngine;
using EnhancedUI.EnhancedScroller;

namespace EnhancedUI.EnhancedScroller
{
    /// <summary>
    /// Delegate class to create cells and give the number of cells and cell sizes
    /// </summary>
    public interface IEnhancedScrollerDelegate
    {
        /// <summary>
        /// Gets the number of cells for a given scroller.
        /// </summary>
        /// <param name="scroller">The scroller that is requesting the cell count.</param>
        /// <returns>Returns the total amount of individual cells the scroller should have.</returns>
        int GetNumberOfCells(EnhancedScroller scroller);

        /// <summary>
        /// Gets the width or height for a given cell view at the specified data index.
        /// </summary>
        /// <param name="scroller">The scroller that is requesting the cell view size.</param>
        /// <param name="dataIndex">The index into your data source.</param>
        /// <returns>Returns the width or height of the cell view. The size should account for spacing.</returns>
        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);

        /// <summary>
        /// Gets a cell view for a given cell index within the scroller.
        /// </summary>
        /// <remarks>
        /// <para>The dataIndex is the numeric index into the data source. The cellIndex is an index created by the scroller that you can use
        /// to create cycling lists, grid layouts or even multiple scroll rects in a single scroller.</para>
        /// </remarks>
        /// <param name="scroller">The scroller that is requesting the cell view.</param>
        /// <param name="dataIndex">The data index of the cell.</param>
        /// <param name="cellIndex">The cell index within the scroller.</param>
        /// <returns>Returns the cell view for a given cell index within the scroller.</returns>
        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }
}
