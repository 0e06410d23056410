/*
 * Converts Condition trees to and from text for the TypeConverter system. ConvertTo walks the tree
 * recursively: a single condition becomes (Field op TypeFullName "value"), (Field NotEmpty) or
 * (Field Unique), and a nested one becomes (left & right) or (left | right). ConvertFrom strips
 * the outermost parentheses, then ParseCondition splits the rest into its leftmost group, its
 * rightmost group and the operator between them. It recurses until a group holds no parenthesis,
 * and that text goes to ParseSingle. EnvelopeValue escapes parentheses and quotes inside values so
 * the parser never takes them for structure, and DevelopeValue undoes that before rebuilding the
 * typed value.
 */
using System;
using Teltania.Exceptions;
using System.ComponentModel;
using System.Globalization;


namespace Teltania.Data
{
	public class ConditionConverter : TypeConverter
	{
		public override bool CanConvertFrom (ITypeDescriptorContext context,Type sourceType)
		{
			bool RetVal = false;

			// Only strings are handled here; every other source type is left to the base
			// converter.
			if (sourceType.Equals (typeof (System.String)))
				RetVal = true;
			else
				RetVal = base.CanConvertFrom (context,sourceType);
			
			return RetVal;
		}
		
		public override bool CanConvertTo (ITypeDescriptorContext context,Type destinationType)
		{
			bool RetVal = false;

			if (destinationType.Equals (typeof(System.String)))
				RetVal = true;
			else 
				RetVal = base.CanConvertTo (context,destinationType);
		
			return RetVal;
		}

		public override object ConvertTo (ITypeDescriptorContext context,CultureInfo culture,object value,Type destinationType)
		{
			object RetVal = null;

			// The value is cast to Condition and turned into the same text layout that ConvertFrom
			// parses.
			if (destinationType.Equals (typeof (System.String)))
				RetVal = ConditionToString ((Condition)value);
			else
				RetVal = base.ConvertTo (context,culture,value,destinationType);

			return RetVal;
		}

		public override object ConvertFrom (ITypeDescriptorContext context,CultureInfo culture,object value)
		{
			object RetVal = null;

			// A string is parsed with firstTime set, so its outer pair of parentheses is stripped
			// first.
			if (value is string)
				RetVal = ParseCondition ((string)value,true);
			else 
				RetVal = base.ConvertFrom (context,culture,value);
			
			return RetVal;
		}

		private string ConditionToString (Condition value)
		{
			string RetVal = "";

			// Only single and nested conditions have a text form; any other kind, such as a
			// NotCondition, is passed to UnsupportedException.Publish instead.
			if (value is SingleCondition)
				RetVal = SingleToString ((SingleCondition)value);
			else if (value is NestedCondition)
				RetVal = NestedToString ((NestedCondition)value);
			else
				UnsupportedException.Publish (value.GetType());

			return RetVal;
		}

		private string SingleToString (SingleCondition value)
		{
			string RetVal = "";
			string fieldName = value.Field;
			IComparable cValue = value.Value;
			ComparisionType operation = value.Operation;

			// Example: Condition.Greater("Age", 17) gives (Age > System.Int32 "17"). The full type
			// name is written so that DevelopeValue can find the type again when parsing.
			switch (operation)
			{
				case ComparisionType.Equal:
					RetVal = "(" + fieldName + " = " + cValue.GetType().FullName + " \"" + EnvelopeValue (cValue) + "\")";
					break;
				case ComparisionType.Greater:
					RetVal = "(" + fieldName + " > " + cValue.GetType().FullName + " \"" + EnvelopeValue (cValue) + "\")";
					break;
				case ComparisionType.GreaterOrEqual:
					RetVal = "(" + fieldName + " >= " + cValue.GetType().FullName + " \"" + EnvelopeValue (cValue) + "\")";
					break;
				case ComparisionType.Less:
					RetVal = "(" + fieldName + " < " + cValue.GetType().FullName + " \"" + EnvelopeValue (cValue) + "\")";
					break;
				case ComparisionType.LessOrEqual:
					RetVal = "(" + fieldName + " <= " + cValue.GetType().FullName + " \"" + EnvelopeValue (cValue) + "\")";
					break;
				case ComparisionType.NotEqual:
					RetVal = "(" + fieldName + " <> " + cValue.GetType().FullName + " \"" + EnvelopeValue (cValue) + "\")";
					break;
				// NotEmpty and Unique carry no value, so only two words are written; ParseSingle
				// recognises this form because no space follows the operation.
				case ComparisionType.NotEmpty :
					RetVal = "(" + fieldName + " NotEmpty)";
					break;
				case ComparisionType.Unique :
					RetVal = "(" + fieldName + " Unique)";
					break;
			}

			return RetVal;
		}

