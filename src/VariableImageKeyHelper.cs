/*
 * Maps a variable and a position within it to a string image key, choosing the key by the
 * variable's type, by whether it is an array, and by the position. GetImageKey looks up a per-type
 * function in ImageKeysDictionary and passes it the array flag and the position. Those functions
 * either return a fixed key or pick between a plain and an array table and index it by position.
 * All lookup tables are static and read-only once built, so lookups share no mutable state.
 */
using System;
using System.Collections.Generic;
using MELSALIO.FXM.VariableEditor.DataModel;

namespace MELSALIO.FXM.VariableEditor.UI
{
   public class VariableImageKeyHelper
   {
      /// <summary>
      /// Entries hold method delegates rather than calling them, so these functions can refer to
      /// the tables declared below: the tables are read only when GetImageKey runs. A type with no
      /// entry here makes the lookup throw KeyNotFoundException.
      /// </summary>
      private static readonly Dictionary<VarTypes, Func<bool, uint, string>> ImageKeysDictionary = new Dictionary<VarTypes, Func<bool, uint, string>>
      {
         { VarTypes.Byte , GetByteImageKey},
         { VarTypes.String , GetStringImageKey},
         { VarTypes.Int , GetIntImageKey},
         { VarTypes.Uint , GetUintImageKey},
         { VarTypes.Dint , GetDintImageKey},
         { VarTypes.Udint , GetUdintImageKey},
         { VarTypes.Real , GetRealImageKey},
         { VarTypes.Time , GetTimeImageKey},
         { VarTypes.Free , GetFreeImageKey},
      };

      /// <summary>
      /// Word-sized types have keys only for positions 0 and 1, giving a top and a bottom key. Any
      /// other position throws KeyNotFoundException in the caller.
      /// </summary>
      private static readonly Dictionary<uint, string> IntImageKeys = new Dictionary<uint, string>
      {
         { 0, "wordTop" },
         { 1, "wordBottom" },
      };

      private static readonly Dictionary<uint, string> IntArrayImageKeys = new Dictionary<uint, string>
      {
         { 0, "wordArrayTop" },
         { 1, "wordArrayBottom" },
      };

      private static readonly Dictionary<uint, string> UintImageKeys = new Dictionary<uint, string>
      {
         { 0, "wordTop" },
         { 1, "wordBottom" },
      };

      private static readonly Dictionary<uint, string> UintArrayImageKeys = new Dictionary<uint, string>
      {
         { 0, "wordArrayTop" },
         { 1, "wordArrayBottom" },
      };

      /// <summary>
      /// Four-position tables give a top key at 0, the same inner key at 1 and 2, and a bottom key
      /// at 3. Positions above 3 throw KeyNotFoundException.
      /// </summary>
      private static readonly Dictionary<uint, string> DintImageKeys = new Dictionary<uint, string>
      {
         { 0, "dwordTop" },
         { 1, "dwordInner" },
         { 2, "dwordInner" },
         { 3, "dwordBottom" }
      };

      private static readonly Dictionary<uint, string> DintArrayImageKeys = new Dictionary<uint, string>
      {
         { 0, "dwordArrayTop" },
         { 1, "dwordArrayInner" },
         { 2, "dwordArrayInner" },
         { 3, "dwordArrayBottom" }
      };

      private static readonly Dictionary<uint, string> UdintImageKeys = new Dictionary<uint, string>
      {
         { 0, "dwordTop" },
         { 1, "dwordInner" },
         { 2, "dwordInner" },
         { 3, "dwordBottom" }
      };

      private static readonly Dictionary<uint, string> UdintArrayImageKeys = new Dictionary<uint, string>
      {
         { 0, "dwordArrayTop" },
         { 1, "dwordArrayInner" },
         { 2, "dwordArrayInner" },
         { 3, "dwordArrayBottom" }
      };

      private static readonly Dictionary<uint, string> RealImageKeys = new Dictionary<uint, string>
      {
         { 0, "floatTop" },
         { 1, "floatInner" },
         { 2, "floatInner" },
         { 3, "floatBottom" }
      };

      private static readonly Dictionary<uint, string> RealArrayImageKeys = new Dictionary<uint, string>
      {
         { 0, "floatArrayTop" },
         { 1, "floatArrayInner" },
         { 2, "floatArrayInner" },
         { 3, "floatArrayBottom" }
      };

      private static readonly Dictionary<uint, string> TimeImageKeys = new Dictionary<uint, string>
      {
         { 0, "floatTop" },
         { 1, "floatInner" },
         { 2, "floatInner" },
         { 3, "floatBottom" }
      };

      private static readonly Dictionary<uint, string> TimeArrayImageKeys = new Dictionary<uint, string>
      {
         { 0, "floatArrayTop" },
         { 1, "floatArrayInner" },
         { 2, "floatArrayInner" },
         { 3, "floatArrayBottom" }
      };


      /// <summary>
      /// Worked example: a Dint variable with ArrayCount 5 and position 2 selects GetDintImageKey
      /// with isArray true, which returns DintArrayImageKeys[2], "dwordArrayInner". The same
      /// variable with ArrayCount 0 and position 3 returns "dwordBottom".
      /// </summary>
      public static string GetImageKey(VariableInfo variableInfo, uint position)
      {
         // Any nonzero ArrayCount counts as an array. Zero selects the non-array key.
         var isArray = variableInfo.ArrayCount != 0;
         // The indexer throws KeyNotFoundException if the type has no entry, so callers must pass
         // only types listed above.
         return ImageKeysDictionary[variableInfo.Type](isArray, position);
      }

      /// <summary>
      /// Byte and String keys ignore position, so every position of such a variable gets the same
      /// key.
      /// </summary>
      private static string GetByteImageKey(bool isArray, uint position)
      {
         return isArray ? "byteArray" : "byte";
      }

      private static string GetStringImageKey(bool isArray, uint position)
      {
         return isArray ? "stringArray" : "string";
      }

      private static string GetIntImageKey(bool isArray, uint position)
      {
         // Int and Uint use identical tables, so both types return the same keys for positions 0
         // and 1.
         var imageDictionary = isArray ? IntArrayImageKeys : IntImageKeys;
         return imageDictionary[position];
      }

      private static string GetUintImageKey(bool isArray, uint position)
      {
         var imageDictionary = isArray ? UintArrayImageKeys : UintImageKeys;
         return imageDictionary[position];
      }

      private static string GetDintImageKey(bool isArray, uint position)
      {
         var imageDictionary = isArray ? DintArrayImageKeys : DintImageKeys;
         return imageDictionary[position];
      }

      private static string GetUdintImageKey(bool isArray, uint position)
      {
         var imageDictionary = isArray ? UdintArrayImageKeys : UdintImageKeys;
         return imageDictionary[position];
      }

      private static string GetRealImageKey(bool isArray, uint position)
      {
         var imageDictionary = isArray ? RealArrayImageKeys : RealImageKeys;
         return imageDictionary[position];
      }

      private static string GetTimeImageKey(bool isArray, uint position)
      {
         var imageDictionary = isArray ? TimeArrayImageKeys : TimeImageKeys;
         return imageDictionary[position];
      }

      /// <summary>
      /// Free ignores both the array flag and the position and always returns "byteEmpty".
      /// </summary>
      private static string GetFreeImageKey(bool isArray, uint position)
      {
         return "byteEmpty";
      }
   }
}
