/*
 * Response for one table, carrying its Data as a single string.
 */
namespace Zenvador.NormeTia.Core.Models.BackendAPI.SyncModels
{
    public class SyncReqestDataResponse
    {
        public string TableName { get; set; }

        public string Data { get; set; }
    }
}