		private string NestedToString (NestedCondition value)
		{
			string RetVal = "";

			// Each side is converted recursively and keeps its own parentheses, so A AND B becomes
			// ((A text) & (B text)); ParseCondition depends on this layout to find both groups and
			// the operator between them.
			if (value.Combination == CombinationType.And)
				RetVal = "(" + ConditionToString (value.Left) + " & " + ConditionToString (value.Right) + ")";
			else if (value.Combination == CombinationType.Or)
				RetVal = "(" + ConditionToString (value.Left) + " | " + ConditionToString (value.Right) + ")";

			return RetVal;
		}

		private string ParseGroup (string text,char startChar,char endChar)
		{
			string RetVal = string.Empty;
			int startIndex = 0;
			int endIndex = 0;

			// Pairs the first start character with the last end character, so ((A) & (B)) gives
			// (A) & (B), taking off only the outer pair. With no start character at all, the
			// result is empty.
			startIndex = text.IndexOf (startChar);

			if (startIndex >= 0)
			{
				endIndex = text.LastIndexOf (endChar);

				// When the end character comes right after the start, the length is zero and an
				// empty string is returned; a lone start character also gives an empty string.
				if (startIndex < endIndex)
					RetVal = text.Substring (startIndex + 1,endIndex - startIndex - 1);
			}

			return RetVal;
		}

    /// <summary>
    /// This method try to find a group of character from left to right.
    /// It will try match the most left start character with the closing character.
    /// Example : text = (A) & (B) will return A and not (A) & (B)
    /// </summary>
    /// <param name="text">Text to parse.</param>
    /// <param name="startChar">Group start character.</param>
    /// <param name="endChar">Group end character.</param>
    /// <returns>
    /// Found value or <see cref="string.Empty"/> if no
    /// matches found.
    /// </returns>
    public string ParseGroupFromLeft(string text, char startChar, char endChar)
    {
      string RetVal = string.Empty;
      int startIndex = -1;
      int endIndex = -1;
      int count = 0;

      // count tracks nesting depth from the first start character, and the group ends at the end
      // character met while depth is 1. For ((A) & (B)) & (C) the two inner closes only lower the
      // depth, and the result is (A) & (B).
      for (int i = 0; i < text.Length; i ++)
      {
        char c = text[i];

        if (c == startChar)
        {
          if (startIndex == -1)
            startIndex = i;

          count ++;
        }
        else if (c == endChar)
        {
          if (count == 1)
          {
            endIndex = i;
            break;
          }
          else
            count --;
        }
      }

      // With no start character, or no matching end, endIndex stays below startIndex and the
      // result is empty.
      if (endIndex > startIndex && startIndex >= 0)
        RetVal = text.Substring(startIndex + 1, endIndex - startIndex - 1);

      return RetVal;
    }

