namespace RCEdit.Core
{
    /// <summary>
    /// Flags a control type sets for a function or function type. Library.xml names each flag as
    /// an attribute of AllowedFunctionTypes/FunctionType and AllowedFunctions/Function.
    /// </summary>
    public enum ControlTypeFunctionSetting
    {
        /// <summary>
        /// The function is not executed by the controller; the item is written without function
        /// </summary>
        SimulateFunction,
        /// <summary>
        /// Only the symbol is drawn, without the button
        /// </summary>
        PictureOnly,
        /// <summary>
        /// The button is drawn with the background color
        /// </summary>
        UseBackColor,
        /// <summary>
        /// The button shows a status indicator
        /// </summary>
        StatusIndicator,
        /// <summary>
        /// The output gets an empty picture
        /// </summary>
        GenerateEmptyPicture,
        /// <summary>
        /// The button is marked with a rotate sign
        /// </summary>
        RotateSign,
        /// <summary>
        /// The button is marked with a solid rotate sign
        /// </summary>
        RotateSignSolid,
        /// <summary>
        /// The button is marked with a solid rotate sign with border
        /// </summary>
        RotateSignSolidWithBorder,
        /// <summary>
        /// The selected picture is an empty picture
        /// </summary>
        GenerateEmptyPictureForSelected,
        /// <summary>
        /// The disabled picture is an empty picture
        /// </summary>
        GenerateEmptyPictureForDisabled,
        /// <summary>
        /// The button has a selected picture
        /// </summary>
        Selectable,
        /// <summary>
        /// The button has a picture for a long click
        /// </summary>
        ClickedLong,
        /// <summary>
        /// The background of the button is transparent
        /// </summary>
        TransparentBackground,
    }
}
