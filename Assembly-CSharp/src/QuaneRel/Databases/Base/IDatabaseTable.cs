using System;
using System.Collections.Generic;

namespace QuaneRel.Databases.Base
{
    /// <summary>
    /// A table of entities of one type; an entity's id is its position in the table.
    /// </summary>
    public interface IDatabaseTable : IEnumerable<IDatabaseEntity>
    {
        Type EntitiesType { get; }
        int GetEnityId(IDatabaseEntity entity);
    }
}