    /// <summary>
    /// This method try to find a group of character from right to left.
    /// It will try match the most right start character with the closing character.
    /// Example : text = (A) & (B) will return B and not (A) & (B)
    /// </summary>
    /// <param name="text">Text to parse.</param>
    /// <param name="startChar">Group start character.</param>
    /// <param name="endChar">Group end character.</param>
    /// <returns>
    /// Found value or <see cref="string.Empty"/> if no
    /// matches found.
    /// </returns>
    public string ParseGroupFromRight(string text, char startChar, char endChar)
    {
      string RetVal = string.Empty;
      int startIndex = -1;
      int endIndex = -1;
      int count = 0;

      // Mirrors ParseGroupFromLeft with the roles swapped: the first end character from the right
      // opens the count, and the start character met at depth 1 closes it, so ((A) & (B)) & (C)
      // yields C.
      for (int i = text.Length - 1; i >= 0; i--)
      {
        char c = text[i];

        if (c == endChar)
        {
          if (endIndex == -1)
          {
            endIndex = i;
          }
          count++;
        }
        else if (c == startChar)
        {
          if (count == 1)
          {
            startIndex = i;
            break;
          }
          else
            count--;
        }
      }

      if (endIndex > startIndex && startIndex >= 0)
        RetVal = text.Substring(startIndex + 1, endIndex - startIndex - 1);

      return RetVal;
    }

		private Condition ParseCondition (string text,bool firstTime)
		{
			Condition RetVal = null;

			// Only the outermost call strips the enclosing parentheses, because recursive calls
			// already receive the inside of a group. Text with no parenthesis strips to empty, and
			// empty text returns null.
			if (firstTime)
				text = ParseGroup (text,'(',')');

			if (text != string.Empty)
			{
				// Any parenthesis left means two groups joined by an operator; a value cannot add
				// one because EnvelopeValue escapes them.
				if (text.IndexOf ('(') >= 0)
				{
					Condition left = null;
					Condition right = null;
          string leftText = ParseGroupFromLeft(text, '(', ')');

					if (leftText == string.Empty)
						IncorrectFormatException.Publish();

					left = ParseCondition (leftText,false);

          string rightText = ParseGroupFromRight(text, '(', ')');
					if (rightText == string.Empty)
						IncorrectFormatException.Publish();

					right = ParseCondition (rightText,false);

					// Assumes text is (left) op (right), with the left group at index 0 and the
					// right group ending at the last character; the second value is a length. For
					// (a) & (b) of length 9 the operator starts at 1 + 2 = 3 and spans 9 - 1 - 1 -
					// 4 = 3 characters, giving " & ", trimmed to &.
					int rightStartIndex = leftText.Length + 2;
					int rightEndIndex = text.Length - rightText.Length - leftText.Length - 4;
          string combination = text.Substring(rightStartIndex, rightEndIndex).Trim();

					// A missing side or an empty operator goes to
					// IncorrectFormatException.Publish; a non-empty operator other than & or |
					// leaves the result null.
					if (left != null && right != null && combination != string.Empty)
					{
						if (combination == "&")
							RetVal = new NestedCondition (left,right,CombinationType.And);
						else if (combination == "|")
							RetVal = new NestedCondition (left,right,CombinationType.Or);
					}
					else
						IncorrectFormatException.Publish();
				}
				else
          RetVal = ParseSingle(text);
			}
				
			return RetVal;
		}

