/*
 * Stand-in of the host's image types (ChromatixFramework): an image as a list of three-channel
 * image data, and the metadata tree that the host reads from a JPEG. Left out: the host's raw and
 * packed formats, crops other than the whole image, and reading metadata from files.
 */
using System.Collections.Generic;

namespace ChromatixFramework
{
    public class ChromatixImage
    {
        private ImageFileFormat m_FileFormat;
        private string m_FilePath = null;
        private List<ChromatixImageData> m_ImageData = new List<ChromatixImageData>();

        public ChromatixImage(ImageFileFormat fileFormat)
        {
            m_FileFormat = fileFormat;
        }
        public string FilePath
        {
            get { return m_FilePath; }
            set { m_FilePath = value; }
        }
        public bool IsJPEG
        {
            get { return m_FileFormat == ImageFileFormat.JPEG; }
        }
        /// <summary>
        /// Appends an image data of the given size and channels.
        /// </summary>
        public void AddImage(int width, int height, int bpp, ImageDataFormat format, uint[] ch0, uint[] ch1, uint[] ch2)
        {
            ChromatixImageData data = new ChromatixImageData();
            data.ChannelCropWidth = width;
            data.ChannelCropHeight = height;
            data.BPP = bpp;
            data.Format = format;
            data.Ch0Data = ch0;
            data.Ch1Data = ch1;
            data.Ch2Data = ch2;
            m_ImageData.Add(data);
        }
        public ChromatixImageData GetFirstChromatixImageData()
        {
            return m_ImageData[0];
        }
    }

    public class ChromatixImageData
    {
        private uint[] m_Ch0Data;
        private uint[] m_Ch1Data;
        private uint[] m_Ch2Data;
        private int m_ChannelCropWidth;
        private int m_ChannelCropHeight;
        private int m_BPP;
        private ImageDataFormat m_Format;
        private IMetadata m_Metadata = null;

        public uint[] Ch0Data
        {
            get { return m_Ch0Data; }
            set { m_Ch0Data = value; }
        }
        public uint[] Ch1Data
        {
            get { return m_Ch1Data; }
            set { m_Ch1Data = value; }
        }
        public uint[] Ch2Data
        {
            get { return m_Ch2Data; }
            set { m_Ch2Data = value; }
        }
        public int ChannelCropWidth
        {
            get { return m_ChannelCropWidth; }
            set { m_ChannelCropWidth = value; }
        }
        public int ChannelCropHeight
        {
            get { return m_ChannelCropHeight; }
            set { m_ChannelCropHeight = value; }
        }
        /// <summary>
        /// Bits per channel value.
        /// </summary>
        public int BPP
        {
            get { return m_BPP; }
            set { m_BPP = value; }
        }
        public ImageDataFormat Format
        {
            get { return m_Format; }
            set { m_Format = value; }
        }
        /// <summary>
        /// The camera's debug data; null where the image carries none.
        /// </summary>
        public IMetadata Metadata
        {
            get { return m_Metadata; }
            set { m_Metadata = value; }
        }
    }

    public interface IMetadata
    {
        MetadataObject[] Sections { get; }
    }

    /// <summary>
    /// A named node of the metadata tree, with a value and child nodes.
    /// </summary>
    public class MetadataObject
    {
        protected string m_Name = null;
        protected object m_Value = null;
        protected List<MetadataObject> m_Children = new List<MetadataObject>();

        public string Name
        {
            get { return m_Name; }
        }
        public object Value
        {
            get { return m_Value; }
        }
        public int Count
        {
            get { return m_Children.Count; }
        }
        public MetadataObject this[int index]
        {
            get { return m_Children[index]; }
        }
        /// <summary>
        /// The first child of that name, or null.
        /// </summary>
        public MetadataObject this[string name]
        {
            get { return m_Children.Find(x => x.Name == name); }
        }
    }
}
