namespace TaldaTor.Toolbox.Revit.Managed {
    /// <summary>
    /// Defines a strategy that configures the managed container
    /// </summary>
    public interface IManagedContainerConfigurator {
        /// <summary>
        /// Configures the managed container
        /// </summary>
        /// <param name="configuration">Container configuration</param>
        void ConfigureContainer(ManagedContainerConfiguration configuration);
    }
}
