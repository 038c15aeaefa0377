/*
 * Keeps a list of data and a fixed set of recycled view contexts. It decides what each view shows
 * as the views scroll. When a view wraps to the end, ViewOnEndSwaped fills the last item from the
 * one before it; ViewOnStartSwaped fills the first item from the one after it. With more views
 * than data, items past either end of the list are freed, so the list does not repeat. With no
 * more views than data, the data wraps around in a circle.
 */
using System;
using System.Collections.Generic;

public class CycleCollectionContext<TView, TData> : EZData.Context
    where TView : CycleItemContext
    where TData : ICycleItemData
{
    private readonly EZData.Collection<TView> _privateItems = new EZData.Collection<TView>();
    private readonly List<TData> _data = new List<TData>();

    public EZData.Collection<TView> Items
    {
        get { return _privateItems; }
    }

    public List<TData> DataSource
    {
        get { return _data; }
    }

    /// <summary>
    /// Only the data list changes here. Views that already hold data keep it until a later swap
    /// refills them.
    /// </summary>
    public void UpdateDataSource(IEnumerable<TData> newItems)
    {
        _data.Clear();
        _data.AddRange(newItems);
    }

    protected void ViewOnEndSwaped()
    {
        // Both swap handlers read a neighbour of the refilled slot, so they need at least two
        // items.
        if (Items.Count < 2)
        {
            throw new Exception("Items.Count must be greater then 1");
        }

        var pItem = Items.GetItem (Items.Count - 2);

        if (Items.Count > DataSource.Count)
        {
            if (pItem.IsFree)
            {
                // pItem Не содержит данных - проверим наличие данных ранее
                var freeCouner = 1;
                for (var i = Items.Count - 3; i >= 0; i--)
                {
                    pItem = Items.GetItem(i);
                    if (pItem.IsFree)
                    {
                        freeCouner++;
                    }else
                    {
                        break;
                    }
                }

                // With 5 items and 3 data, if indices 3 and 2 are free and index 1 holds data,
                // then 2 + 3 == 5 and item 4 gets DataSource[0].
                if (freeCouner + DataSource.Count == Items.Count)
                {
                    // pItem - следующий пустой, причем за ним ничего не скажывается, а значит сдвигать не надо

                    var item = Items.GetItem(Items.Count - 1);
                    item.SetData(DataSource[0]);
                }else
                {
                    var item = Items.GetItem(Items.Count - 1);
                    item.Free();
                }
            }
            else
            {
                // pItem хранит данные
                var prevIdx = DataSource.IndexOf((TData)pItem.Data );

                if (prevIdx < DataSource.Count - 1)
                {
                    // pItem - не последний, публикуем следующий за ним
                    prevIdx++;
                    var item = Items.GetItem(Items.Count - 1);
                    item.SetData(DataSource[prevIdx]);
                }else
                {
                    // нет больше данных, делаем последний свободным
                    var item = Items.GetItem(Items.Count - 1);
                    item.Free();
                }
            }
        }
        else
        {
            // Wrapping case: with 5 items and 10 data, if pItem holds index 9, the last item gets
            // index 0. A -1 from IndexOf also gives index 0.
            var prevIdx = DataSource.IndexOf((TData)pItem.Data);

            if (prevIdx < DataSource.Count - 1)
            {
                prevIdx++;
            }else
            {
                prevIdx = 0;
            }

            var item = Items.GetItem(Items.Count - 1);
            item.SetData(DataSource[prevIdx]);
        }
    }

    protected void ViewOnStartSwaped()
    {
        if (Items.Count < 2)
        {
            throw new Exception("Items.Count must be greater then 1");
        }

        var nItem = Items.GetItem (1);

        if (Items.Count > DataSource.Count)
        {
            if (nItem.IsFree)
            {
                // nItem Не содержит данных - проверим наличие данных далее
                var freeCouner = 1;
                for (var i = 2; i < Items.Count; i++)
                {
                    nItem = Items.GetItem(i);
                    if (nItem.IsFree)
                    {
                        freeCouner++;
                    }
                    else
                    {
                        break;
                    }
                }

                // Mirrors the end case: the free run here counts forward from index 1.
                if (freeCouner + DataSource.Count == Items.Count)
                {
                    // nItem - предыдущий пустой, причем за ним ничего не скажывается, а значит сдвигать не надо

                    var item = Items.GetItem (0);
                    item.SetData(DataSource[DataSource.Count - 1]);
                }else
                {
                    var item = Items.GetItem (0);
                    item.Free();
                }
            }
            else
            {
                // nItem хранит данные
                var nextIdx = DataSource.IndexOf((TData)nItem.Data);

                if (nextIdx > 0)
                {
                    // nItem - не первый, публикуем предыдущий перед ним
                    nextIdx--;
                    var item = Items.GetItem (0);
                    item.SetData(DataSource[nextIdx]);
                }else
                {
                    // нет больше данных, делаем первый свободным
                    var item = Items.GetItem (0);
                    item.Free();
                }
            }
        }
        else
        {
            // Wrapping case: if nItem holds index 0 (or its data is missing), item 0 gets the last
            // element.
            var nextIdx = DataSource.IndexOf((TData)nItem.Data);

            if (nextIdx > 0)
            {
                nextIdx--;
            }else
            {
                nextIdx = DataSource.Count - 1;
            }

            var item = Items.GetItem (0);
            item.SetData(DataSource[nextIdx]);
        }
    }
}
