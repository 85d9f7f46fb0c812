/*
 * Drives a JPEG re-simulation panel: the user loads a JPEG, the view reads white-balance ratios
 * and CCT from the image's AWB metadata, and it seeds the source, target and global white-balance
 * gains from them. Check boxes and text boxes are bound to the JPGSim configuration, and a JPEG
 * that is already loaded must exist before the final simulation stage runs. buttonSimulate_Click
 * runs three optional stages in order: it parses the JPEG into a config file, generates a project
 * config through the project simulator, and then calls JPGSim.Simulate on the loaded image.
 * buttonSim_Click is a separate path that applies a 2D LUT read from a simulator dump file to a
 * JPEG.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using ChromatixCommon;
using ChromatixFramework;
using ChromatixFramework.Simulation;
using System.IO;

namespace JPGSimulation
{
    /// <summary>
    /// Interaction logic for ispmoduleview.xaml
    /// </summary>
    public partial class JPGSimulationView : ChromatixView
    {
        /// <summary>
        /// Created in the constructor only when a project is open; otherwise BindingControls or
        /// OnSessionChanged create it later once a project exists.
        /// </summary>
        JPGSim m_jpgSim = null;
        /// <summary>
        /// The most recently opened JPEG. It is set by buttonOpenJPG_Click and is what
        /// buttonSimulate_Click simulates; while it is null, the simulation stage is skipped.
        /// </summary>
        ChromatixImage m_image;
        JPGSimulationModel m_model;
        /// <summary>
        /// Lazily filled cache for GetModuleBlock; it stays null until a matching module is found.
        /// </summary>
        ModuleUtils.ModuleUtilsBlock m_ModuleUtilBlock;
        private List<Window> m_RegionDataWindowList = new List<Window>();

        public JPGSimulationView()
        {
            InitializeComponent();
            m_ModuleUtilBlock = null;
            m_image = null;

            // Without a project there is no ISP name or sensor type, so creating the simulator is
            // deferred.
            if (ChromatixMain.Instance.Project != null)
                m_jpgSim = new JPGSim(ChromatixMain.Instance.Project.ISPName, ChromatixMain.Instance.Project.SensorType);
        }

        ~JPGSimulationView()
        {

        }

        /// <summary>
        /// Load
        /// </summary>
        void Load()
        {
            // The 'as' cast yields null if Model is not a JPGSimulationModel, and the following
            // Init call then throws.
            m_model = Model as JPGSimulationModel;
            m_model.Init();
        }

        /// <summary>
        /// BindingControls
        /// </summary>
        void BindingControls()
        {
            // Builds the simulator lazily if a project was opened after construction. Every
            // binding below targets m_jpgSim, so it has to exist before this point.
            if (ChromatixMain.Instance.Project != null && m_jpgSim == null)
                m_jpgSim = new JPGSim(ChromatixMain.Instance.Project.ISPName, ChromatixMain.Instance.Project.SensorType);

            // Setting the whole config as DataContext also lets XAML bindings without an explicit
            // source resolve against it.
            this.DataContext = m_jpgSim.SimConfig;

            System.Windows.Data.Binding binding;

            // Each check box is bound two-way to a boolean on SimConfig, so ticking a box writes
            // straight into the config and config changes show up in the box. SetBinding replaces
            // any earlier binding, so calling this method again on every image open is harmless.
            binding = new System.Windows.Data.Binding();
            binding.Source = m_jpgSim.SimConfig;
            binding.Path = new PropertyPath("UseJPGConfig");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            checkBoxUseJPGConfig.SetBinding(CheckBox.IsCheckedProperty, binding);

            binding = new System.Windows.Data.Binding();
            binding.Source = m_jpgSim.SimConfig;
            binding.Path = new PropertyPath("UseProjectConfig");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            checkBoxUseTungingConfig.SetBinding(CheckBox.IsCheckedProperty, binding);

            binding = new System.Windows.Data.Binding();
            binding.Source = m_jpgSim.SimConfig;
            binding.Path = new PropertyPath("InverseLut2D");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            checkBoxInverseLut2D.SetBinding(CheckBox.IsCheckedProperty, binding);

            binding = new System.Windows.Data.Binding();
            binding.Source = m_jpgSim.SimConfig;
            binding.Path = new PropertyPath("InverseGamma");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            checkBoxInverseGamma.SetBinding(CheckBox.IsCheckedProperty, binding);

            binding = new System.Windows.Data.Binding();
            binding.Source = m_jpgSim.SimConfig;
            binding.Path = new PropertyPath("InverseCCM");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            checkBoxInverseCCM.SetBinding(CheckBox.IsCheckedProperty, binding);

            binding = new System.Windows.Data.Binding();
            binding.Source = m_jpgSim.SimConfig;
            binding.Path = new PropertyPath("InverseWB");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            checkBoxInverseWB.SetBinding(CheckBox.IsCheckedProperty, binding);

            binding = new System.Windows.Data.Binding();
            binding.Source = m_jpgSim.SimConfig;
            binding.Path = new PropertyPath("ApplyLut2D");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            checkBoxApplyLut2D.SetBinding(CheckBox.IsCheckedProperty, binding);

            binding = new System.Windows.Data.Binding();
            binding.Source = m_jpgSim.SimConfig;
            binding.Path = new PropertyPath("ApplyGamma");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            checkBoxApplyGamma.SetBinding(CheckBox.IsCheckedProperty, binding);

            binding = new System.Windows.Data.Binding();
            binding.Source = m_jpgSim.SimConfig;
            binding.Path = new PropertyPath("ApplyCCM");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            checkBoxApplyCCM.SetBinding(CheckBox.IsCheckedProperty, binding);

            binding = new System.Windows.Data.Binding();
            binding.Source = m_jpgSim.SimConfig;
            binding.Path = new PropertyPath("ApplyWB");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            checkBoxApplyWB.SetBinding(CheckBox.IsCheckedProperty, binding);

            binding = new System.Windows.Data.Binding();
            binding.Source = m_jpgSim.SimConfig;
            binding.Path = new PropertyPath("JPGConfig");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            // PropertyChanged makes each keystroke update SimConfig at once, so the button
            // handlers that read these paths always see the current text.
            binding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
            TextboxJPGConfig.SetBinding(TextBox.TextProperty, binding);

            binding = new System.Windows.Data.Binding();
            binding.Source = m_jpgSim.SimConfig;
            binding.Path = new PropertyPath("ProjectConfig");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            binding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
            TextboxTuningConfig.SetBinding(TextBox.TextProperty, binding);

            binding = new System.Windows.Data.Binding();
            binding.Source = m_jpgSim.SimConfig;
            binding.Path = new PropertyPath("ImageFile");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            binding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
            parameterTextboxJPGImageFile.SetBinding(TextBox.TextProperty, binding);

            // The target gain boxes bind to the application-wide white balance, not to
            // m_jpgSim.TargetWB. Editing them changes the global gains, which buttonSimulate_Click
            // later copies into the project meta config.
            ChromatixMain cm = ChromatixMain.Instance;
            WhiteBalanceGain.WhiteBalance wb = cm.WB;

            binding = new System.Windows.Data.Binding();
            binding.Source = wb;
            binding.Path = new PropertyPath("R");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            // LostFocus delays the write until the user leaves the box, so partially typed numbers
            // are not pushed into the gain object.
            binding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.LostFocus;
            textBlock_target_R.SetBinding(TextBox.TextProperty, binding);

            binding = new System.Windows.Data.Binding();
            binding.Source = wb;
            binding.Path = new PropertyPath("G");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            binding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.LostFocus;
            textBlock_target_G.SetBinding(TextBox.TextProperty, binding);

            binding = new System.Windows.Data.Binding();
            binding.Source = wb;
            binding.Path = new PropertyPath("B");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            binding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.LostFocus;
            textBlock_target_B.SetBinding(TextBox.TextProperty, binding);

            // The source gain boxes bind to the simulator's own source white balance, which
            // buttonOpenJPG_Click fills from the JPEG metadata.
            WhiteBalanceGain.WhiteBalance wb1 = m_jpgSim.SourcetWB;

            binding = new System.Windows.Data.Binding();
            binding.Source = wb1;
            binding.Path = new PropertyPath("R");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            binding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.LostFocus;
            textBlock_source_R.SetBinding(TextBox.TextProperty, binding);

            binding = new System.Windows.Data.Binding();
            binding.Source = wb1;
            binding.Path = new PropertyPath("G");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            binding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.LostFocus;
            textBlock_source_G.SetBinding(TextBox.TextProperty, binding);

            binding = new System.Windows.Data.Binding();
            binding.Source = wb1;
            binding.Path = new PropertyPath("B");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            binding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.LostFocus;
            textBlock_source_B.SetBinding(TextBox.TextProperty, binding);

        }


        /// <summary>
        /// Called if an item is added to or removed from an array
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="parameter">parameter that was changed</param>
        /// <param name="index">Array index</param>
        /// <param name="add">Whether an entry was added</param>
        void TriggerParameterRoot_ArrayCountChanged(object sender, Parameter parameter, int index, bool add)
        {
            // The change may be raised off the UI thread, so Load is marshalled onto the
            // dispatcher. Invoke blocks the caller until the reload finishes.
            Application.Current.Dispatcher.Invoke(delegate
            {
                Load();
            });
        }

        /// <summary>
        /// Called when this ChromaView has been created
        /// </summary>
        public override void OnCreate()
        {
            Load();
        }

        /// <summary>
        /// Called when any session has changed
        /// </summary>
        /// <param name="session">New session</param>
        public override void OnSessionChanged(ISessionService session)
        {
            // A session change can be the first moment a project is available, so the simulator is
            // created here if it was not created earlier.
            if (ChromatixMain.Instance.Project != null && m_jpgSim == null)
                m_jpgSim = new JPGSim(ChromatixMain.Instance.Project.ISPName, ChromatixMain.Instance.Project.SensorType);

            Load();
        }

        /// <summary>
        /// Clamps value into [min, max] in place; for example, -3 with min 0 becomes 0. If min is
        /// greater than max, the second test wins and the result is max.
        /// </summary>
        private static void Cap(ref double value, double min, double max)
        {
            if (value < min)
            {
                value = min;
            }
            if (value > max)
            {
                value = max;
            }
        }

        /// <summary>
        /// A row-major 3x3 matrix: row 0 produces Y, row 1 produces U and row 2 produces V from r,
        /// g and b.
        /// </summary>
        private static double[] RGB2YUVMatrix = new double[] {
            0.299, 0.587, 0.114,
            -0.14713, -0.28886, 0.436,
            0.615, -0.51499, -0.10001
        };

        /// <summary>
        /// Converts one RGB pixel to YUV by matrix multiply and then clamps Y to [0, 255] and U and
        /// V to [-255, 255]. For example, white (255, 255, 255) gives Y = (0.299+0.587+0.114)*255 =
        /// 255, U = 0.00001*255 ≈ 0.00255 and V = 0.
        /// </summary>
        public static void RGB2YUV(double r, double g, double b, out double y, out double u, out double v)
        {
            y = RGB2YUVMatrix[0] * r + RGB2YUVMatrix[1] * g + RGB2YUVMatrix[2] * b;

            u = RGB2YUVMatrix[3] * r + RGB2YUVMatrix[4] * g + RGB2YUVMatrix[5] * b;

            v = RGB2YUVMatrix[6] * r + RGB2YUVMatrix[7] * g + RGB2YUVMatrix[8] * b;

            Cap(ref y, 0, 255);

            Cap(ref u, -255, 255);

            Cap(ref v, -255, 255);
        }

        /// <summary>
        /// Asks for a simulator dump file, reads its 2D LUT block, builds the inverse LUT
        /// configuration, and then asks for a JPEG to run through that LUT. The result is shown as
        /// a new image next to the input.
        /// </summary>
        private void buttonSim_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "File (*.*)|*.*";

            bool? dialogResult = dlg.ShowDialog();
            // Cancelling the dialog ends the handler before any parsing happens.
            if (dialogResult == false) return;

            SimulatorDumpParsers.Lut2DData lut2DData = new SimulatorDumpParsers.Lut2DData();
            SimulatorDumpParsers.SimulatorHeaderDataDumpParser dumpParser = null;

            // The chosen file is always parsed as an EXR-type dump, whatever its extension, and
            // its 2D LUT fields are copied into lut2DData.
            dumpParser = new SimulatorDumpParsers.SimulatorHeaderDataDumpParser(dlg.FileName, SimulatorDumpParsers.FileType.EXR);
            dumpParser.GetLut2DData(lut2DData);

            TwoDLutHelper.Lut2DConfig config = new TwoDLutHelper.Lut2DConfig();

            TwoDLutHelper lut2d = new TwoDLutHelper();

            // The parsed fields are mapped onto the helper's config first; only after SetConfig
            // does CalInverseLut2dCfg derive the inverse from them.
            CopyLut2DConfig(lut2DData, config);
            config.enabled = lut2DData.enable;

            lut2d.SetConfig(config);
            lut2d.CalInverseLut2dCfg();

            // Prompts for the JPEG to process, unpacked to 8 bits per channel.
            ChromatixImage image = Service.ISP.loadImage(this.Module, ImageFileFormat.JPEG, ImageType.BAYER, null, true, false, false, ImageDataFormat.Unpack8bit);

            if (image != null)
            {
                Service.ShowImage(Module, image, ImageMarkerType.Crop, true);
            }

            if (image == null)
                return;

            ChromatixImageData imageData = image.GetFirstChromatixImageData();
            uint[] ch0 = imageData.Ch0Data;
            uint[] ch1 = imageData.Ch1Data;
            uint[] ch2 = imageData.Ch2Data;

            // Shifts every 8-bit channel value left by two before the LUT runs; for example, 200
            // becomes 800. The loop covers the cropped channel area only, ChannelCropWidth *
            // ChannelCropHeight samples.
            for (int i = 0; i < imageData.ChannelCropWidth * imageData.ChannelCropHeight; i++)
            {
                ch0[i] = (ushort)(ch0[i] << 2);
                ch1[i] = (ushort)(ch1[i] << 2);
                ch2[i] = (ushort)(ch2[i] << 2);
            }

            lut2d.ProcessImage(ch0, ch1, ch2, (uint)imageData.ChannelCropWidth, (uint)imageData.ChannelCropHeight, 8);

            // Undoes the earlier scaling; for example, 800 coming out of the LUT becomes 200
            // again. The low two bits that the processing produced are dropped.
            for (int i = 0; i < imageData.ChannelCropWidth * imageData.ChannelCropHeight; i++)
            {
                ch0[i] = (ushort)(ch0[i] >> 2);
                ch1[i] = (ushort)(ch1[i] >> 2);
                ch2[i] = (ushort)(ch2[i] >> 2);
            }

            ChromatixImage output = new ChromatixImage(ImageFileFormat.TIFF);

            // Wraps the processed channel arrays in a new image, using the source's cropped size,
            // bit depth and format.
            output.AddImage(imageData.ChannelCropWidth, imageData.ChannelCropHeight, imageData.BPP, imageData.Format, ch0, ch1, ch2);

            output.FilePath = @"c:\tmp\output1.jpg";
            Service.ShowImage(Module, output, ImageMarkerType.Crop, true);
        }

        /// <summary>
        /// Copies each 2D LUT field from the parsed dump into the helper's config. The fixed counts
        /// (25 hue entries, 16 saturation entries, 384 entries in each 2D table) require both
        /// sides' arrays to be at least that long, otherwise an IndexOutOfRangeException is thrown.
        /// inverse_flag is always reset to 0 here.
        /// </summary>
        private void CopyLut2DConfig(SimulatorDumpParsers.Lut2DData lutData, TwoDLutHelper.Lut2DConfig config)
        {
            config.enabled = lutData.enable;
            config.hs_lut_bank_sel = lutData.bank_sel;
            config.h_shift = lutData.h_shift;
            config.s_shift = lutData.s_shift;
            config.l_boundary_start_a = lutData.l_boundary_start_A;
            config.l_boundary_start_b = lutData.l_boundary_start_B;
            config.l_boundary_end_a = lutData.l_boundary_end_A;
            config.l_boundary_end_b = lutData.l_boundary_end_B;
            config.y_blend_factor = lutData.y_blend_factor_integer;
            config.K_b_integer = lutData.K_b_integer;
            config.K_r_integer = lutData.K_r_integer;
            config.l_boundary_start_inv = lutData.l_boundary_start_inv;
            config.l_boundary_end_inv = lutData.l_boundary_end_inv;
            config.inverse_flag = 0.0f;

            for (int k = 0; k < 25; k++)
            {
                config.lut_1d_h[k] = lutData.lut_1d_h[k];
            }
            for (int k = 0; k < 16; k++)
            {
                config.lut_1d_s[k] = lutData.lut_1d_s[k];
            }
            for (int k = 0; k < 384; k++)
            {
                config.lut_2d_h[k] = lutData.lut_2d_h[k];
                config.lut_2d_s[k] = lutData.lut_2d_s[k];
            }
        }

        /// <summary>
        /// Returns the block module named "ModuleUtils", looking it up once and caching it. If no
        /// module has that name, the cache stays null and the search runs again on the next call.
        /// If the lookup throws, the message is shown and null is returned.
        /// </summary>
        public ModuleUtils.ModuleUtilsBlock GetModuleBlock()
        {
            if (m_ModuleUtilBlock == null)
            {
                ModuleManager moduleManager = ModuleManager.Instance;

                try
                {
                    IChromatixModule[] modules = moduleManager.GetModules(ModuleType.Block, true);

                    IChromatixModule module = Array.Find(modules, x => x.ModuleName == "ModuleUtils");

                    m_ModuleUtilBlock = module as ModuleUtils.ModuleUtilsBlock;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }

            return m_ModuleUtilBlock;
        }

        /// <summary>
        /// Loads a JPEG chosen by the user, records its path in SimConfig, and shows it. It then
        /// takes the white-balance gains from the AWB metadata and copies them into the source,
        /// target and global white balance.
        /// </summary>
        private void buttonOpenJPG_Click(object sender, RoutedEventArgs e)
        {
            if (ChromatixMain.Instance.Project == null && m_jpgSim == null)
            {
                ChromatixMain.Log("warning, no project found.");
                return;
            }

            // Binding runs before loading, so m_jpgSim exists and the source gain boxes are wired
            // before they are written below.
            BindingControls();
            this.Cursor = Cursors.Wait;

            ChromatixMain.Log("loading image");

            // If the user cancels, m_image becomes null and only the cursor is reset. Note that
            // this replaces any previously loaded image.
            m_image = Service.ISP.loadImage(null, ImageFileFormat.JPEG, ImageType.BAYER, null, true, false, false, ImageDataFormat.Unpack8bit);

            if (m_image != null)
            {

                m_jpgSim.SimConfig.ImageFile = m_image.FilePath;
                Service.ShowImage(Module, m_image, ImageMarkerType.Crop);

                if (m_image.IsJPEG)
                {
                    float Gx = 1.0f;
                    float Gy = 1.0f;
                    float Gz = 1.0f;

                    IMetadata meta = m_image.GetFirstChromatixImageData().Metadata;

                    if (meta != null)
                    {
                        MetadataObject mto = Array.Find(meta.Sections, x => x.Name == "AWB CurFrameDecision");

                        if (mto != null)
                        {
                            try
                            {
                                // Index 1 of the AWB section must carry "CCT" and index 2 must
                                // carry the "Point" ratios; with fewer than three entries, the
                                // gains stay at 1.0. Any missing key or unparsable value throws
                                // and is reported by the catch below.
                                if (mto.Count >= 3)
                                {
                                    float rg = float.Parse(mto[2]["Point"]["R/G Ratio"].Value.ToString());
                                    float bg = float.Parse(mto[2]["Point"]["B/G Ratio"].Value.ToString());
                                    float cct = float.Parse(mto[1]["CCT"].Value.ToString());

                                    Simulator sim = ChromatixMain.Instance.GetCurrentProjectScenario().Simulator;


                                    // Every selected simulation config receives the JPEG's
                                    // metadata and the CCT read from it.
                                    List<SimulationConfig> configs = ChromatixFramework.Simulator.Instance.GetSelectedConfig();

                                    foreach (SimulationConfig config in configs)
                                    {
                                        config.MetaConfig.SetMetaFromJpeg(m_image);
                                        config.MetaConfig.CCT = cct;
                                    }

                                    // Gains are the reciprocals of the ratios with green fixed at
                                    // 1; for example, R/G = 0.5 gives an R gain of 2.0, shown as
                                    // "2.000000".
                                    Gx = 1 / rg;
                                    Gz = 1 / bg;

                                    textBlock_source_R.Text = string.Format("{0:F6}", Gx);
                                    textBlock_source_G.Text = string.Format("{0:F6}", Gy);
                                    textBlock_source_B.Text = string.Format("{0:F6}", Gz);

                                    // The gains are read back from the six-decimal text, so the
                                    // stored source gains equal what the boxes display.
                                    m_jpgSim.SourcetWB.R = Utilities.ConvertToFloat(textBlock_source_R.Text);
                                    m_jpgSim.SourcetWB.G = 1.0f;
                                    m_jpgSim.SourcetWB.B = Utilities.ConvertToFloat(textBlock_source_B.Text);
                                    m_jpgSim.SourcetWB.CCT = (int)cct;
                                }

                                ChromatixMain cm = ChromatixMain.Instance;
                                WhiteBalanceGain.WhiteBalance wb = cm.WB;

                                if (wb != null)
                                {
                                    // Chained assignment: the source gains are written into the
                                    // global white balance first and then into the target. Target
                                    // and global therefore both match the JPEG's own gains.
                                    m_jpgSim.TargetWB.R = cm.WB.R = m_jpgSim.SourcetWB.R;
                                    m_jpgSim.TargetWB.G = cm.WB.G = m_jpgSim.SourcetWB.G;
                                    m_jpgSim.TargetWB.B = cm.WB.B = m_jpgSim.SourcetWB.B;
                                    m_jpgSim.TargetWB.CCT = cm.WB.CCT = m_jpgSim.SourcetWB.CCT;
                                }

                                // When the AWB section has fewer than three entries, this logs 1,
                                // 1, 1, because Gx and Gz keep their defaults.
                                ChromatixMain.Log("WB gains from JPG (" + Gx.ToString() + ", 1, " + Gz.ToString() + ")");

                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                        }
                    }
                    else
                    {
                        // This only fires when the image has no metadata at all; a missing AWB
                        // section skips the gain update silently.
                        MessageBox.Show("failed to extract 3A debug/metadata from JPG file.");
                    }
                }

                this.Cursor = null;
                ChromatixMain.Log("Image loaded");
            }
            else
            {
                this.Cursor = null;
            }
        }

        /// <summary>
        /// Stores the chosen file path as the JPEG config. Through the binding, TextboxJPGConfig
        /// shows the path as well.
        /// </summary>
        private void buttonLoadJPGConfig_Click(object sender, RoutedEventArgs e)
        {
            if (m_jpgSim == null)
            {
                ChromatixMain.Log("warning, no project found.");
                return;
            }

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "File (*.*)|*.*";

            bool? dialogResult = dlg.ShowDialog();
            if (dialogResult == false) return;

            m_jpgSim.SimConfig.JPGConfig = dlg.FileName;

            ChromatixMain.Log("JPG config file loaded");
        }

        /// <summary>
        /// Stores the chosen file path as the project config, which then shows in
        /// TextboxTuningConfig through its binding.
        /// </summary>
        private void buttonLoadProjectConfig_Click(object sender, RoutedEventArgs e)
        {
            if (m_jpgSim == null)
            {
                ChromatixMain.Log("warning, no project found.");
                return;
            }

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "File (*.*)|*.*";

            bool? dialogResult = dlg.ShowDialog();
            if (dialogResult == false) return;

            m_jpgSim.SimConfig.ProjectConfig = dlg.FileName;

            ChromatixMain.Log("Project config file loaded");
        }

        /// <summary>
        /// Runs up to three stages in a fixed order: JPEG parse, project config generation, then
        /// simulation. A failure in either of the first two stages returns before the simulation
        /// starts.
        /// </summary>
        private void buttonSimulate_Click(object sender, RoutedEventArgs e)
        {
            bool res = false;

            ChromatixMain.Log("simulate...");

            if (ChromatixMain.Instance.Project == null && m_jpgSim == null)
            {
                ChromatixMain.Log("warning, no project found.");
                return;
            }

            if (checkBoxUseJPGConfig.IsChecked == true)
            {
                ChromatixMain.Log("parsing JPG, and generating config file...");

                // The parse needs the image path that buttonOpenJPG_Click stored. Without it the
                // handler stops, even if later stages could have run.
                if (m_jpgSim.SimConfig.ImageFile == null)
                {
                    ChromatixMain.Log("no input image, exit.");
                    return;
                }

                res = m_jpgSim.ParseJPG(m_jpgSim.SimConfig.ImageFile);

                if (res)
                {
                    // The dump file path produced by ParseJPG becomes the JPEG config, pushed to
                    // SimConfig through the text box binding.
                    TextboxJPGConfig.Text = m_jpgSim.JPGDumpFile;
                }
                else
                {
                    string emsg = "failed to parse " + m_jpgSim.SimConfig.ImageFile + ", " + m_jpgSim.Error;
                    MessageBox.Show(emsg);
                    return;
                }

                ChromatixMain.Log("finished generating JPG config file.");
            }

            if (checkBoxUseTungingConfig.IsChecked == true)
            {
                ChromatixMain.Log("generate project config file...");


                if (Service.Session != null)
                {
                    SensorData sensorData = Service.Session.SensorData;

                    // Opens the file dialog if no image is loaded yet. If the user cancels it, the
                    // next check ends the handler.
                    if (m_image == null)
                    {
                        buttonOpenJPG_Click(null, null);
                    }

                    if (m_image == null)
                    {
                        ChromatixMain.Log("no input image, exit.");
                        return;
                    }

                    Simulator sim = ChromatixMain.Instance.GetCurrentProjectScenario().Simulator;


                    // The scenario-level config is initialised from the loaded image before its
                    // pipeline and output folder are set.
                    SimulationConfig config = sim.GetConfig(ParameterConfig.SelectorGroup.Scenario);

                    config.TopConfig.InitImage(m_image);

                    string pipeline = "";

                    // Spectra340 and Spectra345 use the macro_onepass pipeline and every other ISP
                    // uses preview. The name chosen here also becomes the pipeline subfolder name.
                    if (ChromatixMain.Instance.Project.ISPName == "Spectra340" || ChromatixMain.Instance.Project.ISPName == "Spectra345")
                    {
                        config.TopConfig.SetPipeline(Simulator.PipelineType.macro_onepass);
                        pipeline = Simulator.PipelineType.macro_onepass.ToString();
                    }
                    else
                    {
                        config.TopConfig.SetPipeline(Simulator.PipelineType.preview);
                        pipeline = Simulator.PipelineType.preview.ToString();
                    }

                    sim.GenerateOutFolderPath();

                    // Plain string concatenation, so SimFolder must already end with a path
                    // separator; for example, a folder of "D:\sim\" gives "D:\sim\preview\".
                    sim.PipelineFolder = sim.SimFolder + pipeline + @"\";
                    sim.OutputFolder = sim.SimFolder + @"Output\";

                    if (!System.IO.Directory.Exists(sim.OutputFolder))
                    {
                        try
                        {
                            System.IO.Directory.CreateDirectory(sim.OutputFolder);
                        }
                        catch (Exception ex)
                        {
                            string msg = "faild to create folder " + sim.OutputFolder + ".\r\n" + ex.Message;
                            System.Windows.MessageBox.Show(msg);
                            return;
                        }
                    }

                    // SetOutFolder's return value replaces OutputFolder, so later steps use
                    // whatever path the config settles on.
                    sim.OutputFolder = config.TopConfig.SetOutFolder(sim.OutputFolder);

                    ChromatixMain cm = ChromatixMain.Instance;

                    // The global gains are copied before ReadXML and then applied afterwards. The
                    // current global white balance therefore overrides any CCT or gains read from
                    // the JPEG meta config file.
                    WhiteBalanceGain.WhiteBalance tempWB = new WhiteBalanceGain.WhiteBalance();
                    tempWB.CCT = cm.WB.CCT;
                    tempWB.R = cm.WB.R;
                    tempWB.G = cm.WB.G;
                    tempWB.B = cm.WB.B;

                    if (m_jpgSim.JPGMetaConfigFile != null)
                    {
                        config.MetaConfig.ReadXML(m_jpgSim.JPGMetaConfigFile);
                    }

                    config.MetaConfig.CCT = tempWB.CCT;
                    config.MetaConfig.Gain_R = tempWB.R;
                    config.MetaConfig.Gain_G = tempWB.G;
                    config.MetaConfig.Gain_B = tempWB.B;

                    cm.WB.CCT = tempWB.CCT;
                    cm.WB.R = tempWB.R;
                    cm.WB.G = tempWB.G;
                    cm.WB.B = tempWB.B;

                    // The XML for the scenario config is generated before the project config, and
                    // the header config file path is then taken from that same config.
                    sim.GenerateXML(config, null);

                    m_jpgSim.GenerateProjectConfig();

                    m_jpgSim.SimConfig.ProjectConfig = config.TopConfig.GetJPGSimulationHeaderConfigFile();

                    TextboxTuningConfig.Text = m_jpgSim.SimConfig.ProjectConfig;

                    ChromatixMain.Log("finished generating project config file.");

                }
                else
                {
                    ChromatixMain.Log("warning, no project found.");
                }
            }

            // The simulation only runs when a JPEG is loaded; otherwise the handler ends after the
            // config stages.
            if (m_image != null)
            {
                ChromatixMain.Log("start JPG simulation...");

                this.Cursor = Cursors.Wait;

                // Gains are re-read from the text boxes so that unfocused edits are not lost.
                // Green is forced to 1.0 for both source and target, whatever its box shows.
                m_jpgSim.TargetWB.R = Utilities.ConvertToFloat(textBlock_target_R.Text);
                m_jpgSim.TargetWB.G = 1.0f;
                m_jpgSim.TargetWB.B = Utilities.ConvertToFloat(textBlock_target_B.Text);

                m_jpgSim.SourcetWB.R = Utilities.ConvertToFloat(textBlock_source_R.Text);
                m_jpgSim.SourcetWB.G = 1.0f;
                m_jpgSim.SourcetWB.B = Utilities.ConvertToFloat(textBlock_source_B.Text);

                m_jpgSim.SimConfig.InverseLut2DEnable = checkBoxInverseLut2D.IsEnabled;
                m_jpgSim.SimConfig.InverseGammaEnable = checkBoxInverseGamma.IsEnabled;
                m_jpgSim.SimConfig.InverseCCMEnable = checkBoxInverseCCM.IsEnabled;
                m_jpgSim.SimConfig.InverseWBGainsEnable = checkBoxInverseWB.IsEnabled;

                m_jpgSim.SimConfig.ApplyLut2DEnable = checkBoxApplyLut2D.IsEnabled;
                m_jpgSim.SimConfig.ApplyGammaEnable = checkBoxApplyGamma.IsEnabled;
                m_jpgSim.SimConfig.ApplyCCMEnable = checkBoxApplyCCM.IsEnabled;
                m_jpgSim.SimConfig.ApplyWBGainsEnable = checkBoxApplyWB.IsEnabled;

                // The result is shown through the module manager with no owning module.
                ChromatixImage image = m_jpgSim.Simulate(m_image);
                ModuleManager.Instance.ShowImage(null, image, ImageMarkerType.Crop, true);
                this.Cursor = null;
                ChromatixMain.Log("finished JPG simulation.");
            }
        }
    }
}
