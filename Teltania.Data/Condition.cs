using System;
using System.Reflection;
using System.ComponentModel;
using Teltania.Exceptions;

namespace Teltania.Data
{
  /// <summary>
  /// A component for filtering data. This is a base class
  /// and can hold a <see cref="NestedCondition"/>,
  /// a <see cref="SingleCondition"/> or a <see cref="NotCondition"/>.
  /// You can create multiple condition by using static methods
  /// of the class including <see cref="Equal(string,IComparable)"/>,
  /// <see cref="NotEqual(string,IComparable)"/>,
  /// <see cref="GreaterOrEqual(string,IComparable)"/>,
  /// <see cref="Greater(string,IComparable)"/>,
  /// <see cref="LessOrEqual(string,IComparable)"/>,
  /// <see cref="Less(string,IComparable)"/>, <see cref="Not"/>,
  /// <see cref="Unique(string)"/> and <see cref="NotEmpty(string)"/>.
  /// Each can throw its error message if needed by overload these functions.
  /// <br/>
  /// For example : <code>Condition.Equal("Name","Anna") & Condition.Greater("Age",17)</code>
  /// will combine two <see cref="SingleCondition"/> of <c>Name Equals "Anna"</c> and <c>Age Greater then 17</c>.
  /// The <code>&</code> will make a <see cref="NestedCondition"/> by using the left hand side
  /// and the right hand side. There is also another operator is <code>|</code>. This leads to equation
  /// of "OR" instead of "AND". <br/>
  /// For example : <code>Condition.Equal("Name","Anna") | Condition.Greater("Age",17)</code>
  /// gives <c>(Name = "Anna") OR (Age > 17)</c>
  /// <br/>
  ///
  /// A <see cref="Condition"/> can also use to filter a single object.
  /// To do this you can use the <see cref="Match(object,Condition)"/> method.
  /// There are also four overloads of it using <see cref="ConditionCollection"/> or <see cref="Type"/>
  /// for particulate needs.
  /// </summary>
  [Serializable]
  [TypeConverter(typeof(ConditionConverter))]
  public abstract class Condition
  {
    #region Static Compare
    private static object SyncLock = new object();
    private static Condition mEmpty;

    /// <summary>
    /// Create a new <see cref="SingleCondition"/> which check if the field is equal to the value.
    /// For example : <code>Condition.Equal("Age",18)</code> will return
    /// all data with the <c>Age</c> equal <c>18</c>.
    /// </summary>
    /// <param name="fieldName">Field to compare</param>
    /// <param name="value">Value to compare</param>
    /// <returns>A new instance of type <see cref="SingleCondition"/></returns>
    public static SingleCondition Equal(string fieldName, IComparable value)
    {
      return new SingleCondition(fieldName, value, ComparisionType.Equal);
    }

    /// <summary>
    /// A constructor that specific your filter will check <b>fieldName</b> [equal] to <b>value</b>.
    /// </summary>
    /// <param name="fieldName">Field to compare</param>
    /// <param name="value">Value to compare</param>
    /// <param name="errorMessage"></param>
    /// <returns>A new instance of type <see cref="SingleCondition"/></returns>
    /// <remarks>
    /// You can throw your error message to show to user.
    /// Please access for detail of <see cref="SingleCondition.ErrorMessage"/>.
    /// </remarks>
    public static SingleCondition Equal(string fieldName, IComparable value, string errorMessage)
    {
      return new SingleCondition(fieldName, value, ComparisionType.Equal, errorMessage);
    }

    public static SingleCondition NotEqual(string fieldName, IComparable value)
    {
      return new SingleCondition(fieldName, value, ComparisionType.NotEqual);
    }

    public static SingleCondition NotEqual(string fieldName, IComparable value, string errorMessage)
    {
      return new SingleCondition(fieldName, value, ComparisionType.NotEqual, errorMessage);
    }

    public static SingleCondition Greater(string fieldName, IComparable value)
    {
      return new SingleCondition(fieldName, value, ComparisionType.Greater);
    }

    public static SingleCondition Greater(string fieldName, IComparable value, string errorMessage)
    {
      return new SingleCondition(fieldName, value, ComparisionType.Greater, errorMessage);
    }

    public static SingleCondition GreaterOrEqual(string fieldName, IComparable value)
    {
      return new SingleCondition(fieldName, value, ComparisionType.GreaterOrEqual);
    }

