/*
 * Base for data sources built on one SsaObject, with a protected list of DetailsRowDescriptor rows
 * for subclasses.
 */
using System.Collections.Generic;
using GarvaRel.Shared.ViewModel;

namespace GarvaRel.Shared.Model.Ssa.SsaDatasources
{
    public abstract class SsaBaseDataSource
    {
        public SsaObject SsaObject { get; set; }

        protected List<DetailsRowDescriptor> rows = new List<DetailsRowDescriptor>();
    }
}
