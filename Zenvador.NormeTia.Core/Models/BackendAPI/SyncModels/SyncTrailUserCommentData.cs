/*
 * Wraps a list of TrailUserCommentEntity records as SyncData, which the constructor sets to an
 * empty list so it is never null on a new instance.
 */
using System.Collections.Generic;
using Zenvador.NormeTia.Core.Models.UserData;

namespace Zenvador.NormeTia.Core.Models.BackendAPI.SyncModels
{
    public class SyncTrailUserCommentData
    {
        public List<TrailUserCommentEntity> SyncData { get; set; }
        public SyncTrailUserCommentData()
        {
            SyncData = new List<TrailUserCommentEntity>();
        }
    }

}
