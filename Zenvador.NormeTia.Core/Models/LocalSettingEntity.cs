using SQLite;

namespace Zenvador.NormeTia.Core.Models
{
    /// <summary>
    /// A local setting row. Only looked up by key; it is not synced.
    /// </summary>
    public class LocalSettingEntity
    {
        [PrimaryKey]
        public int PkId { get; set; }
    }
}