    public static SingleCondition GreaterOrEqual(string fieldName, IComparable value, string errorMessage)
    {
      return new SingleCondition(fieldName, value, ComparisionType.GreaterOrEqual, errorMessage);
    }

    public static SingleCondition Less(string fieldName, IComparable value)
    {
      return new SingleCondition(fieldName, value, ComparisionType.Less);
    }

    public static SingleCondition Less(string fieldName, IComparable value, string errorMessage)
    {
      return new SingleCondition(fieldName, value, ComparisionType.Less, errorMessage);
    }

    public static SingleCondition LessOrEqual(string fieldName, IComparable value)
    {
      return new SingleCondition(fieldName, value, ComparisionType.LessOrEqual);
    }

    public static SingleCondition LessOrEqual(string fieldName, IComparable value, string errorMessage)
    {
      return new SingleCondition(fieldName, value, ComparisionType.LessOrEqual, errorMessage);
    }

    public static NotCondition Not(Condition inner)
    {
      return new NotCondition(inner);
    }

    public static SingleCondition Unique(string fieldName)
    {
      return new SingleCondition(fieldName, null, ComparisionType.Unique);
    }

    public static SingleCondition Unique(string fieldName, string errorMessage)
    {
      return new SingleCondition(fieldName, null, ComparisionType.Unique, errorMessage);
    }

    public static SingleCondition NotEmpty(string fieldName)
    {
      return new SingleCondition(fieldName, null, ComparisionType.NotEmpty);
    }

    public static SingleCondition NotEmpty(string fieldName, string errorMessage)
    {
      return new SingleCondition(fieldName, null, ComparisionType.NotEmpty, errorMessage);
    }

    public static Condition Empty
    {
      get 
      {
        // The null check runs outside the lock, so two threads can each build an EmptyCondition;
        // the last write wins and both are equivalent.
        if (mEmpty == null)
        {
          Condition value = new EmptyCondition();
          lock (SyncLock)
          {
            mEmpty = value;
          }
        }

        return mEmpty;
      }
    }
        
    #endregion

    /// <summary>
    /// Dispatches to the subclass override; a NotCondition or EmptyCondition is never equal to
    /// anything, not even itself.
    /// </summary>
    public override bool Equals(object obj)
    {
      bool bRet = false;

      if (obj != null)
      {
        if (this is SingleCondition)
        {
          bRet = ((SingleCondition)this).Equals(obj);
        }
        else if (this is NestedCondition)
        {
          bRet = ((NestedCondition)this).Equals(obj);
        }
      }

      return bRet; 
    }

    /// <summary>
    /// Hashing is by reference while Equals compares contents, so equal conditions can land in
    /// different hash buckets.
    /// </summary>
    public override int GetHashCode()
    {
      return base.GetHashCode ();
    }

    /// <summary>
    /// Static method to match a single object to a condition.
    /// </summary>
    /// <param name="data">Data to test.</param>
    /// <param name="condition">Condition to test.</param>
    /// <returns>
    /// Returns the result of the test. True if they match,
    /// otherwise false.
    /// </returns>
    public static bool Match(object data, Condition condition)
    {
      // Throws when data is null, because the type is taken from the object itself.
      return IsMatch(data.GetType(), data, condition, null);
    }

    /// <summary>
    /// Static and extended method to match a single object to a condition
    /// and there is also send back a list of error conditions.
    /// </summary>
    /// <param name="data">Data to test.</param>
    /// <param name="condition">Condition to test.</param>
    /// <param name="errors">
    /// Returns an empty list of conditions, this method catch all errors
    /// even if it returns false.
    /// </param>
    /// <returns>
    /// Returns the result of the test. True if they match,
    /// otherwise false.
    /// </returns>
    public static bool Match(object data, Condition condition, ConditionCollection errors)
    {
      return IsMatch(data.GetType(), data, condition, errors);
    }

    /// <summary>
    /// Static and extended method to match a single object to a condition
    /// by specifying the type of it.
    /// </summary>
    /// <param name="DataType">Type to test.</param>
    /// <param name="data">Data to test.</param>
    /// <param name="condition">Condition to test.</param>
    /// <returns>
    /// Returns the result of the test. True if they match,
    /// otherwise false.
    /// </returns>   
    public static bool Match(Type DataType, object data, Condition condition)
    {
      return IsMatch(DataType, data, condition, null);
    }

