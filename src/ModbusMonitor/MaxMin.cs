/*
 * Tracks the smallest and largest of a stream of values and how many were added.
 */
using System.Text;

namespace ModbusMonitor
  {
  public class MaxMin
    {
    int counter;
    public int Count
      {
      get
        {
        return counter;
        }
      }

    double _max;
    public double Max
      {
      get
        {
        return _max;
        }
      }

    double _min;
    public double Min
      {
      get
        {
        return _min;
        }
      }

    public void Add(double Value)
      {
      // The first value sets both bounds, so the zeros set by the constructor never count as data.
      if (counter == 0)
        _max = _min = Value;
      else
        {
        if (Value > _max) _max = Value;
        if (Value < _min) _min = Value;
        }
      counter++;
      }

    public MaxMin()
      {
      counter = 0;
      _max = _min = 0;
      }

    /// <summary>
    /// Produces "min,max,count": after adding 4, 9 and 2 it gives "2,9,3", and with nothing added
    /// it gives "0,0,0".
    /// </summary>
    public override string ToString()
      {
      StringBuilder sb = new StringBuilder();
      sb.Append(_min.ToString());
      sb.Append(',');
      sb.Append(_max.ToString());
      sb.Append(',');
      sb.Append(counter.ToString());
      return sb.ToString();
      }
    }
  }
