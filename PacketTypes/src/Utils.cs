/*
 * Run-length encodes a byte map into letters and counts, and decodes it back. Each run becomes one
 * letter followed by the run length when that length is above 1. Values below 128 become 'A' plus
 * the value, and values from 128 become the lowercase of 'A' plus the value minus 128, so 129 is
 * 'b'. Decoding starts a new run at each character at or above 'A', since digits sort below it. It
 * requires exactly mapSize squared cells.
 */
using System;
using System.Collections.Generic;

namespace PacketTypes
{
  public static class Utils
  {
    public static string EncodeMap(byte[] data)
    {
      string s = "";
      // At least one byte is required. The bytes {0,0,0,129} encode as "A3b".
      int cur = data[0];
      int len = 1;
      for (int i = 1; i < data.Length; i++)
      {
        if (cur == data[i])
        {
          len++;
        }
        else
        {
          s = s + EncodeLine(cur, len);
          cur = data[i];
          len = 1;
        }
      }
      s = s + EncodeLine(cur, len);
      return s;
    }

    private static string EncodeLine(int cur, int len)
    {
      char ch;
      if (cur >= 128)
      {
        ch = (char) (((cur - 128) + 65));
        ch = char.ToLower(ch);
      }
      else
      {
        ch = (char)(cur + 65);
      }

      if (len > 1)
      {
        return ch + len.ToString();
      }
      return ch + "";
    }

    public static byte[] DecodeMap(string data, int mapSize)
    {
      long expected = (long)mapSize * mapSize;
      // Negative sizes, and side lengths whose square exceeds int.MaxValue, are rejected before
      // any list is allocated.
      if (mapSize < 0 || expected > int.MaxValue)
      {
        throw new Exception("Invalid Map");
      }
      int size = (int)expected;
      List<byte> res = new List<byte>(Math.Min(size, data.Length));
      char cur = data[0];
      string len = "";
      for (int i = 1; i < data.Length; i++)
      {
        if (data[i]>='A')
        {
          DecodeLine(cur, len, res, size);
          cur = data[i];
          len = "";
        }
        else
        {
          len = len + data[i];
        }
      }
      DecodeLine(cur, len, res, size);
      if (res.Count!= size)
      {
        throw new Exception("Invalid Map");
      }
      return res.ToArray();
    }

    private static void DecodeLine(char cur, string len, List<byte> res, int size)
    {
      // Each run is checked against the cells still free before it is added. Decoding "A3b" with
      // mapSize 2 adds three 0s and then one 129, filling all 4 cells.
      int lenNum = (len.Length > 0) ? int.Parse(len) : 1;
      if (lenNum > size - res.Count)
      {
        throw new Exception("Invalid Map");
      }
      DecodeLine(cur, len, res);
    }

    private static void DecodeLine(char cur, string len, List<byte> res)
    {
      int lenNum = (len.Length > 0) ? int.Parse(len) : 1;
      for (int i = 0; i < lenNum; i++)
      {
        if (cur>='a')
        {
          res.Add(((byte)((cur - 97) + 128)));
        }
        else
        {
          res.Add(((byte)(cur -65)));
        }
      }
    }


  }
}
