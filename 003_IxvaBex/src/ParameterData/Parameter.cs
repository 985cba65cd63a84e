/*
 * Holds one named integer setting as two read/write properties; the name starts as an empty string
 * and the value as zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Serialization;

namespace IxvaBex.ParameterData
{
    /// <remarks>
    /// Contains the name of the parameter and the parameter value
    /// </remarks>
    public class Parameter
    {
        private string m_szName = String.Empty;
        private Int32 m_nValue;

        public string ParamName
        {
            get { return m_szName; }
            set { m_szName = value; }
        }
        
        public Int32 ParamValue
        {
            get { return m_nValue; }
            set { m_nValue = value; }
        }
    }
}
