/*
 * Picks the details data source that matches an SSA object's type and, for events, their event
 * type.
 */
using System;
using GarvaRel.Shared.Model.Ssa;
using GarvaRel.Shared.Model.Ssa.SsaDatasources;
namespace GarvaRel.Shared.ViewModel.SsaDetails.SsaModels
{
    public static class SsaDetailsDataSourceFactory
    {
        public static SsaBaseDataSource DataSourceFactory(SsaObject ssaObject)
        {
            // Null input, other object types and events that are neither Panic nor Report all
            // return null, so callers must handle a missing data source.
            if (ssaObject == null) { return null; }

            switch (ssaObject.Type)
            {
                case SsaObjectType.Shape:
                    return new SsaShapeDataSource(ssaObject as ShapeSsaObject);
                case SsaObjectType.Person:
                    return new SsaPersonDataSource(ssaObject as PersonSsaObject);
                case SsaObjectType.Event:
                    switch ((ssaObject as EventSsaObject).EventType)
                    {
                        // Panic events are shown with the emergency data source.
                        case SsaEventType.Panic:
                            return new SsaEmergencyDataSource(ssaObject as EventSsaObject);
                        case SsaEventType.Report:
                            return new SsaReportDataSource(ssaObject as EventSsaObject);
                    }
                    break;
            }
            return null;
        }
    }
}
