/*
 * Sizes the cells of the GridLayoutGroup on the same object so its children fill this
 * RectTransform, including in edit mode. The sizes are recomputed on start, on enable, when the
 * rect resizes and when the children change. Rows and columns come from the child count capped by
 * maxColumns and maxRows, and a positive cellSizeRatio then trims one side so width over height
 * matches it.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode()]
public class GridBestFitter : MonoBehaviour
{
	public  int   maxColumns;
	public  int   maxRows;
	public  float cellSizeRatio;

	private GridLayoutGroup _grid;
	private RectTransform   _tr;
	
	void Awake()
	{
		_tr   = GetComponent<RectTransform>();
		_grid = GetComponent<GridLayoutGroup>();
	}
	
	void Start()
	{
		OnTransformChildrenChanged();
	}
	
	void OnEnable()
	{
		OnTransformChildrenChanged();
	}
	
	void OnRectTransformDimensionsChange()
	{
		OnTransformChildrenChanged();
	}
	
	void OnTransformChildrenChanged()
	{
		if (_grid == null || maxColumns <= 0 || maxRows <= 0) return;
				
		int nCells = _tr.childCount;
		if (nCells == 0) return;
		
		// Calc approximate number of rows and columns
		int nRows = 1;
		int nCols = 1;
		
		if (_grid.startAxis == GridLayoutGroup.Axis.Horizontal)
		{
			nCols = Mathf.Clamp(nCells, 1, maxColumns);
			// Rows are the ceiling of cells over columns: 7 children with maxColumns 3 give 3
			// columns and 7/3 + 1 = 3 rows.
			nRows = Mathf.Clamp(nCells / nCols + ((nCells % nCols) > 0 ? 1 : 0), 1, maxRows);
		} 
		else if (_grid.startAxis == GridLayoutGroup.Axis.Vertical)
		{
			nRows = Mathf.Clamp(nCells, 1, maxRows);
			nCols = Mathf.Clamp(nCells / nRows + ((nCells % nRows) > 0 ? 1 : 0), 1, maxColumns);
		}
		
		// Calc cell size
		Vector2 cellSize = new Vector2((_tr.rect.width - _grid.spacing.x * (nCols - 1)) / nCols,
									   (_tr.rect.height - _grid.spacing.y * (nRows - 1)) / nRows);
		
		if (cellSizeRatio > 0f)
		{
			// With ratio 2, a 100 by 40 cell narrows to 80 by 40, while a 60 by 40 cell shortens
			// to 60 by 30.
			if (cellSize.x > cellSizeRatio * cellSize.y)
			{
				cellSize.x = cellSizeRatio * cellSize.y;
			}
			else if (cellSize.x < cellSizeRatio * cellSize.y)
			{
				cellSize.y = cellSize.x / cellSizeRatio;
			}
		}
		
		// Assign the cell size
		_grid.cellSize = cellSize;
	}
}