    /// <summary>
    /// Static and extended method to match a single object to a condition
    /// by specifying the type of it and also a return list of errors.
    /// </summary>
    /// <param name="DataType">Type to test.</param>
    /// <param name="data">Data to test.</param>
    /// <param name="condition">Condition to test.</param>
    /// <param name="errors">
    /// Returns an empty list of conditions, this method catch all errors
    /// even if it returns false.
    /// </param>
    /// <returns>
    /// Returns the result of the test. True if they match,
    /// otherwise false.
    /// </returns>
    public static bool Match(Type DataType, object data, Condition condition, ConditionCollection errors)
    {
      return IsMatch(DataType, data, condition, errors);
    }

    //
    // Local Match Function
    //----------------------
    private static bool IsMatch(Type dataType, object data, Condition condition, ConditionCollection errors)
    {
      bool bRet = false;
      // A failing inner condition under Not is still recorded in errors even though Not turns it
      // into a match.
      if (condition is NotCondition)
      {
        NotCondition not = (NotCondition)condition;
        bRet = !IsMatch(dataType, data, not.Inner, errors);
      }
      else if (condition is NestedCondition)
      {
        NestedCondition nested = (NestedCondition)condition;
        // And and Or short-circuit, so failures on the right side are collected only when the left
        // side does not already decide the result.
        if (nested.Combination == CombinationType.And)
          bRet = IsMatch(dataType, data, nested.Left, errors) && IsMatch(dataType, data, nested.Right, errors);
        else
          bRet = IsMatch(dataType, data, nested.Left, errors) || IsMatch(dataType, data, nested.Right, errors);
      }
      else if (condition is EmptyCondition)
      {
        // The empty condition matches everything.
        bRet = true;
      }
      else
      {
        // A null condition reaches this cast and fails here, because it is neither Not, Nested
        // nor Empty.
        SingleCondition single = (SingleCondition)condition;
        // Looks up the first public or non-public instance member with this name; a missing
        // member, or one that is neither field nor property, counts as a failed match.
        MemberInfo[] MI = dataType.GetMember(single.Field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (MI != null && MI.Length > 0)
        {
          object value = null;
          if (MI[0] is FieldInfo)
            value = ((FieldInfo)MI[0]).GetValue(data);
          else if (MI[0] is PropertyInfo)
            value = ((PropertyInfo)MI[0]).GetValue(data,null);
          
          // A null member value never matches, even for NotEqual.
          if (value != null)
          {
            // A member value that does not implement IComparable throws here, outside the try.
            IComparable temp = (IComparable)value;
            // A CompareTo that throws, for example on mismatched types such as int against long,
            // is swallowed and counts as a failed match.
            try
            {
              // Unique has no case, so it always fails and is always reported in errors.
              switch (single.Operation)
              {
              case ComparisionType.Equal:
                bRet = (temp.CompareTo(single.Value) == 0);
                break;
              case ComparisionType.Greater:
                bRet = (temp.CompareTo(single.Value) > 0);
                break;
              case ComparisionType.GreaterOrEqual:
                bRet = (temp.CompareTo(single.Value) >= 0);
                break;
              case ComparisionType.Less:
                bRet = (temp.CompareTo(single.Value) < 0);
                break;
              case ComparisionType.LessOrEqual:
                bRet = (temp.CompareTo(single.Value) <= 0);
                break;
              case ComparisionType.NotEqual:
                bRet = (temp.CompareTo(single.Value) != 0);
                break;
              case ComparisionType.NotEmpty:
                bRet = !Nulls.IsNullOrEmpty(value);
                break;
              }
            }
            catch {}
          }
        }

        if (!bRet && errors != null)
        {
          errors.Add(condition);
        }
      }

      return bRet;
    }
    
    #region Operators
    /// <summary>
    /// A null operand returns the other one unchanged, so a filter can be built up starting from a
    /// null variable.
    /// </summary>
    public static Condition operator & (Condition c1,Condition c2)
    {
      if (c1 == null)
        return c2;

      if (c2 == null)
        return c1;

      return new NestedCondition(c1,c2,CombinationType.And);
    }

    public static Condition operator | (Condition c1,Condition c2)
    {
      if (c1 == null)
        return c2;

      if (c2 == null)
        return c1;

      return new NestedCondition(c1,c2,CombinationType.Or);
    }

    /// <summary>
    /// Unlike the &amp; and | operators, a null operand is wrapped as it stands.
    /// </summary>
    public static Condition operator ! (Condition c1)
    {
      return new NotCondition(c1);
    }
    #endregion

    
  }

