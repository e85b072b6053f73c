/*
 * Header entry giving the change count for one named table.
 */
namespace Zenvador.NormeTia.Core.Models.BackendAPI.SyncModels
{
    public class SyncReqestHeaderResponseTable
    {
        public string TableName { get; set; }

        public int ChangeCount { get; set; }
    }
}
