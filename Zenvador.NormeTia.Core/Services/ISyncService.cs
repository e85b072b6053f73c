/*
 * Declares a single asynchronous data sync returning a bool, with three optional flags.
 */
using System.Threading.Tasks;

namespace Zenvador.NormeTia.Core.Services
{
    public interface ISyncService
    {
        Task<bool> SyncAllData(bool syncUserData=true, bool syncOnlyUserData=false, bool getLocation=true);
    }

}
