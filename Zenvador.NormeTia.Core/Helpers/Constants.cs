namespace Zenvador.NormeTia.Core.Helpers
{
    public class Constants
    {
        /// <summary>
        /// What a comment is about. The values are stored and sent to the backend as numbers, so
        /// the order must not change.
        /// </summary>
        public enum EntityType
        {
            Track,
            Hut,
            Campsite
        }
    }
}
