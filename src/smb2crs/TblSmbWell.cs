/*
 * Well row with three Guid arrays; InitNew stamps creation and editing with one time and both
 * names with identity.Name.
 */
using System;
using System.Security.Principal;
using Crs.Db;

namespace smb2crs
{
    public class TblSmbWell : CRS_smb_well
    {
        public Guid[] TechReasonLiquidatedWellbores;
        public Guid[] WellboreLiquidationReasons;
        public Guid[] Wellbores;
        public void InitNew(DateTime now, IIdentity identity)
        {
            timeCreation = timeEditing = now;
            creatorName = editorName = identity.Name;
        }
    }
}
