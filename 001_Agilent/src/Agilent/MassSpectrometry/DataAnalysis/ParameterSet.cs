using System;
using System.Collections.Generic;
using System.Globalization;

namespace Agilent.MassSpectrometry.DataAnalysis
{
  /// <summary>
  /// A set of named parameters that a host hands to a parameter control, once as the original
  /// values and once as the values being edited.
  /// </summary>
  public interface IParameterSet
  {
    /// <summary>
    /// The parameter under key, looked up in this set and then in its nested sets; null when
    /// neither holds it.
    /// </summary>
    Parameter this[string key] { get; }

    /// <summary>
    /// Checks every parameter, marks each one valid or not and returns true when all are valid.
    /// </summary>
    bool Validate();

    /// <summary>
    /// Takes the values of source under the same keys; returns true when any value changed.
    /// </summary>
    bool CopyFrom(IParameterSet source);

    /// <summary>
    /// Sets every parameter back to its default; returns true when any value changed.
    /// </summary>
    bool SetToDefault();
  }

  /// <summary>
  /// One named value. Two parameters are equal when their values are.
  /// </summary>
  public class Parameter
  {
    #region Member Variables

    private readonly string m_Key;
    private readonly string m_DisplayName;
    private readonly object m_DefaultValue;
    private object m_Value;
    private bool m_IsValid = true;
    private string m_ErrorMessage;

    #endregion

    #region Constructors

    /// <summary>
    /// The parameter starts with its default value.
    /// </summary>
    public Parameter(string key, string displayName, object defaultValue)
    {
      m_Key = key;
      m_DisplayName = displayName;
      m_DefaultValue = defaultValue;
      m_Value = defaultValue;
    }

    #endregion

    #region Properties

    public string Key
    {
      get { return m_Key; }
    }

    public string DisplayName
    {
      get { return m_DisplayName; }
    }

    public object DefaultValue
    {
      get { return m_DefaultValue; }
    }

    internal object ObjectValue
    {
      get { return m_Value; }
      set { m_Value = value; }
    }

    public string ValueString
    {
      get { return Convert.ToString(m_Value, CultureInfo.InvariantCulture) ?? string.Empty; }
    }

    /// <summary>
    /// Set by the Validate of the parameter's set, with the text that tells what is wrong.
    /// </summary>
    public bool IsValid
    {
      get { return m_IsValid; }
      set { m_IsValid = value; }
    }

    public string ErrorMessage
    {
      get { return m_ErrorMessage; }
      set { m_ErrorMessage = value; }
    }

    #endregion

    #region Equality

    public override bool Equals(object obj)
    {
      Parameter other = obj as Parameter;
      return (null != other) && object.Equals(m_Value, other.m_Value);
    }

    public override int GetHashCode()
    {
      return (null == m_Value) ? 0 : m_Value.GetHashCode();
    }

    #endregion
  }

  /// <summary>
  /// A parameter holding text; null is stored as an empty string.
  /// </summary>
  public class StringParameter : Parameter
  {
    public StringParameter(string key, string displayName, string defaultValue)
      : base(key, displayName, defaultValue ?? string.Empty)
    {
    }

    public string Value
    {
      get { return (string)ObjectValue; }
      set { ObjectValue = value ?? string.Empty; }
    }
  }

  /// <summary>
  /// Holds its parameters in the order they were added, and the sets nested in it. Two sets are
  /// equal when every parameter, nested ones included, has the same value in both.
  /// </summary>
  public abstract class ParameterSet : IParameterSet
  {
    #region Member Variables

    private readonly List<Parameter> m_Parameters = new List<Parameter>();
    private readonly List<ParameterSet> m_NestedSets = new List<ParameterSet>();

    #endregion

    #region Building

    protected T AddParameter<T>(T parameter) where T : Parameter
    {
      m_Parameters.Add(parameter);
      return parameter;
    }

    protected void AddNestedSet(ParameterSet nestedSet)
    {
      m_NestedSets.Add(nestedSet);
    }

    private IEnumerable<Parameter> AllParameters()
    {
      foreach (Parameter parameter in m_Parameters)
      {
        yield return parameter;
      }

      foreach (ParameterSet nestedSet in m_NestedSets)
      {
        foreach (Parameter parameter in nestedSet.AllParameters())
        {
          yield return parameter;
        }
      }
    }

    #endregion

    #region IParameterSet members

    public Parameter this[string key]
    {
      get
      {
        foreach (Parameter parameter in AllParameters())
        {
          if (parameter.Key == key)
          {
            return parameter;
          }
        }

        return null;
      }
    }

    /// <summary>
    /// The parameters of this set are always valid; derived sets check their own. Nested sets
    /// are validated too.
    /// </summary>
    public virtual bool Validate()
    {
      bool isValid = true;
      foreach (ParameterSet nestedSet in m_NestedSets)
      {
        isValid &= nestedSet.Validate();
      }

      return isValid;
    }

    public bool CopyFrom(IParameterSet source)
    {
      bool changed = false;
      foreach (Parameter parameter in AllParameters())
      {
        Parameter sourceParameter = source[parameter.Key];
        if ((null != sourceParameter) && !parameter.Equals(sourceParameter))
        {
          parameter.ObjectValue = sourceParameter.ObjectValue;
          changed = true;
        }
      }

      return changed;
    }

    public bool SetToDefault()
    {
      bool changed = false;
      foreach (Parameter parameter in AllParameters())
      {
        if (!object.Equals(parameter.ObjectValue, parameter.DefaultValue))
        {
          parameter.ObjectValue = parameter.DefaultValue;
          changed = true;
        }
      }

      return changed;
    }

    #endregion

    #region Equality

    public override bool Equals(object obj)
    {
      ParameterSet other = obj as ParameterSet;
      if ((null == other) || (other.GetType() != GetType()))
      {
        return false;
      }

      foreach (Parameter parameter in AllParameters())
      {
        if (!parameter.Equals(other[parameter.Key]))
        {
          return false;
        }
      }

      return true;
    }

    public override int GetHashCode()
    {
      return GetType().GetHashCode();
    }

    #endregion
  }
}
