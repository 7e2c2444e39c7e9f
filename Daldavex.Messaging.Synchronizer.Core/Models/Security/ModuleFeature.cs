namespace Daldavex.Messaging.Synchronizer.Core.Models.Security
{
    /// <summary>
    /// Módulo/Feature.
    /// </summary>
    public class ModuleFeature
    {
        /// <summary>
        /// Módulo.
        /// </summary>
        public string M { get; set; }

        /// <summary>
        /// Feature.
        /// </summary>
        public string F { get; set; }
    }
}
