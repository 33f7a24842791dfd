/// <summary>
/// Static entry points named after building form controls, validators and table parts. Every method
/// returns void and has an empty body, so a call creates no control, changes no state and gives the
/// caller nothing back. The methods are reached through the type name, and the instance constructor
/// also does nothing.
/// </summary>
public class ComponentBuilder
{
	public ComponentBuilder()
	{
	}

	public static void GetTextBox(string componentID)
	{
	}

	/// <summary>
	/// The validation helpers here and below take an error message and a validation group name as
	/// plain strings.
	/// </summary>
	public static void MakeURLTextBox(string urlFieldErrMessage, string validationGroupName)
	{
	}

	public static void MakeTextBoxNumeric(string textBoxId, string numericFieldErrMessage, string validationGroupName)
	{
	}

	/// <summary>
	/// This method and AddRangeValidation take the same minimum, maximum and two flags; the flags
	/// accompany minVal and maxVal and are passed separately from them.
	/// </summary>
	public static void MakeTextBoxCurrency(string textBoxId, string numericFieldErrMessage, string validationGroupName, string rangeFieldErrMessage, double minVal, double maxVal, bool isCurrencyMinSpecified, bool isCurrencyMaxSpecified)
	{
	}

	public static void AddRangeValidation(double minVal, double maxVal, string textBoxId, string validationGroupName, string rangeFieldErrMessage, bool isCurrencyMinSpecified, bool isCurrencyMaxSpecified)
	{
	}

	public static void MakeFieldMandatory(string fieldId, string message, string validationGroupName)
	{
	}

	public static void GetTableRow()
	{
	}

	public static void GetEmptyTableRow()
	{
	}

	public static void GetTableCell()
	{
	}

	public static void GetComponentTableCell()
	{
	}

	public static void GetNamedComponentTableCell(string componentId)
	{
	}

	public static void GetDropDownList(string componentID)
	{
	}

	public static void GetRadioButtonList(string componentID)
	{
	}

	public static void GetCheckBoxList(string componentID)
	{
	}

	public static void MakeCheckBoxListMandatory(string message, string validationGroupName)
	{
	}

	public static void MakeRadioButtonListMandatory(string message, string validationGroupName)
	{
	}

	public static void GetHourTimeList(string componentID)
	{
	}

	public static void GetMinuteTimeList(string componentID)
	{
	}

	public static void GetLabel(string componentID)
	{
	}

	public static void GetImageButton(string componentID, string imageURL)
	{
	}

	public static void GetCalendarExt(string targetControlID, string popupControlID, string dateTimeFormat)
	{
	}

	public static void GetCheckBox(string id, string label)
	{
	}

	/// <summary>
	/// Internal, so only code in the same assembly can call it, unlike the public members above.
	/// </summary>
	internal static void AddLengthValidation(int maxLen, string validationGroupName, string maxLengthFieldErrMessage)
	{
	}
}
