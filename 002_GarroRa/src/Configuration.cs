/*
 * Supplies the add-in's managed container settings, switching reloading off and setting a maximum
 * runtime size.
 */
using Autodesk.Revit.UI;

using TaldaTor.Toolbox.Revit.Managed;

namespace GarroRa
{
    #region Configuration object

    [ManagedContainerConfigurator]
    class Configuration : IManagedContainerConfigurator
    {
        public void ConfigureContainer(ManagedContainerConfiguration configuration)
        {
            configuration.AllowReloading = false;
            // 256 * 1024 gives 262144.
            configuration.MaxRuntimeSize = 256 * 1024;
        }
    }
    #endregion
}
