/*
 * Declares the SimConnect identifiers (requests, data definitions, events, notification groups)
 * and the fixed-layout structs that carry simulator data to and from the simulator, plus a small
 * GZip helper. Every struct uses sequential layout with one-byte packing, so field order and field
 * sizes must match, field for field, the data definition they are read or written with; SimConnect
 * exchanges such data as one contiguous block in definition order. Compressor.Compress writes the
 * original length ahead of the GZip bytes, and Compressor.Decompress reads that prefix to size its
 * result, so Decompress accepts only data laid out the way Compress produces it.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Runtime.InteropServices;
using System.Resources;
using System.Threading;
using Microsoft.Win32;
using System.Data.SQLite;
using Microsoft.FlightSimulator.SimConnect;
using Timer = System.Windows.Forms.Timer;
using Application = System.Windows.Forms.Application;

namespace BellaRia
{
   public partial class MainDialog : System.Windows.Forms.Form
   {
      #region Variables

      #region SimConnect Enums

      /// <summary>
      /// The named requests take implicit values in declaration order, from NO_REQUEST = 0 through
      /// REQUEST_TIME = 32, so they stay below the first reserved block at 1000; inserting members
      /// here shifts every later implicit value.
      /// </summary>
      public enum DATA_REQUESTS
      {
         NO_REQUEST,
         REQUEST_GENERIC_REMOVE,
         ONE_SECOND_LOOP,
         USER_DATA_LOOP,
         REQUEST_AC_DATA,
         REQUEST_ALL_AI_DATA,
         REQUEST_AIRPORT_LIST,
         REQUEST_OBJECT_CHECK,
         REQUEST_RELEASE_CONTROL,
         CREATE_PARKED_AIRCRAFT,
         REQUEST_PARKED_AIRCRAFT_DATA,
         CREATE_STATIC_AIRCRAFT,
         REQUEST_STATIC_AIRCRAFT_DATA,
         CREATE_OFFLINE_AIRCRAFT,
         REQUEST_OFFLINE_AIRCRAFT_DATA,
         REPLACE_OFFLINE_AIRCRAFT,
         REPLACE_OFFLINE_AIRCRAFT_DATA,
         CREATE_OFFLINE_ENROUTE_AIRCRAFT,
         REQUEST_OFFLINE_ENROUTE_AIRCRAFT_DATA,
         CREATE_HELIPAD_OBJECT,
         CREATE_HELIPAD_OBJECT_DATA,
         CREATE_LIVE_AIRCRAFT,
         CREATE_SIMAI_AIRCRAFT,
         MOVE_STATIC_AIRCRFAT,

         GE_ONE_SECOND_LOOP,
         SYSTEM_STATE,
         SET_AI_SLIDERS,
         SET_AI_SLIDERS_ZERO,

         SET_FLIGHTPLAN,
         AC_SET_HEADING,
         MARKER_CREATE,

         REQUEST_EXIT_OPEN,
         REQUEST_TIME,

         /// <summary>
         /// Each BASE/END pair marks an inclusive block of request IDs, so one enum range can hold
         /// many distinct requests; for example 1000 to 2999 gives 2000 IDs, and the blocks do not
         /// overlap.
         /// </summary>
         NATIVE_AI_DATA_BASE = 1000,
         NATIVE_AI_DATA_END = 2999,

         OFFLINE_AI_DATA_BASE = 3000,
         OFFLINE_AI_DATA_END = 5999,

         FSX_HELO_DATA_BASE = 6000,
         FSX_HELO_DATA_END = 6999,

         AI_CHASER_LOOP_BASE = 7000,
         AI_CHASER_LOOP_END = 7999,

         CREATE_AI_CHASER_BASE = 8000,
         CREATE_AI_CHASER_END = 8499,
      }

      /// <summary>
      /// Values are implicit, 0 to 14 in declaration order, so reordering members changes the
      /// numeric definition ID behind each name.
      /// </summary>
      public enum DEFINITIONS
      {
         AC_POSITIONSTRUCT,
         AI_DATASTRUCT,
         AIWAYPOINTS,
         ACNAME,
         AC_DATA,
         AC_HEADING,
         EXITSTRUCT,
         CHECK_OBJECT,
         REPOSITION_STRUCT,
         REPOSITION_STRUCT_PBH,
         TIMEDATA,
         AC_LLAGLSTRUCT,
         AC_PBHSTRUCT,
         AC_LLASTRUCT,
         AC_COMBUSTION,
      }

      /// <summary>
      /// Event IDs are implicit and sequential from PAUSE = 0.
      /// </summary>
      public enum EVENTS
      {
         PAUSE,
         ADDED_OBJECT,
         REMOVED_OBJECT,
         CRASHED,
         RELOAD_USER_AIRCRAFT,
         SITUATION_RESET,
         AIRCRAFT_LOADED,
         SIMSTART,

         FREEZE_LATITUDE_LONGITUDE_TOGGLE,
         FREEZE_ALTITUDE_TOGGLE,            
         FREEZE_ATTITUDE_TOGGLE,

         POS_CHANGE,

         SLEW_ON,
         SLEW_OFF,
         AXIS_SLEW_AHEAD_SET,
         AXIS_SLEW_SIDEWAYS_SET,
         AXIS_SLEW_HEADING_SET,
         AXIS_SLEW_ALT_SET,
         AXIS_SLEW_BANK_SET,
         AXIS_SLEW_PITCH_SET,

         GEAR_UP,
         GEAR_DOWN,

         VIEW_MODE,
         VIEW_RESET,
         PREV_SUB_VIEW,
         NEXT_SUB_VIEW,
         VIEW_COCKPIT_FORWARD,
         VIEW_VIRTUAL_COCKPIT_FORWARD,
         MOUSE_LOOK_TOGGLE,
         PAN_LEFT,
         PAN_RIGHT,
         PAN_UP,
         PAN_DOWN,

         ZULU_YEAR_SET,
         ZULU_DAY_SET,
         ZULU_HOURS_SET,
         ZULU_MINUTES_SET,

         ENGINE_START,
         ENGINE_STOP,
         REQUEST_JETWAY,
         TOGGLE_AIRCRAFT_EXIT,
         TOGGLE_MASTER_BATTERY_ALTERNATOR,
         STROBE_TOGGLE,
         LANDING_TOGGLE,
         BEACON_TOGGLE,
         NAV_TOGGLE,
         TAXI_TOGGLE,
         SPOILERS_SET,
         BRAKES,
         FREEZE_LAT_LON_TOGGLE
      }

      /// <summary>
      /// GROUP_VIEW is pinned to 0 and the remaining groups follow as 1 to 4.
      /// </summary>
      public enum NOTIFICATION_GROUPS
      {
         GROUP_VIEW = 0,
         GROUP_TIME,
         GROUP_SLEW,
         GROUP_SYSTEMS,
         GROUP_FREEZE
      }

      [StructLayout(LayoutKind.Sequential, Pack = 1)]
      public struct acHeadingStruct { public double heading; }
      /// <summary>
      /// simOnGround is a 64-bit integer, so the whole block is four 8-byte fields, 32 bytes.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, Pack = 1)]
      public struct acLLAGLStruct { public double latitude; public double longitude; public double altitude; public Int64 simOnGround; }
      [StructLayout(LayoutKind.Sequential, Pack = 1)]
      public struct acLLAStruct { public double latitude; public double longitude; public double altitude; }
      [StructLayout(LayoutKind.Sequential, Pack = 1)]
      public struct acPBHStruct { public double pitch; public double bank; public double heading; }
      /// <summary>
      /// All 26 fields are 8 bytes wide, doubles and Int64 alike, giving a 208-byte block;
      /// gearHandlePos is a double even though it sits among the Int64 fields.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, Pack = 1)]
      public struct acPositionStruct
      {
         public double latitude;
         public double longitude;
         public double altitude;
         public double altAGL;
         public double pitch;
         public double bank;
         public double heading;
         public double speed;
         public double ias;
         public double vs;
         public double velocityBodyX;
         public double velocityBodyY;
         public double velocityBodyZ;
         public double windSpeed;
         public double temperature;
         public double visibility;
         public Int64 precipState;
         public Int64 precipRate;
         public Int64 dayOfWeek;
         public Int64 engCombustion;
         public Int64 throttlePos;
         public Int64 flapsHandlePos;
         public Int64 afterBurnerStage;
         public double gearHandlePos;
         public Int64 isGearRetractable;
         public Int64 onGround;
      }

      [StructLayout(LayoutKind.Sequential, Pack = 1)]
      public struct acStruct
      {
         /// <summary>
         /// ByValTStr with SizeConst 256 marshals an inline fixed buffer; with the default ANSI
         /// character set that is 256 bytes, holding at most 255 characters plus the terminator, so
         /// this struct is 512 bytes.
         /// </summary>
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
         public String title;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
         public String category;
      }

      /// <summary>
      /// Fields mix Int64, double, one Int32 and fixed strings; because packing is 1, no padding is
      /// inserted anywhere, so the data definition must use matching widths in exactly this order.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, Pack = 1)]
      public struct aiDataStruct
      {
         public Int64 etd;
         public Int64 eta;
         public Int64 isUserSim;
         public double latitude;
         public double longitude;
         public double altitude;
         public double altAGL;
         public double speed;
         public double pitch;
         public double bank;
         public double heading;
         public double velocityBodyX;
         public double velocityBodyY;
         public double velocityBodyZ;
         public double ias;
         public double vs;
         public double maxMach;
         public Int64 engCombustion;
         public Int64 throttlePos;
         public Int64 flapsHandlePos;
         public Int64 afterBurnerStage;
         public double gearHandlePos;
         public Int64 isGearRetractable;
         public Int64 isOnGround;
         public double wingSpan;
         public double pushbackOffsetX;
         public double pushbackOffsetY;
         public double pushbackOffsetZ;
         public double staticCgToGround;
         public double staticPitch;
         /// <summary>
         /// currentWaypoint is the only 4-byte field here; title begins directly after it with no
         /// alignment gap.
         /// </summary>
         public Int32 currentWaypoint;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
         public String title;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
         public String atcAirline;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
         public String atcModel;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
         public String atcId;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
         public String atcType;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
         public String flightNumber;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
         public String trafficState;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
         public String fromAirport;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
         public String toAirport;
      }

      /// <summary>
      /// Unlike aiDataStruct, the strings come first and the numeric fields follow, so this struct
      /// matches a definition that adds its fields in that order.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, Pack = 1)]
      public struct checkObjectStruct
      {
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
         public String title;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
         public String category;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
         public String atcId;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
         public String fromIcao;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
         public String trafficState;
         public double latitude;
         public double longitude;
         public double altAGL;
         public double wingSpan;
         public double pushbackOffsetZ;
         public Int64 isUserSim;
      }

      /// <summary>
      /// Two doubles, 16 bytes, with combustion before rotor RPM.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, Pack = 1)]
      struct combustionStruct { public double combustion_1; public double rotorRpm_1; }

      /// <summary>
      /// Four doubles, one per exit index 0 to 3, 32 bytes.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, Pack = 1)]
      struct exitStruct { public double exitOpen_0; public double exitOpen_1; public double exitOpen_2; public double exitOpen_3; }

      [StructLayout(LayoutKind.Sequential, Pack = 1)]
      public struct nameStruct
      {
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
         public String atcId;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
         public String atcAirline;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
         public String flightNumber;
      }

      /// <summary>
      /// Heading comes before the Int64 onGround flag; the PBH variant below inserts pitch and bank
      /// between heading and onGround.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, Pack = 1)]
      public struct repositionStruct { public double latitude; public double longitude; public double altitude; public double heading; public Int64 onGround; }

      [StructLayout(LayoutKind.Sequential, Pack = 1)]
      public struct repositionStructPbh { public double latitude; public double longitude; public double altitude; public double heading; public double pitch; public double bank; public Int64 onGround; }

      /// <summary>
      /// Fields are 32-bit ints, unlike the Int64 flags elsewhere, so the block is 16 bytes and the
      /// matching definition must use 32-bit types.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, Pack = 1)]
      public struct timeStruct { public int time; public int dayOfYear; public int year; public int offset; }
      #endregion

      #endregion
   }

   /// <summary>
   /// Pairs GZip compression with a 4-byte length header so the decompressed size is known before
   /// inflating.
   /// </summary>
   public class Compressor
   {
      public static byte[] Compress(byte[] buffer)
      {
         MemoryStream ms = new MemoryStream();
         // leaveOpen is true so that closing the GZip stream does not close ms, which is still
         // read below.
         GZipStream zipStream = new GZipStream(ms, CompressionMode.Compress, true);
         zipStream.Write(buffer, 0, buffer.Length);
         // Closing flushes the remaining compressed data and the GZip footer into ms; reading ms
         // before this would yield an incomplete stream.
         zipStream.Close();

         ms.Position = 0;
         MemoryStream outStream = new MemoryStream();
         byte[] compressed = new byte[ms.Length];
         ms.Read(compressed, 0, compressed.Length);

         // Layout is the 4-byte original length followed by the GZip bytes; for a 1000-byte input
         // that compresses to 120 bytes the result is 124 bytes, with the first 4 encoding 1000 in
         // the machine's byte order.
         byte[] gzBuffer = new byte[compressed.Length + 4];
         System.Buffer.BlockCopy(compressed, 0, gzBuffer, 4, compressed.Length);
         System.Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, gzBuffer, 0, 4);
         return gzBuffer;
      }

      public static byte[] Decompress(byte[] gzBuffer)
      {
         MemoryStream ms = new MemoryStream();
         // The prefix written by Compress gives the exact output size; an input shorter than 4
         // bytes makes BitConverter throw, and a negative length makes the array allocation below
         // throw.
         int msgLength = BitConverter.ToInt32(gzBuffer, 0);
         ms.Write(gzBuffer, 4, gzBuffer.Length - 4);

         byte[] buffer = new byte[msgLength];

         ms.Position = 0;
         GZipStream zipStream = new GZipStream(ms, CompressionMode.Decompress);
         int offset = 0;
         // Read may return fewer bytes than requested, so this loops until the buffer is full; a
         // return of 0 means the stream has ended, and any bytes not yet filled stay zero.
         while (offset < buffer.Length)
         {
            int read = zipStream.Read(buffer, offset, buffer.Length - offset);
            if (read == 0) break;
            offset += read;
         }
         return buffer;
      }
   }
}