  [Serializable]
  public class SingleCondition : Condition
  {
    private string mField = "";
    private ComparisionType mOperation;
    private IComparable mValue;
    private string mErrorMessage = "";

    #region Property
    /// <summary>
    /// Data field to check.
    /// </summary>
    [Savable]
    public string Field
    {
      get { return mField; }
      set { mField = value; }
    }

    [Savable]
    public ComparisionType Operation
    {
      get { return mOperation; }
      set { mOperation = value; }
    }

    /// <summary>
    /// Compare value of the database.
    /// </summary>
    /// <remarks>
    /// Please noted that if you compare objects
    /// by default the <see cref="IComparable.CompareTo"/>
    /// is overrided for the purpose. For example
    /// a <see cref="Text"/> will compare the string value.
    /// for other object type please have a look
    /// the the data object <see cref="IComparable.CompareTo"/>
    /// method.
    /// </remarks>
    [Savable]
    public IComparable Value
    {
      set { mValue = value; }
      get { return mValue; }
    }

    public string ErrorMessage
    {
      get { return mErrorMessage; }
      set { mErrorMessage = value; ; }
    }
    #endregion

    public SingleCondition (string fieldName,IComparable CompareValue)
    {
      mField = fieldName;
      mValue = CompareValue;
      mOperation = ComparisionType.Equal;
    }

    public SingleCondition (string fieldName,IComparable CompareValue, ComparisionType Operation)
    {
      mField = fieldName;
      mValue = CompareValue;
      mOperation = Operation;
    }

    public SingleCondition (string fieldName,IComparable CompareValue, ComparisionType Operation,string errorMessage)
    {
      mField = fieldName;
      mValue = CompareValue;
      mOperation = Operation;
      mErrorMessage = errorMessage;
    }

    public SingleCondition()
    {}

    #region Operators

    /// <summary>
    /// Typed overloads keep expressions between Single and Nested conditions unambiguous; each
    /// follows the same null rule as the base operator.
    /// </summary>
    public static Condition operator & (SingleCondition c1,SingleCondition c2)
    {
      if (c1 == null)
        return c2;

      if (c2 == null)
        return c1;

      return new NestedCondition(c1,c2,CombinationType.And);
    }

    public static Condition operator & (NestedCondition c1,SingleCondition c2)
    {
      if (c1 == null)
        return c2;

      if (c2 == null)
        return c1;

      return new NestedCondition(c1,c2,CombinationType.And);
    }

    public static Condition operator & (SingleCondition c1,NestedCondition c2)
    {
      if (c1 == null)
        return c2;

      if (c2 == null)
        return c1;

      return new NestedCondition(c1,c2,CombinationType.And);
    }

    public static Condition operator | (SingleCondition c1,SingleCondition c2)
    {
      if (c1 == null)
        return c2;

      if (c2 == null)
        return c1;

      return new NestedCondition(c1,c2,CombinationType.Or);
    }

    public static Condition operator | (NestedCondition c1,SingleCondition c2)
    {
      if (c1 == null)
        return c2;

      if (c2 == null)
        return c1;

      return new NestedCondition(c1,c2,CombinationType.Or);
    }

    public static Condition operator | (SingleCondition c1,NestedCondition c2)
    {
      if (c1 == null)
        return c2;

      if (c2 == null)
        return c1;

      return new NestedCondition(c1,c2,CombinationType.Or);
    }
    #endregion

    /// <summary>
    /// When obj has no value, the two Values are not compared, so a Unique or NotEmpty condition
    /// equals one with the same field and operation whatever this instance's Value is.
    /// </summary>
    public override bool Equals(object obj)
    {
      bool bRet = false;

      if (obj is SingleCondition)
      {
        SingleCondition sc = (SingleCondition)obj;

        if (sc.mValue == null)
          bRet = sc.mField.Equals(this.mField) && sc.mOperation.Equals(this.mOperation);
        else
          bRet = sc.mField.Equals(this.mField) && sc.mOperation.Equals(this.mOperation) && sc.mValue.Equals(this.mValue);
      }

      return bRet;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode ();
    }

