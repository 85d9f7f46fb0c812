/*
 * Stand-in of the host application's main object (ChromatixFramework): the current project and its
 * scenario, the current white balance, the log and a number helper. Left out: the host's project
 * files, scenarios other than the one current one, and its log window (the log goes to the console).
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace ChromatixFramework
{
    public class ChromatixMain
    {
        private static ChromatixMain m_Instance = new ChromatixMain();
        private ChromatixProject m_Project = null;
        private WhiteBalanceGain.WhiteBalance m_WB = new WhiteBalanceGain.WhiteBalance();
        private Scenario m_Scenario = new Scenario();

        public static ChromatixMain Instance
        {
            get { return m_Instance; }
        }
        /// <summary>
        /// The open tuning project; the host sets it.
        /// </summary>
        public ChromatixProject Project
        {
            get { return m_Project; }
            set { m_Project = value; }
        }
        /// <summary>
        /// The current white balance.
        /// </summary>
        public WhiteBalanceGain.WhiteBalance WB
        {
            get { return m_WB; }
        }
        public static void Log(string message)
        {
            Console.WriteLine(message);
        }
        public Scenario GetCurrentProjectScenario()
        {
            return m_Scenario;
        }
    }

    public class ChromatixProject
    {
        private string m_ISPName = null;
        private string m_SensorType = null;
        public string ISPName
        {
            get { return m_ISPName; }
            set { m_ISPName = value; }
        }
        public string SensorType
        {
            get { return m_SensorType; }
            set { m_SensorType = value; }
        }
    }

    public class Scenario
    {
        public Simulator Simulator
        {
            get { return Simulator.Instance; }
        }
    }

    public class WhiteBalanceGain
    {
        /// <summary>
        /// White balance gains and colour temperature; each change is announced, as views bind to
        /// them.
        /// </summary>
        public class WhiteBalance : INotifyPropertyChanged
        {
            private float m_R = 1.0f;
            private float m_G = 1.0f;
            private float m_B = 1.0f;
            private int m_CCT = 0;

            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged(string name)
            {
                var eh = PropertyChanged;
                if (eh != null)
                    eh(this, new PropertyChangedEventArgs(name));
            }
            public float R
            {
                get { return m_R; }
                set { m_R = value; OnPropertyChanged("R"); }
            }
            public float G
            {
                get { return m_G; }
                set { m_G = value; OnPropertyChanged("G"); }
            }
            public float B
            {
                get { return m_B; }
                set { m_B = value; OnPropertyChanged("B"); }
            }
            public int CCT
            {
                get { return m_CCT; }
                set { m_CCT = value; OnPropertyChanged("CCT"); }
            }
        }
    }

    public static class Utilities
    {
        /// <summary>
        /// The number in text, read in the invariant culture; 0 where text is empty or no number.
        /// </summary>
        public static float ConvertToFloat(string text)
        {
            float value;
            if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return value;
            return 0;
        }
    }
}
