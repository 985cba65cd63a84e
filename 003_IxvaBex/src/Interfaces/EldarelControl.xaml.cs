/*
 * A WPF user control base that stores per-control settings (value, parameter ID, display name,
 * update flag, control type) as plain properties. Its one property with a side effect is
 * MouseDown, which ties mouse capture to the pressed state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using FenvaVo;
namespace IxvaBex.Interfaces
{
    public class EldarelControl : System.Windows.Controls.UserControl
    {
        protected int m_nValue;
        public bool MouseHover { get; set; }
        public int Value
        {
            set { m_nValue = value; }
            get { return m_nValue; }
        }

        private bool m_bMouseDown;
        public bool MouseDown
        {
            set
            {
                // The flag is stored before capture changes, so handlers raised by CaptureMouse or
                // ReleaseMouseCapture already see the new value; while true, the control keeps
                // getting mouse input even outside its bounds.
                m_bMouseDown = value;
                if (m_bMouseDown)
                    CaptureMouse();
                else    
                    ReleaseMouseCapture();
            }
            get { return m_bMouseDown; }
        }

        /// <summary>
        /// Stays END_PARAMETERS until a caller assigns a real parameter ID.
        /// </summary>
        private enParameterMessageID m_enParameterID = enParameterMessageID.END_PARAMETERS;
        public enParameterMessageID ParameterID
        {
            set { m_enParameterID = value; }
            get { return m_enParameterID; }
        }

        private string m_szName = "Name Not Set";
        public string ControlName
        {
            set { m_szName = value; }
            get { return m_szName; }
        }

        /// <summary>
        /// Starts true; nothing in this class reads it.
        /// </summary>
        private bool m_bUpdateData = true;
        public bool UpdateData
        {
            set { m_bUpdateData = value; }
            get { return m_bUpdateData; }
        }


        private ControlTypeEnum m_ControlType;
        public ControlTypeEnum ControlType
        {
            set { m_ControlType = value; }
            get { return m_ControlType; }
        }
        /// <summary>
        /// Returns this same instance, not a copy.
        /// </summary>
        public EldarelControl GetControl()
        {
            return this;
        }
    }



}
