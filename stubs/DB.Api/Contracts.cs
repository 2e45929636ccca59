// Stand-in for DesignBuilder's plug-in API, written from the plug-in's calls (003_DB/src);
// it holds what the caller (a test or the example) puts in it.
//
// The plug-in contract: the host imports IPlugin2 (MEF), sets ApiEnvironment / ActiveBuilding and
// calls the rest. PluginBase2 gives every member a do-nothing default for a plug-in to override.

namespace DB.Extensibility.Contracts
{
    /// <summary>What a host calls on a plug-in.</summary>
    public interface IPlugin2
    {
        bool HasMenu { get; }
        string MenuLayout { get; }
        DB.Api.Environment ApiEnvironment { get; set; }
        DB.Api.Building ActiveBuilding { get; set; }
        void Create();
        void ModelLoaded();
        void ModelUnloaded();
        bool IsMenuItemVisible(string key);
        bool IsMenuItemEnabled(string key);
        void OnMenuItemPressed(string key);
        void BeforeEnergyIdfGeneration();
        void BeforeEnergySimulation();
    }

    public abstract class PluginBase2 : IPlugin2
    {
        public virtual bool HasMenu
        {
            get { return false; }
        }

        public virtual string MenuLayout
        {
            get { return string.Empty; }
        }

        public virtual DB.Api.Environment ApiEnvironment { get; set; }

        public virtual DB.Api.Building ActiveBuilding { get; set; }

        public virtual void Create()
        {
        }

        public virtual void ModelLoaded()
        {
        }

        public virtual void ModelUnloaded()
        {
        }

        public virtual bool IsMenuItemVisible(string key)
        {
            return true;
        }

        public virtual bool IsMenuItemEnabled(string key)
        {
            return true;
        }

        public virtual void OnMenuItemPressed(string key)
        {
        }

        public virtual void BeforeEnergyIdfGeneration()
        {
        }

        public virtual void BeforeEnergySimulation()
        {
        }
    }
}
