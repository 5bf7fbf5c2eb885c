/*
 * Pairs an object type identifier with a queryable set of object identifiers; both are set once in
 * the constructor and exposed read-only.
 */
using System;
using System.Linq;
// ReSharper disable UnusedAutoPropertyAccessor.Global

namespace crs.reports.FactReports.Models
{
    internal sealed class PpdnObjectGroup
    {
        public PpdnObjectGroup(Guid objectType, IQueryable<Guid> objects)
        {
            ObjectType = objectType;
            Objects = objects;
        }

        public Guid ObjectType { get; }

        public IQueryable<Guid> Objects { get; }
    }
}
