/*
 * Commands for rich log output with fixed values 0 to 10: appending content and setting or
 * clearing text color, style and size.
 */
namespace Teltania.Logging.Entries
{
	public enum RichLogCommand
	{
		AppendText = 0,
		AppendLineBreak = 1,
		AppendImage = 2,
		AppendLink = 3,
        AppendObject = 4,
		SetTextColor = 5,
		ClearTextColor = 6,
		SetTextStyle = 7,
		ClearTextStyle = 8,
        SetTextSize = 9,
        ClearTextSize = 10
    }
}
