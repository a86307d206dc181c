/*
 * Reads one command description from the child elements of an XML node into read-only fields.
 * Optional elements fall back to defaults, and the numeric fields in Select and ModBus are parsed
 * as hexadecimal.
 */
using System;
using System.Xml;
using System.Text;

namespace ModbusMonitor
  {
  public class MbCmdParam
    {
    int _id;
    public int Id { get { return _id; } }

    string _name;
    public string Name { get { return _name; } }
    
    string _description;
    public string Description { get { return _description; } }

    ushort _select;
    public ushort Select { get { return _select; } }

    ushort _index;
    public ushort Index { get { return _index; } }

    ushort _count;
    public ushort Count { get { return _count; } }

    string _access;
    public string Access { get { return _access; } }

    Int32 _dataPattern;
    public Int32 DataPattern { get { return _dataPattern; } }

    string _type;
    public string Type { get { return _type; } }

    string _toolTip;
    public string ToolTip { get { return _toolTip; } }

    public MbCmdParam(XmlNode btParams)
      {
      // A missing ID becomes -1, which FunctionButtonPanel.Add treats as having no button slot.
      XmlNode temp = btParams["ID"];
      if (temp == null)
        _id = -1;
      else
        _id = int.Parse(temp.InnerText);

      // Name has no fallback, so the element must be present.
      _name = btParams["Name"].InnerText;

      temp = btParams["Description"];
      if (temp == null)
        _description = "";
      else
        _description = temp.InnerText;

      temp = btParams["Select"];
      if (temp == null)
        _select = 0xffff;
      else
        {
        // Only the first comma-separated field is used, so "1F,3" gives 0x1F; a missing Select
        // yields 0xffff.
        string[] split = temp.InnerText.Split(',');
        _select = ushort.Parse(split[0], System.Globalization.NumberStyles.HexNumber);
        }

      _index = 0;
      _count = 0;
      _access = "";
      _dataPattern = 0;
      temp = btParams["ModBus"];
      if (temp != null)
        {
        // The fields are index, count, access and data pattern, and all but access are hex.
        // "1A,2,RW" gives index 26, count 2, access "RW" and pattern 0. Text that is not hex makes
        // Parse throw.
        string[] fields = temp.InnerText.Split(',');
        if (fields.Length >= 1) _index = UInt16.Parse(fields[0], System.Globalization.NumberStyles.HexNumber);
        if (fields.Length >= 2) _count = UInt16.Parse(fields[1], System.Globalization.NumberStyles.HexNumber);
        if (fields.Length >= 3) _access = fields[2];
        if (fields.Length >= 4) _dataPattern = int.Parse(fields[3], System.Globalization.NumberStyles.HexNumber);
        }

      temp = btParams["Type"];
      if (temp != null)
        _type = btParams["Type"].InnerText;
      else
        _type = "";

      temp = btParams["ToolTip"];
      if (temp != null)
        {
        _toolTip = temp.InnerText;
        if (_toolTip != null)
          {
          StringBuilder sb = new StringBuilder();
          // Each backslash becomes a line break, so "Start\Stop" shows as two lines in the
          // tooltip.
          foreach (char c in btParams["ToolTip"].InnerText)
            {
            if (c == '\\')
              sb.Append('\n');
            else
              sb.Append(c);
            }
          _toolTip = sb.ToString();
          }
        else
          _toolTip = "";
        }
      else
        _toolTip = "";
      }

    /// <summary>
    /// Id 3, name Run, index 0x1A and count 2 give "[03]:Run,001A,2".
    /// </summary>
    public override string ToString()
      {
      StringBuilder sb = new StringBuilder("[" +_id.ToString("D2") + "]:");
      sb.Append(_name);
      sb.Append(',');
      sb.Append(_index.ToString("X4"));
      sb.Append(',');
      sb.Append(_count.ToString("X"));
      return sb.ToString();
      }
    }
  }
