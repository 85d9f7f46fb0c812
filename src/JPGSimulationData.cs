/*
 * Keeps one RegionData record per parameter path and tracks which record is current.
 * JPGSimulationData.SetCurrentTriggerParameter finds the record whose path equals the parameter's
 * path, or creates and appends one. It then makes that record current and passes the parameter and
 * version numbers on to it. Records are searched linearly by exact string equality, so each
 * distinct path gets at most one record in the list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.ComponentModel;
using ChromatixCommon;
using System.Windows.Media.Media3D;
using Common.Parameter_Controls;
using ChromatixFramework;


namespace JPGSimulation
{
    /// <summary>
    /// Holds the parameter, path and window for one region; every field starts as null until a
    /// caller sets it.
    /// </summary>
    public class RegionData
    {
        protected ParameterBase m_ParameterBase = null;
        private Parameter m_RegionParameter;
        private string m_RegionPath = null;
        private System.Windows.Window m_DataWindow = null;

        public RegionData()
        {
            m_ParameterBase = null;
            m_RegionPath = null;
            m_DataWindow = null;
        }

       ~RegionData()
        {
            m_DataWindow = null;
        }
       
        /// <summary>
        /// Only a non-null p replaces the stored region parameter; a null p leaves the previous one
        /// in place.
        /// </summary>
        public void SetCurrentTriggerParameter(Parameter p, int nMajor, int nMinor, int Patch)
        {
            if (p != null)
            {
                 this.m_RegionParameter = p;
                if ((nMajor == 1) && (nMinor == 5) && (Patch == 0))
                {
                }
                else if ((nMajor == 1) && (nMinor == 6) && (Patch == 0))
                {
                }
            }
        }
        public ParameterBase ParameterBase
        {
            get { return m_ParameterBase; }
            set { m_ParameterBase = value; }
        }
        public Parameter RegionParameter
        {
            get { return m_RegionParameter; }
            set { m_RegionParameter = value; }
        }
        public string RegionPath
        {
            get { return m_RegionPath; }
            set { m_RegionPath = value; }
        }
        public Window DataWindow
        {
            get { return m_DataWindow; }
            set { m_DataWindow = value; }
        }

    }
    public class JPGSimulationData : INotifyPropertyChanged
    {
        /// <summary>
        /// The current record. Before any lookup it is a standalone record that is not in the list
        /// and has a null path.
        /// </summary>
        protected RegionData m_RegionData = null;
        /// <summary>
        /// Owns every record that CreateRegionData adds, with at most one per path.
        /// </summary>
        protected List<RegionData> m_RegionDataList = null;
        public JPGSimulationData()
        {
            m_RegionData = new RegionData();
            m_RegionDataList = new List<RegionData>();
        }
        ~JPGSimulationData()
        {
            for (int i = 0; i < m_RegionDataList.Count; i++)
            {
                m_RegionDataList[i] = null;
            }
            m_RegionDataList = null;
        }
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(String name)
        {
            // Copying the handler to a local first means a handler removed between the null check
            // and the call cannot cause a null invocation.
            var eh = PropertyChanged;
            if (eh != null)
                eh(this, new PropertyChangedEventArgs(name));
        }
        #endregion
        /// <summary>
        /// A null p changes nothing. Example: the first call with path "A" finds no record, so it
        /// creates record A, appends it and makes it current; a later call with "A" reuses that
        /// same record.
        /// </summary>
        public void SetCurrentTriggerParameter(Parameter p, int nMajor, int nMinor, int Patch)
        {
            if (p != null)
            {
                RegionData tempRegionData = GetRegionData(p.Path);
                if (tempRegionData == null)
                {
                    tempRegionData = CreateRegionData(p.Path);
                    if (tempRegionData == null)
                        return;
                }
                m_RegionData = tempRegionData;
                m_RegionData.SetCurrentTriggerParameter(p, nMajor, nMinor, Patch);
               
            }
        }  
        /// <summary>
        /// Also makes the found or new record current as a side effect. A path that is already
        /// present returns the existing record and adds no duplicate.
        /// </summary>
        public RegionData CreateRegionData(string RegionPath)
        {
            m_RegionData = GetRegionData(RegionPath);
            if (m_RegionData == null)
            {
                m_RegionData = new RegionData();
                m_RegionData.RegionPath = RegionPath;
                m_RegionDataList.Add(m_RegionData);
            }
            return (m_RegionData);
        }
        /// <summary>
        /// Returns the first record whose path equals RegionPath, or null when the list is null or
        /// nothing matches. A null RegionPath matches a record whose path is still null.
        /// </summary>
        public RegionData GetRegionData(string RegionPath)
        {
            if (m_RegionDataList != null)
            {
                foreach (RegionData temp in m_RegionDataList)
                {
                    if (temp.RegionPath == RegionPath)
                    {
                        return temp;
                    }

                }
            }
            return null;
        }
        public RegionData RegionData
        {
            get { return m_RegionData; }
            set { m_RegionData = value; }
        }
    }
}
