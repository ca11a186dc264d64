/*
 * Turns command-line arguments into a static table of names and values. An argument of at least
 * two characters that starts with '-' names a parameter, and the next argument that is not a name
 * becomes its value. Names go through AliasDic both in Parse and in lookups, so aliases must be
 * set before Parse.
 */
using System;
using System.Collections.Generic;

namespace LorsaRex
{
  public class ParameterParser
  {
    private static Dictionary<string, string> _paramDic = new Dictionary<string, string>();
    private static Dictionary<string, string> _aliasDic = new Dictionary<string, string>();                
    
    public static Dictionary<string, string> AliasDic
    {
      get { return _aliasDic; }
      set { _aliasDic = value; }
    }

    public static void Parse(string[] args)
    {
      _paramDic.Clear();

      string paramName = null;

      foreach (var arg in args)
      {
        if (arg.Length >= 2 && arg.StartsWith("-"))
        {
          paramName = arg.Substring(1);

          if (_aliasDic.ContainsKey(paramName))
            paramName = _aliasDic[paramName];

          // A name with no value stays null. FlagEnabled then reports it, but GetParam returns
          // default. A repeated name overwrites the earlier entry.
          _paramDic[paramName] = null;                    
        }
        else
        {
          // A value with no pending name is dropped, for example the second of two values in a
          // row.
          if (paramName != null)
          {
            _paramDic[paramName] = arg;                        
            paramName = null;
          }
        }
      }
    }

    public static T GetParam<T>(string paramName)
    {
      if (_aliasDic.ContainsKey(paramName))
        paramName = _aliasDic[paramName];
      
      if (!_paramDic.ContainsKey(paramName) || _paramDic[paramName] == null)
        return default(T);

      try
      {
        // Example: {"-p","COM3"} gives GetParam<string>("p") == "COM3". If Convert.ChangeType
        // cannot turn the text into T, the result is default(T).
        return (T)Convert.ChangeType(_paramDic[paramName], typeof(T));
      }
      catch
      {        
        return default(T);
      }
    }

    public static bool FlagEnabled(string paramName)
    {
      if (_aliasDic.ContainsKey(paramName))
        paramName = _aliasDic[paramName];

      return _paramDic.ContainsKey(paramName);       
    }
   
  }
}
