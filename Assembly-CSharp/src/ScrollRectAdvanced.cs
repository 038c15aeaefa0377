using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Vertical scroll view over a long list that keeps only visibleCells cell objects, made from
/// cellPrefab under content. Rows are totalCount cells of cellHeight; whenever the first visible
/// row changes, the cells are placed on the visible rows and each one is reported through
/// OnItemAddedOrActivated with its row index, so the owner fills it with that row's data.
/// </summary>
public class ScrollRectAdvanced : ScrollRect
{
    public GameObject cellPrefab;
    public float cellHeight = 100f;
    public int visibleCells = 10;
    public int totalCount;

    public event Action<RectTransform, int> OnItemAddedOrActivated;

    private readonly List<RectTransform> _cells = new List<RectTransform>();
    private int _firstRow = -1;

    /// <summary>
    /// Scrolls to the given row and fills the cells anew.
    /// </summary>
    public void RefillCells(int startIndex)
    {
        int first = Mathf.Clamp(startIndex, 0, Mathf.Max(0, totalCount - 1));
        content.sizeDelta = new Vector2(content.sizeDelta.x, totalCount * cellHeight);
        content.anchoredPosition = new Vector2(content.anchoredPosition.x, first * cellHeight);
        _firstRow = -1;
        UpdateCells();
    }

    /// <summary>
    /// Hides the cells; the list content stays for the next refill.
    /// </summary>
    public void ClearCellsOnly()
    {
        foreach (var cell in _cells)
        {
            cell.gameObject.SetActive(false);
        }
        _firstRow = -1;
    }

    protected virtual void LateUpdate()
    {
        if (totalCount > 0)
        {
            UpdateCells();
        }
    }

    private void UpdateCells()
    {
        int first = Mathf.Clamp((int)(content.anchoredPosition.y / cellHeight), 0, Mathf.Max(0, totalCount - 1));
        if (first == _firstRow)
        {
            return;
        }
        _firstRow = first;

        int shown = Mathf.Min(visibleCells, totalCount - first);
        for (int i = 0; i < visibleCells; i++)
        {
            var cell = GetCell(i);
            if (i >= shown)
            {
                cell.gameObject.SetActive(false);
                continue;
            }

            cell.gameObject.SetActive(true);
            cell.anchoredPosition = new Vector2(0f, -(first + i) * cellHeight);
            if (OnItemAddedOrActivated != null)
            {
                OnItemAddedOrActivated(cell, first + i);
            }
        }
    }

    private RectTransform GetCell(int index)
    {
        while (_cells.Count <= index)
        {
            var cell = Instantiate(cellPrefab, content);
            cell.SetActive(false);
            _cells.Add((RectTransform)cell.transform);
        }
        return _cells[index];
    }
}
