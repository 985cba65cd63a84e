using FenvaVo;

namespace IxvaBex.Interfaces
{
    /// <summary>
    /// Kinds of on-screen control. The IEldarelControl.ControlType value is one of these.
    /// </summary>
    public enum ControlTypeEnum
    {
        KNOB,
        STEPPED_KNOB,
        FX_TYPE_STEPPED_KNOB,
        TOGGLE_SWITCH,
        BUTTON,
        LED_BUTTON,
        LED,
        EFFECT_BUTTON
    }

    public interface IEldarelControl
    {
        bool MouseHover {get;set;}
        int Value {get;set;}
        bool MouseDown { get;set;}
        ControlTypeEnum ControlType { get;set;}
        /// <summary>
        /// Ties a control to the parameter message that its Value is sent as.
        /// </summary>
        enParameterMessageID ParameterID { get; set;}
        string ControlName { get;set;}
        bool UpdateData { get;set;}
    }
}