    /// <summary>
    /// Readable text for display only; the converter writes a separate form that can be parsed
    /// back. Comparison cases throw when Value is null.
    /// </summary>
    public override string ToString()
    {
      string RetVal = "";
      switch (mOperation)
      {
        case ComparisionType.Equal :
          RetVal = "(" + mField + " = " + mValue.ToString() + ")";
          break;
        case ComparisionType.Greater:
          RetVal = "(" + mField + " > " + mValue.ToString() + ")";
          break;
        case ComparisionType.GreaterOrEqual:
          RetVal = "(" + mField + " >= " + mValue.ToString() + ")";
          break;
        case ComparisionType.Less:
          RetVal = "(" + mField + " < " + mValue.ToString() + ")";
          break;
        case ComparisionType.LessOrEqual:
          RetVal = "(" + mField + " <= " + mValue.ToString() + ")";
          break;
        case ComparisionType.NotEqual :
          RetVal = "(" + mField + " <> " + mValue.ToString() + ")";
          break;
        case ComparisionType.NotEmpty:
          RetVal = "(" + mField + " is not empty)";
          break;
        case ComparisionType.Unique:
          RetVal = "(" + mField + " is unique)";
          break;
      }

      return RetVal;
    }
  }

  [Serializable]
  public class NestedCondition : Condition
  {
    private Condition mLeft;
    private Condition mRight;
    private CombinationType mCombination;

    #region Properties
    /// <summary>
    /// Condition to work .
    /// </summary>
    public Condition Left
    {
      get { return mLeft; }
      set { mLeft = value; }
    }

    /// <summary>
    /// Condition to combine to <see cref="Left"/>
    /// </summary>
    public Condition Right
    {
      get { return mRight; }
      set { mRight = value; }
    }

    /// <summary>
    /// Combination type of <see cref="Left"/> and <see cref="Right"/>.
    /// </summary>
    public CombinationType Combination
    {
      get { return mCombination; }
      set { mCombination = value; }
    }
    #endregion

    public NestedCondition(Condition LeftCondition,Condition RightCondition)
    {
      mLeft = LeftCondition;
      mRight = RightCondition;
    }

    public NestedCondition(Condition LeftCondition,Condition RightCondition,CombinationType Combination)
    {
      mLeft = LeftCondition;
      mRight = RightCondition;
      mCombination = Combination;
    }

    #region Operators
    /// <summary>
    /// Both operands are typed NestedCondition, so a null operand returns the other one still as a
    /// NestedCondition.
    /// </summary>
    public static NestedCondition operator &(NestedCondition c1,NestedCondition c2)
    {
      if (c1 == null)
        return c2;

      if (c2 == null)
        return c1;

      return new NestedCondition(c1,c2,CombinationType.And);
    }

    public static NestedCondition operator |(NestedCondition c1,NestedCondition c2)
    {
      if (c1 == null)
        return c2;

      if (c2 == null)
        return c1;

      return new NestedCondition(c1,c2,CombinationType.Or);
    }
    #endregion
    /// <summary>
    /// The cast to object avoids calling this operator again and recursing without end.
    /// </summary>
    public static bool operator == (NestedCondition c1,NestedCondition c2)
    {
      if ((object)c1 == null)
        return (object)c2 == null;

      return c1.Equals(c2);
    }

    public static bool operator != (NestedCondition c1,NestedCondition c2)
    {
      return !(c1 == c2);
    }

    public override bool Equals(object obj)
    {
      bool bRet = false;

      if (obj is NestedCondition)
      {
        NestedCondition nc = (NestedCondition)obj;
        // Throws when either side has a null Left or Right.
        bRet = (nc.mLeft.Equals(this.mLeft) && nc.mRight.Equals(this.mRight) && nc.mCombination == this.mCombination);
      }

      return bRet;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode ();
    }

    public override string ToString()
    {
      if (mCombination == CombinationType.And)
        return " (" + mLeft.ToString() + " AND " + mRight.ToString() + ") ";

      return " (" + mLeft.ToString() + " OR " + mRight.ToString() + ") ";
    }
  }

  /// <summary>
  /// Has no Equals or ToString override, and the converter rejects it, so a Not cannot be turned
  /// into text.
  /// </summary>
  [Serializable]
  public class NotCondition : Condition
  {
    private Condition mInner;

    public Condition Inner
    {
      get { return mInner; }
      set { mInner = value; }
    }

    public NotCondition()
    {}

    public NotCondition(Condition inner)
    {
      mInner = inner;
    }
  }

  /// <summary>
  /// Matches everything in IsMatch.
  /// </summary>
  internal class EmptyCondition : Condition
  {
    internal EmptyCondition()
    {}
  }  
}
