/*
 * Registers the JPEG simulation block with the host. The constructor passes the names, Bayer input
 * and output formats, a JPGSimulationModel and one parameters view with its help page to base
 * Setup. EntryPoint.GetModule returns a new block on each call, and OnGetView builds the view for
 * index 0. The model holds a JPGSimulationData and reads the block's version numbers in Init.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ChromatixCommon;
using System.Windows.Media.Media3D;


using ChromatixFramework;

namespace JPGSimulation
{
    public class JPGSimulationBlock : ISPBlockModule
    {
        public JPGSimulationBlock()
            : base()
        {
            string strModuleDesc = "JPG Simulation";
            string strModuleName = "JPGSimulation";

            ChromatixModel mod = new JPGSimulationModel();

            ImageDataFormat input = ImageDataFormat.Bayer;
            ImageDataFormat output = ImageDataFormat.Bayer;

            // Setup the views
            string id = "JPGSimulation";
            string strTabName = "JPG Simulation";
            string strLabel = "JPGSimulation";
            ViewType viewType = ViewType.Parameters;
            string html = "JPGSimulation" + ".html";
            ImageSource imageSource = null;
            bool withSets = true;
            bool showInMainSpace = false;
            // Exactly one view is registered, so index 0 in OnGetView is the only index that
            // yields a view.
            ViewInfo[] views = new ViewInfo[]
      {
         new ViewInfo(strTabName, id, viewType, imageSource, withSets, showInMainSpace, html, true)
      };

            base.Setup(ModuleType.Bayer_ModuleType, strModuleDesc, strModuleName, ISPBlockID.RGB_LUTID, ISPBlockFunction.JPGSiumulation_Function,
               input, output, false, false, true, mod, views);
        }
        ~JPGSimulationBlock()
        {

        }
        /// <summary>
        /// Any index other than 0 returns null and leaves CallbackMask unchanged; index 0 sets the
        /// on-change callback type.
        /// </summary>
        public override ChromatixView OnGetView(int index)
        {
            JPGSimulationView View = null;
            if (index == 0)
            {
                View = new JPGSimulationView();
                CallbackMask = ChromatixLoadType.OnChange_CallBackType;
            }
            return View;
        }
    }


    public class EntryPoint
    {
        public EntryPoint()
        {
        }
        /// <summary>
        /// Each call builds a separate block, so each block gets its own model and data store.
        /// </summary>
        public IChromatixModule GetModule()
        {
            return new JPGSimulationBlock();
        }
    }
    public class JPGSimulationModel : ChromatixModel
    {
        protected JPGSimulationData m_data = null;
        /// <summary>
        /// These stay 0 until Init runs while ModuleParameter is non-null.
        /// </summary>
        private ushort m_Major = 0;
        private ushort m_Minor = 0;
        private ushort m_Patch = 0;
        public JPGSimulationModel()
            : base()
        {
            m_data = null;
            m_data = new JPGSimulationData();
        }
        ~JPGSimulationModel()
        {
            m_data = null;
        }
        /// <summary>
        /// Module must already be a JPGSimulationBlock; otherwise the cast gives null and reading
        /// ModuleParameter throws.
        /// </summary>
        public void Init()
        {

            JPGSimulationBlock block = this.Module as JPGSimulationBlock;
            Parameter param = block.ModuleParameter;
            if (param != null)
            {
                m_Major = block.GetMajorVersion();
                m_Minor = block.GetMinorVersion();
                m_Patch = block.GetPatchVersion();
            }
        }
        /// <summary>
        /// Replacing Data swaps the whole region store, so later lookups see only the records in
        /// the new store.
        /// </summary>
        public JPGSimulationData Data
        {
            get { return m_data; }
            set { m_data = value; }
        }

    }

}
