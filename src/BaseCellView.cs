/*
 * Base for scroller cells. Both SetData overloads do nothing here, so each subclass overrides the
 * one that fits its data: a single index or a row of books.
 */
using System.Collections.Generic;
using UnityEngine;
using EnhancedUI.EnhancedScroller;

public class BaseCellView : EnhancedScrollerCellView
{
    //We may need override this to handle general funtionality when assigned a general dataObject. e.g. startloading new images.
    public virtual void SetData(int cellIndex) { }

    public virtual void SetData(List<BookShopData> bookShopDataList, int startingIndex, int columnCount, float cellWidth, float rectWidth) { }

    protected string id;
}
