/*
 * Stand-in of the host's JPEG simulator (ChromatixFramework.Simulation) and of its simulator dump
 * parser (SimulatorDumpParsers). Simulate models the white balance stages only: the source gains
 * inverted, the target gains applied. The 2D LUT, gamma and CCM stages are the host simulator's
 * and are not modelled: their switches are kept, and TwoDLutHelper leaves the channels as they are.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace ChromatixFramework.Simulation
{
    public class JPGSim
    {
        protected string m_ISPName;
        protected string m_SensorType;
        private JPGSimConfig m_SimConfig = new JPGSimConfig();
        private WhiteBalanceGain.WhiteBalance m_SourcetWB = new WhiteBalanceGain.WhiteBalance();
        private WhiteBalanceGain.WhiteBalance m_TargetWB = new WhiteBalanceGain.WhiteBalance();
        private string m_JPGDumpFile = null;
        private string m_JPGMetaConfigFile = null;
        private string m_Error = null;

        public JPGSim(string ispName, string sensorType)
        {
            m_ISPName = ispName;
            m_SensorType = sensorType;
        }
        public JPGSimConfig SimConfig
        {
            get { return m_SimConfig; }
        }
        public WhiteBalanceGain.WhiteBalance SourcetWB
        {
            get { return m_SourcetWB; }
        }
        public WhiteBalanceGain.WhiteBalance TargetWB
        {
            get { return m_TargetWB; }
        }
        public string JPGDumpFile
        {
            get { return m_JPGDumpFile; }
        }
        public string JPGMetaConfigFile
        {
            get { return m_JPGMetaConfigFile; }
        }
        public string Error
        {
            get { return m_Error; }
        }
        /// <summary>
        /// Checks that the file begins with the JPEG start marker, then writes beside it an XML
        /// config with its path and the source gains and CCT. False, with Error set, where the file
        /// cannot be read or is no JPEG.
        /// </summary>
        public bool ParseJPG(string file)
        {
            byte[] head = new byte[2];
            int count;
            try
            {
                using (FileStream stream = File.OpenRead(file))
                {
                    count = stream.Read(head, 0, 2);
                }
            }
            catch (Exception ex)
            {
                m_Error = ex.Message;
                return false;
            }
            if (count < 2 || head[0] != 0xFF || head[1] != 0xD8)
            {
                m_Error = "no JPEG start marker";
                return false;
            }
            m_JPGDumpFile = file + ".xml";
            new XElement("SimulationConfig", new XElement("Image", file),
                MetaConfig.ToXML(m_SourcetWB.CCT, m_SourcetWB.R, m_SourcetWB.G, m_SourcetWB.B)).Save(m_JPGDumpFile);
            m_JPGMetaConfigFile = m_JPGDumpFile;
            return true;
        }
        public void GenerateProjectConfig()
        {
            // The host exports the tuning project here; Simulator.GenerateXML already wrote the header config.
        }
        /// <summary>
        /// A new image of the input's channels, divided by the source gains where the inverse WB
        /// stage is on, then multiplied by the target gains where the apply WB stage is on, and
        /// clipped to the largest value of the image's BPP.
        /// </summary>
        public ChromatixImage Simulate(ChromatixImage image)
        {
            ChromatixImageData data = image.GetFirstChromatixImageData();
            float[] gains = new float[] { 1.0f, 1.0f, 1.0f };
            if (m_SimConfig.InverseWB && m_SimConfig.InverseWBGainsEnable)
            {
                gains[0] /= m_SourcetWB.R;
                gains[1] /= m_SourcetWB.G;
                gains[2] /= m_SourcetWB.B;
            }
            if (m_SimConfig.ApplyWB && m_SimConfig.ApplyWBGainsEnable)
            {
                gains[0] *= m_TargetWB.R;
                gains[1] *= m_TargetWB.G;
                gains[2] *= m_TargetWB.B;
            }
            uint[][] input = new uint[][] { data.Ch0Data, data.Ch1Data, data.Ch2Data };
            uint[][] output = new uint[3][];
            double max = (1u << data.BPP) - 1;
            for (int c = 0; c < 3; c++)
            {
                output[c] = new uint[input[c].Length];
                for (int i = 0; i < input[c].Length; i++)
                {
                    output[c][i] = (uint)Math.Min(max, Math.Round(input[c][i] * gains[c]));
                }
            }
            ChromatixImage result = new ChromatixImage(ImageFileFormat.TIFF);
            result.FilePath = "Simulated " + image.FilePath;
            result.AddImage(data.ChannelCropWidth, data.ChannelCropHeight, data.BPP, data.Format, output[0], output[1], output[2]);
            return result;
        }
    }

    /// <summary>
    /// The simulation's switches and files; the file names announce their changes, as views bind
    /// to them and set them from code.
    /// </summary>
    public class JPGSimConfig : INotifyPropertyChanged
    {
        private bool m_UseJPGConfig = false;
        private bool m_UseProjectConfig = false;
        private bool m_InverseLut2D = false;
        private bool m_InverseGamma = false;
        private bool m_InverseCCM = false;
        private bool m_InverseWB = false;
        private bool m_ApplyLut2D = false;
        private bool m_ApplyGamma = false;
        private bool m_ApplyCCM = false;
        private bool m_ApplyWB = false;
        private bool m_InverseLut2DEnable = false;
        private bool m_InverseGammaEnable = false;
        private bool m_InverseCCMEnable = false;
        private bool m_InverseWBGainsEnable = false;
        private bool m_ApplyLut2DEnable = false;
        private bool m_ApplyGammaEnable = false;
        private bool m_ApplyCCMEnable = false;
        private bool m_ApplyWBGainsEnable = false;
        private string m_JPGConfig = null;
        private string m_ProjectConfig = null;
        private string m_ImageFile = null;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            var eh = PropertyChanged;
            if (eh != null)
                eh(this, new PropertyChangedEventArgs(name));
        }
        public bool UseJPGConfig
        {
            get { return m_UseJPGConfig; }
            set { m_UseJPGConfig = value; }
        }
        public bool UseProjectConfig
        {
            get { return m_UseProjectConfig; }
            set { m_UseProjectConfig = value; }
        }
        public bool InverseLut2D
        {
            get { return m_InverseLut2D; }
            set { m_InverseLut2D = value; }
        }
        public bool InverseGamma
        {
            get { return m_InverseGamma; }
            set { m_InverseGamma = value; }
        }
        public bool InverseCCM
        {
            get { return m_InverseCCM; }
            set { m_InverseCCM = value; }
        }
        public bool InverseWB
        {
            get { return m_InverseWB; }
            set { m_InverseWB = value; }
        }
        public bool ApplyLut2D
        {
            get { return m_ApplyLut2D; }
            set { m_ApplyLut2D = value; }
        }
        public bool ApplyGamma
        {
            get { return m_ApplyGamma; }
            set { m_ApplyGamma = value; }
        }
        public bool ApplyCCM
        {
            get { return m_ApplyCCM; }
            set { m_ApplyCCM = value; }
        }
        public bool ApplyWB
        {
            get { return m_ApplyWB; }
            set { m_ApplyWB = value; }
        }
        public bool InverseLut2DEnable
        {
            get { return m_InverseLut2DEnable; }
            set { m_InverseLut2DEnable = value; }
        }
        public bool InverseGammaEnable
        {
            get { return m_InverseGammaEnable; }
            set { m_InverseGammaEnable = value; }
        }
        public bool InverseCCMEnable
        {
            get { return m_InverseCCMEnable; }
            set { m_InverseCCMEnable = value; }
        }
        public bool InverseWBGainsEnable
        {
            get { return m_InverseWBGainsEnable; }
            set { m_InverseWBGainsEnable = value; }
        }
        public bool ApplyLut2DEnable
        {
            get { return m_ApplyLut2DEnable; }
            set { m_ApplyLut2DEnable = value; }
        }
        public bool ApplyGammaEnable
        {
            get { return m_ApplyGammaEnable; }
            set { m_ApplyGammaEnable = value; }
        }
        public bool ApplyCCMEnable
        {
            get { return m_ApplyCCMEnable; }
            set { m_ApplyCCMEnable = value; }
        }
        public bool ApplyWBGainsEnable
        {
            get { return m_ApplyWBGainsEnable; }
            set { m_ApplyWBGainsEnable = value; }
        }
        public string JPGConfig
        {
            get { return m_JPGConfig; }
            set { m_JPGConfig = value; OnPropertyChanged("JPGConfig"); }
        }
        public string ProjectConfig
        {
            get { return m_ProjectConfig; }
            set { m_ProjectConfig = value; OnPropertyChanged("ProjectConfig"); }
        }
        public string ImageFile
        {
            get { return m_ImageFile; }
            set { m_ImageFile = value; OnPropertyChanged("ImageFile"); }
        }
    }

    /// <summary>
    /// The host ISP's hue and saturation 2D LUT. The stand-in keeps the config and its inverse
    /// flag; the LUT itself is not modelled.
    /// </summary>
    public class TwoDLutHelper
    {
        public class Lut2DConfig
        {
            public int enabled;
            public int hs_lut_bank_sel;
            public int h_shift;
            public int s_shift;
            public int l_boundary_start_a;
            public int l_boundary_start_b;
            public int l_boundary_end_a;
            public int l_boundary_end_b;
            public int y_blend_factor;
            public int K_b_integer;
            public int K_r_integer;
            public int l_boundary_start_inv;
            public int l_boundary_end_inv;
            public float inverse_flag;
            public int[] lut_1d_h = new int[25];
            public int[] lut_1d_s = new int[16];
            public int[] lut_2d_h = new int[384];
            public int[] lut_2d_s = new int[384];
        }

        private Lut2DConfig m_Config = null;

        public void SetConfig(Lut2DConfig config)
        {
            m_Config = config;
        }
        /// <summary>
        /// Marks the config as the inverse LUT.
        /// </summary>
        public void CalInverseLut2dCfg()
        {
            m_Config.inverse_flag = 1.0f;
        }
        public void ProcessImage(uint[] ch0, uint[] ch1, uint[] ch2, uint width, uint height, int bits)
        {
            // The host ISP's hue and saturation LUT is not modelled: the channels stay as they are.
        }
    }
}

namespace SimulatorDumpParsers
{
    public enum FileType { EXR }

    /// <summary>
    /// The 2D LUT block of a simulator header dump.
    /// </summary>
    public class Lut2DData
    {
        public int enable;
        public int bank_sel;
        public int h_shift;
        public int s_shift;
        public int l_boundary_start_A;
        public int l_boundary_start_B;
        public int l_boundary_end_A;
        public int l_boundary_end_B;
        public int y_blend_factor_integer;
        public int K_b_integer;
        public int K_r_integer;
        public int l_boundary_start_inv;
        public int l_boundary_end_inv;
        public int[] lut_1d_h = new int[25];
        public int[] lut_1d_s = new int[16];
        public int[] lut_2d_h = new int[384];
        public int[] lut_2d_s = new int[384];
    }

    public class SimulatorHeaderDataDumpParser
    {
        private string m_File;
        protected FileType m_FileType;

        public SimulatorHeaderDataDumpParser(string file, FileType fileType)
        {
            m_File = file;
            m_FileType = fileType;
        }
        /// <summary>
        /// Reads the dump as text lines "name value value ..." and fills the field of that name:
        /// a number from the first value, an array from the values in order. Other lines are passed
        /// over.
        /// </summary>
        public void GetLut2DData(Lut2DData data)
        {
            foreach (string line in File.ReadAllLines(m_File))
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                FieldInfo field = words.Length > 1 ? typeof(Lut2DData).GetField(words[0]) : null;
                if (field == null)
                    continue;
                if (field.FieldType.IsArray)
                {
                    Array values = (Array)field.GetValue(data);
                    for (int k = 1; k < words.Length && k <= values.Length; k++)
                    {
                        values.SetValue(int.Parse(words[k], CultureInfo.InvariantCulture), k - 1);
                    }
                }
                else
                {
                    field.SetValue(data, int.Parse(words[1], CultureInfo.InvariantCulture));
                }
            }
        }
    }
}