		private SingleCondition ParseSingle (string text)
		{
			SingleCondition RetVal = null;

			string fieldName = "";
			string operation = "";
			string valueType = "";
			string textValue = "";

			int startIndex = 0;
			// Splits on single spaces: field, operation, value type, then the quoted value, as in
			// Age >= System.Int32 "18". The first space must come after index 0, so the field can
			// be neither empty nor contain a space.
			int endIndex = text.IndexOf (' ',startIndex);
			
			if (endIndex > startIndex)
			{
				fieldName = text.Substring (startIndex,endIndex - startIndex);
				startIndex = endIndex + 1;
			}
			else
				IncorrectFormatException.Publish ("text","(field Unique/NotEmpty ) / (field operation type \"text\")");

			endIndex = text.IndexOf (' ',startIndex);

		  if (endIndex > startIndex)
			{
				// Upper-casing lets unique and notempty match in any case; symbol operators are
				// unaffected.
				operation = text.Substring (startIndex,endIndex - startIndex).ToUpper();
				startIndex = endIndex + 1;
			}
			else
				operation = text.Substring (startIndex).Trim().ToUpper();

			if (operation == "UNIQUE")
				RetVal = Condition.Unique (fieldName);
			else if (operation == "NOTEMPTY")
				RetVal = Condition.NotEmpty (fieldName);
			else
			{
				// The type name ends at the next space, so a space must separate it from the
				// quoted value.
				endIndex = text.IndexOf (' ',startIndex);
			  
				if (endIndex > startIndex)
				{
					valueType = text.Substring (startIndex, endIndex - startIndex);
					startIndex = endIndex + 1;
				}
				else
					IncorrectFormatException.Publish ("text","(field Unique/NotEmpty ) / (field operation type \"text\")");

				// Takes the text from the first quote to the last one, so quotes inside the value
				// must be escaped as &quote;. An empty value such as "" is kept; a missing quote is
				// rejected.
				textValue = ParseGroup (text,'\"','\"');

				if (text.IndexOf ('\"') == text.LastIndexOf ('\"'))
					IncorrectFormatException.Publish ("text","(field Unique/NotEmpty ) / (field operation type \"text\")");

				object value = DevelopeValue (textValue,valueType);

        // The converted value must be IComparable to be stored; otherwise
        // IncompatibleTypeException.Publish is called. An operator outside the six symbols leaves
        // the result null.
        if (value is IComparable)
        {
          if (operation == "=")
            RetVal = new SingleCondition(fieldName, (IComparable)value, ComparisionType.Equal);
          else if (operation == ">")
            RetVal = new SingleCondition(fieldName, (IComparable)value, ComparisionType.Greater);
          else if (operation == ">=")
            RetVal = new SingleCondition(fieldName, (IComparable)value, ComparisionType.GreaterOrEqual);
          else if (operation == "<")
            RetVal = new SingleCondition(fieldName, (IComparable)value, ComparisionType.Less);
          else if (operation == "<=")
            RetVal = new SingleCondition(fieldName, (IComparable)value, ComparisionType.LessOrEqual);
          else if (operation == "<>")
            RetVal = new SingleCondition(fieldName, (IComparable)value, ComparisionType.NotEqual);
        }
        else
          IncompatibleTypeException.Publish("Value", value, typeof(IComparable));
			}

			return RetVal;
		}

		private string EnvelopeValue (object value)
		{
			string RetVal = string.Empty;
			
			// Special cases for overiding.
			if (value is System.DateTime)
				RetVal = ((System.DateTime)value).ToString();
			else
      {
        TypeConverter converter = TypeDescriptor.GetConverter(value);
        RetVal = converter.ConvertToString(value);
      }

			// Escaping keeps a value's brackets from being read as groups by ParseCondition and
			// keeps ParseGroup's last quote at the value's end. Example: the string a(b) is
			// written as a&left;b&right;.
			RetVal = RetVal.Replace ("(","&left;");
			RetVal = RetVal.Replace (")","&right;");
			RetVal = RetVal.Replace ("\"","&quote;");

			return RetVal;
		}

		private object DevelopeValue (string text,string dataType)
		{
			object RetVal = null;
			// The type name written by SingleToString is resolved through TypeFinder; an
			// unresolved name goes to TypeNotFoundException.Publish and the result stays null.
			Type realType = TypeFinder.GetType (dataType);

      if (realType == null)
				TypeNotFoundException.Publish (dataType);
			else
			{
				// Undoes EnvelopeValue's escaping so the converter sees the original text.
				text = text.Replace ("&left;","(");
				text = text.Replace ("&right;",")");
				text = text.Replace ("&quote;","\"");

				TypeConverter converter = TypeDescriptor.GetConverter (realType);
				// The converter of the resolved type rebuilds the value; for example, "18" with
				// System.Int32 gives the integer 18.
				RetVal = converter.ConvertFromString (text);
			}

			return RetVal;
		}
	}
}
