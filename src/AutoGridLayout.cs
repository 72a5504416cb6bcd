/*
 * Sizes the grid's cells so that a set number of columns or rows fills the rect. On each
 * horizontal layout pass it takes the fixed count from m_Column or m_Row (chosen by m_IsColumn,
 * raised to 1 if not positive), derives the other count from the child count, and splits the rect,
 * less spacing and padding, into equal cells.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[AddComponentMenu( "Layout/Auto Grid Layout Group", 152 )]
public class AutoGridLayout : GridLayoutGroup
{
	[ SerializeField ]
	private bool				m_IsColumn;
	[ SerializeField ]
	private int					m_Column				= 1;
	[ SerializeField ]
	private int					m_Row					= 1;

	public override void CalculateLayoutInputHorizontal()
	{
		base.CalculateLayoutInputHorizontal();

		float columnCount	= -1;
		float rowCount		= -1;

		if( m_IsColumn )
		{
			columnCount		= m_Column;

			// Protect from unset variable.
			if( columnCount <= 0 )
			{
				columnCount	= 1;
			}
			// Float division then ceiling: 7 children in 3 columns gives 7 / 3 = 2.33, so 3 rows.
			rowCount		= Mathf.CeilToInt( transform.childCount / columnCount );
		}
		else
		{
			rowCount		= m_Row;

			// Protect from unset variable.
			if( rowCount <= 0 )
			{
				rowCount	= 1;
			}
			columnCount		= Mathf.CeilToInt( transform.childCount / rowCount );
		}

		// Example: height 300, 3 rows, spacing.y 10, padding 10 top and bottom gives (300 - 20 -
		// 20) / 3 = 86.67.
		float cellHeight	= ( rectTransform.rect.height - ( ( rowCount - 1 ) * spacing.y ) - ( padding.top + padding.bottom ) ) / rowCount;
		float cellWidth		= ( rectTransform.rect.width - ( ( columnCount - 1 ) * spacing.x ) - ( padding.right + padding.left ) ) / columnCount;

		Vector2 cellSize	= new Vector2( cellWidth, cellHeight );

		// Overwrite GridLayoutGroup variable.
		this.cellSize		= cellSize;
	}
}
