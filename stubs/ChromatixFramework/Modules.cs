/*
 * Stand-in of the host's module framework (ChromatixFramework): the enums, the block base, the
 * view base and the module manager with its image and session services, with only the members
 * that the module and the example call. Left out: the host's module loading, parameter trees,
 * callbacks, the ISP hardware and its image formats other than what WPF decodes, and the camera's
 * 3A debug data in a JPEG (loaded images carry no metadata).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ChromatixFramework
{
    public enum ModuleType { Block, Bayer_ModuleType }
    public enum ISPBlockID { RGB_LUTID }
    public enum ISPBlockFunction { JPGSiumulation_Function }
    public enum ViewType { Parameters }
    public enum ChromatixLoadType { OnChange_CallBackType }
    public enum ImageDataFormat { Bayer, Unpack8bit }
    public enum ImageFileFormat { JPEG, TIFF }
    public enum ImageType { BAYER }
    public enum ImageMarkerType { Crop }

    public interface IChromatixModule
    {
        string ModuleName { get; }
        ModuleType ModuleType { get; }
    }

    /// <summary>
    /// A parameter of the host's parameter tree; here only its path.
    /// </summary>
    public class Parameter
    {
        private string m_Path = null;
        public string Path
        {
            get { return m_Path; }
            set { m_Path = value; }
        }
    }

    public class ChromatixModel
    {
        private IChromatixModule m_Module = null;
        /// <summary>
        /// The block that owns the model; ISPBlockModule.Setup sets it.
        /// </summary>
        public IChromatixModule Module
        {
            get { return m_Module; }
            set { m_Module = value; }
        }
    }

    /// <summary>
    /// Describes one view of a block: the host reads its tab name and help page.
    /// </summary>
    public class ViewInfo
    {
        private string m_TabName;
        private string m_HelpFile;
        public ViewInfo(string tabName, string id, ViewType viewType, ImageSource imageSource, bool withSets, bool showInMainSpace, string html, bool enabled)
        {
            m_TabName = tabName;
            m_HelpFile = html;
        }
        public string TabName
        {
            get { return m_TabName; }
        }
        public string HelpFile
        {
            get { return m_HelpFile; }
        }
    }

    public class ISPBlockModule : IChromatixModule
    {
        protected ModuleType m_ModuleType;
        protected string m_Description;
        protected string m_ModuleName;
        protected ISPBlockID m_BlockID;
        protected ISPBlockFunction m_Function;
        protected ImageDataFormat m_InputFormat;
        protected ImageDataFormat m_OutputFormat;
        /// <summary>
        /// The host's three block options, kept as given; the stand-in does not use them.
        /// </summary>
        protected bool[] m_Options;
        protected ChromatixModel m_Model;
        protected ViewInfo[] m_Views;
        protected Parameter m_ModuleParameter;
        protected ChromatixLoadType m_CallbackMask;

        /// <summary>
        /// Keeps all it is given, makes this block the model's module and gives the block a
        /// parameter whose path is the module name.
        /// </summary>
        public void Setup(ModuleType moduleType, string description, string moduleName, ISPBlockID blockID, ISPBlockFunction function,
            ImageDataFormat input, ImageDataFormat output, bool option1, bool option2, bool option3, ChromatixModel model, ViewInfo[] views)
        {
            m_ModuleType = moduleType;
            m_Description = description;
            m_ModuleName = moduleName;
            m_BlockID = blockID;
            m_Function = function;
            m_InputFormat = input;
            m_OutputFormat = output;
            m_Options = new bool[] { option1, option2, option3 };
            m_Model = model;
            m_Views = views;
            model.Module = this;
            m_ModuleParameter = new Parameter();
            m_ModuleParameter.Path = moduleName;
        }
        public string ModuleName
        {
            get { return m_ModuleName; }
        }
        public ModuleType ModuleType
        {
            get { return m_ModuleType; }
        }
        public ChromatixModel Model
        {
            get { return m_Model; }
        }
        public ViewInfo[] Views
        {
            get { return m_Views; }
        }
        public Parameter ModuleParameter
        {
            get { return m_ModuleParameter; }
        }
        public ChromatixLoadType CallbackMask
        {
            get { return m_CallbackMask; }
            set { m_CallbackMask = value; }
        }
        /// <summary>
        /// The version numbers are those of the assembly that holds the block's own class.
        /// </summary>
        public ushort GetMajorVersion()
        {
            return (ushort)GetType().Assembly.GetName().Version.Major;
        }
        public ushort GetMinorVersion()
        {
            return (ushort)GetType().Assembly.GetName().Version.Minor;
        }
        public ushort GetPatchVersion()
        {
            return (ushort)GetType().Assembly.GetName().Version.Build;
        }
        public virtual ChromatixView OnGetView(int index)
        {
            return null;
        }
    }

    /// <summary>
    /// Base of a block's view. The host sets Model and Module, then calls OnCreate.
    /// </summary>
    public class ChromatixView : UserControl
    {
        private ChromatixModel m_Model = null;
        private IChromatixModule m_Module = null;
        public ChromatixModel Model
        {
            get { return m_Model; }
            set { m_Model = value; }
        }
        public IChromatixModule Module
        {
            get { return m_Module; }
            set { m_Module = value; }
        }
        /// <summary>
        /// The host's services.
        /// </summary>
        public ModuleManager Service
        {
            get { return ModuleManager.Instance; }
        }
        public virtual void OnCreate()
        {
        }
        public virtual void OnSessionChanged(ISessionService session)
        {
        }
    }

    /// <summary>
    /// Keeps the modules that the host registers and serves the image and session services.
    /// </summary>
    public class ModuleManager
    {
        private static ModuleManager m_Instance = new ModuleManager();
        private List<IChromatixModule> m_Modules = new List<IChromatixModule>();
        private ISPService m_ISP = new ISPService();
        private ISessionService m_Session = new SessionService();
        private Window m_ImageWindow = null;

        public static ModuleManager Instance
        {
            get { return m_Instance; }
        }
        public ISPService ISP
        {
            get { return m_ISP; }
        }
        public ISessionService Session
        {
            get { return m_Session; }
        }
        public void RegisterModule(IChromatixModule module)
        {
            m_Modules.Add(module);
        }
        /// <summary>
        /// The registered modules of the given type; the host's includeAll option is not used here.
        /// </summary>
        public IChromatixModule[] GetModules(ModuleType type, bool includeAll)
        {
            return m_Modules.Where(x => x.ModuleType == type).ToArray();
        }
        /// <summary>
        /// Shows the first image data as an RGB bitmap, scaled from its BPP to 8 bits, in a window
        /// titled with the image's file path: a new window, or the last one while it is open.
        /// </summary>
        public void ShowImage(IChromatixModule module, ChromatixImage image, ImageMarkerType marker, bool newWindow = false)
        {
            ChromatixImageData data = image.GetFirstChromatixImageData();
            int count = data.ChannelCropWidth * data.ChannelCropHeight;
            double max = (1u << data.BPP) - 1;
            byte[] pixels = new byte[count * 3];
            uint[][] channels = new uint[][] { data.Ch0Data, data.Ch1Data, data.Ch2Data };
            for (int i = 0; i < count; i++)
            {
                for (int c = 0; c < 3; c++)
                {
                    pixels[i * 3 + c] = (byte)(Math.Min(channels[c][i], max) * 255 / max);
                }
            }
            if (newWindow || m_ImageWindow == null || !m_ImageWindow.IsVisible)
            {
                m_ImageWindow = new Window();
                m_ImageWindow.Width = 800;
                m_ImageWindow.Height = 600;
            }
            m_ImageWindow.Title = image.FilePath;
            m_ImageWindow.Content = new Image { Source = BitmapSource.Create(data.ChannelCropWidth, data.ChannelCropHeight, 96, 96, PixelFormats.Rgb24, null, pixels, data.ChannelCropWidth * 3) };
            m_ImageWindow.Show();
        }
    }

    /// <summary>
    /// The host's image service.
    /// </summary>
    public class ISPService
    {
        /// <summary>
        /// Asks for a file where fileName is null (null when cancelled) and decodes it into three
        /// 8-bit channels R, G and B.
        /// </summary>
        public ChromatixImage loadImage(IChromatixModule module, ImageFileFormat fileFormat, ImageType imageType, string fileName,
            bool option1, bool option2, bool option3, ImageDataFormat dataFormat)
        {
            if (fileName == null)
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                if (dlg.ShowDialog() != true)
                    return null;
                fileName = dlg.FileName;
            }
            BitmapSource frame;
            using (FileStream stream = File.OpenRead(fileName))
            {
                frame = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
            }
            frame = new FormatConvertedBitmap(frame, PixelFormats.Rgb24, null, 0);
            int count = frame.PixelWidth * frame.PixelHeight;
            byte[] pixels = new byte[count * 3];
            frame.CopyPixels(pixels, frame.PixelWidth * 3, 0);
            uint[] r = new uint[count];
            uint[] g = new uint[count];
            uint[] b = new uint[count];
            for (int i = 0; i < count; i++)
            {
                r[i] = pixels[i * 3];
                g[i] = pixels[i * 3 + 1];
                b[i] = pixels[i * 3 + 2];
            }
            ChromatixImage image = new ChromatixImage(fileFormat);
            image.FilePath = fileName;
            image.AddImage(frame.PixelWidth, frame.PixelHeight, 8, dataFormat, r, g, b);
            return image;
        }
    }

    public interface ISessionService
    {
        SensorData SensorData { get; }
    }

    public class SensorData
    {
    }

    /// <summary>
    /// The session that the host hands to its views.
    /// </summary>
    public class SessionService : ISessionService
    {
        private SensorData m_SensorData = new SensorData();
        public SensorData SensorData
        {
            get { return m_SensorData; }
        }
    }
}

namespace ModuleUtils
{
    /// <summary>
    /// The host's utility module, found by its name "ModuleUtils".
    /// </summary>
    public class ModuleUtilsBlock : ChromatixFramework.IChromatixModule
    {
        public string ModuleName
        {
            get { return "ModuleUtils"; }
        }
        public ChromatixFramework.ModuleType ModuleType
        {
            get { return ChromatixFramework.ModuleType.Block; }
        }
    }
}
