/*
 * Lets generic ITblBase code stamp a CRS_ois_well row: the explicit interface members read and
 * write the inherited creation and editing times and creator and editor names, and are hidden on
 * the class itself.
 */
using System;
using System.Security.Principal;
using Crs.Db;

namespace smb2crs
{
    class TblOisWell : CRS_ois_well, ITblBase
    {
        DateTime ITblBase.timeCreation
        {
            get { return timeCreation; }
            set { timeCreation = value; }
        }

        DateTime ITblBase.timeEditing
        {
            get { return timeEditing; }
            set { timeEditing = value; }
        }

        string ITblBase.creatorName
        {
            get { return creatorName; }
            set { creatorName = value; }
        }

        string ITblBase.editorName
        {
            get { return editorName; }
            set { editorName = value; }
        }
    }
}
