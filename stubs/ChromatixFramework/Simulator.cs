/*
 * Stand-in of the host's simulator configuration (ChromatixFramework): one scenario config with its
 * top and meta parts, the simulation folders, and the header config file written as plain XML
 * (image, pipeline, output folder, CCT and gains). Left out: the host's selector groups other than
 * the scenario, its tuning parameters and its simulator's own file formats.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace ChromatixFramework
{
    public class Simulator
    {
        public enum PipelineType { preview, macro_onepass }

        private static Simulator m_Instance = new Simulator();
        private SimulationConfig m_Config = new SimulationConfig();
        private string m_SimFolder = null;
        private string m_PipelineFolder = null;
        private string m_OutputFolder = null;

        public static Simulator Instance
        {
            get { return m_Instance; }
        }
        public string SimFolder
        {
            get { return m_SimFolder; }
            set { m_SimFolder = value; }
        }
        public string PipelineFolder
        {
            get { return m_PipelineFolder; }
            set { m_PipelineFolder = value; }
        }
        public string OutputFolder
        {
            get { return m_OutputFolder; }
            set { m_OutputFolder = value; }
        }
        /// <summary>
        /// Sets SimFolder to a new folder under the temp folder, ending in a separator.
        /// </summary>
        public void GenerateOutFolderPath()
        {
            m_SimFolder = Path.Combine(Path.GetTempPath(), "JPGSimulation_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(m_SimFolder);
        }
        public List<SimulationConfig> GetSelectedConfig()
        {
            return new List<SimulationConfig> { m_Config };
        }
        public SimulationConfig GetConfig(ParameterConfig.SelectorGroup group)
        {
            return m_Config;
        }
        /// <summary>
        /// Writes the config into PipelineFolder (a null fileName gives the default header config
        /// name) and records the file in the config's top part.
        /// </summary>
        public void GenerateXML(SimulationConfig config, string fileName)
        {
            Directory.CreateDirectory(m_PipelineFolder);
            string file = Path.Combine(m_PipelineFolder, fileName ?? "JPGSimulationHeaderConfig.xml");
            TopConfig top = config.TopConfig;
            MetaConfig meta = config.MetaConfig;
            new XElement("SimulationConfig", new XElement("Image", top.ImageFile), new XElement("Pipeline", top.Pipeline), new XElement("OutFolder", top.OutFolder),
                MetaConfig.ToXML(meta.CCT, meta.Gain_R, meta.Gain_G, meta.Gain_B)).Save(file);
            top.HeaderConfigFile = file;
        }
    }

    public class ParameterConfig
    {
        public enum SelectorGroup { Scenario }
    }

    public class SimulationConfig
    {
        private MetaConfig m_MetaConfig = new MetaConfig();
        private TopConfig m_TopConfig = new TopConfig();
        public MetaConfig MetaConfig
        {
            get { return m_MetaConfig; }
        }
        public TopConfig TopConfig
        {
            get { return m_TopConfig; }
        }
    }

    /// <summary>
    /// The capture's meta data: colour temperature and white balance gains.
    /// </summary>
    public class MetaConfig
    {
        protected ChromatixImage m_Source = null;
        private float m_CCT;
        private float m_Gain_R = 1.0f;
        private float m_Gain_G = 1.0f;
        private float m_Gain_B = 1.0f;

        public float CCT
        {
            get { return m_CCT; }
            set { m_CCT = value; }
        }
        public float Gain_R
        {
            get { return m_Gain_R; }
            set { m_Gain_R = value; }
        }
        public float Gain_G
        {
            get { return m_Gain_G; }
            set { m_Gain_G = value; }
        }
        public float Gain_B
        {
            get { return m_Gain_B; }
            set { m_Gain_B = value; }
        }
        public void SetMetaFromJpeg(ChromatixImage image)
        {
            m_Source = image;
        }
        /// <summary>
        /// Reads CCT and gains back from a file that ToXML's elements were written to.
        /// </summary>
        public void ReadXML(string file)
        {
            XElement root = XElement.Load(file);
            m_CCT = (float)root.Element("CCT");
            m_Gain_R = (float)root.Element("Gain_R");
            m_Gain_G = (float)root.Element("Gain_G");
            m_Gain_B = (float)root.Element("Gain_B");
        }
        internal static XElement[] ToXML(float cct, float r, float g, float b)
        {
            return new XElement[] { new XElement("CCT", cct), new XElement("Gain_R", r), new XElement("Gain_G", g), new XElement("Gain_B", b) };
        }
    }

    /// <summary>
    /// The simulation's input image, pipeline and output folder, and the header config file.
    /// </summary>
    public class TopConfig
    {
        private string m_ImageFile = null;
        private Simulator.PipelineType m_Pipeline;
        private string m_OutFolder = null;
        private string m_HeaderConfigFile = null;

        internal string ImageFile
        {
            get { return m_ImageFile; }
        }
        internal Simulator.PipelineType Pipeline
        {
            get { return m_Pipeline; }
        }
        internal string OutFolder
        {
            get { return m_OutFolder; }
        }
        internal string HeaderConfigFile
        {
            set { m_HeaderConfigFile = value; }
        }
        public void InitImage(ChromatixImage image)
        {
            m_ImageFile = image.FilePath;
        }
        public void SetPipeline(Simulator.PipelineType type)
        {
            m_Pipeline = type;
        }
        /// <summary>
        /// Creates and keeps the folder, and returns it.
        /// </summary>
        public string SetOutFolder(string folder)
        {
            Directory.CreateDirectory(folder);
            m_OutFolder = folder;
            return m_OutFolder;
        }
        public string GetJPGSimulationHeaderConfigFile()
        {
            return m_HeaderConfigFile;
        }
    }
}
