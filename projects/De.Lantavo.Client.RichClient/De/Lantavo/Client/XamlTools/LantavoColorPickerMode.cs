namespace De.Lantavo.Client.XamlTools
{
    /// <summary>
    /// What a rectangle picked in the area preview is measured for. <see cref="None"/> asks for nothing;
    /// <see cref="NoColorPicker"/> is the state of no running picker.
    /// </summary>
    public enum LantavoColorPickerMode
    {
        None,
        NoColorPicker,
        Absolute,
        Relative,
        InkTotal,
        LabColorExchange,
        BlackPointColorPicker,
        WhitePointColorPicker,
        GrayPointColorPicker
    }
}
